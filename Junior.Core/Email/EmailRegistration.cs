using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Junior.Core.Email;

/// <summary>Dependency-injection extension methods for the email abstraction.</summary>
public static class EmailRegistration
{
    /// <summary>Configuration key that selects the email transport: <c>"Smtp"</c> (default) or <c>"Graph"</c>.</summary>
    public const string TransportKey = "Email:Transport";

    /// <summary>
    /// Registers <see cref="SmtpOptions"/>, <see cref="GraphMailOptions"/>, and the <see cref="IEmailSender"/> implementation.
    /// The transport is selected by the <c>Email:Transport</c> configuration key: <c>"Smtp"</c> (default) or <c>"Graph"</c>.
    /// </summary>
    public static IServiceCollection AddJuniorEmail(this IServiceCollection services, IConfiguration config)
    {
        // A missing section yields default options; both option sets are registered whichever
        // transport is chosen.
        var smtpOptions = config.GetSection("Email:Smtp").Get<SmtpOptions>() ?? new SmtpOptions();
        services.AddSingleton(smtpOptions);

        var graphOptions = config.GetSection("Email:Graph").Get<GraphMailOptions>() ?? new GraphMailOptions();
        services.AddSingleton(graphOptions);

        // A missing key means SMTP; matching ignores case, and any value other than "Graph", typos
        // included, falls back to SMTP.
        if (string.Equals(config[TransportKey] ?? "Smtp", "Graph", System.StringComparison.OrdinalIgnoreCase))
        {
            // This also registers IHttpClientFactory, which the Graph sender factory below needs
            // to resolve.
            services.AddHttpClient("graph-mail");
            services.AddSingleton<IEmailSender>(sp => new GraphEmailSender(
                sp.GetRequiredService<System.Net.Http.IHttpClientFactory>(),
                sp.GetRequiredService<GraphMailOptions>()));
        }
        else
        {
            services.AddSingleton<IEmailSender, SmtpEmailSender>();
        }

        return services;
    }
}
