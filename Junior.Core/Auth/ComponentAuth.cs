using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Junior.Core.Auth;

/// <summary>
/// The <c>ComponentAuth</c> section: the key shared by all components, with which each signs the
/// bearer tokens of its calls (HMAC, at least 32 bytes).
/// </summary>
public sealed class ComponentAuthOptions
{
    public const string SectionName = "ComponentAuth";

    public string SigningKey { get; set; } = "";

    internal SymmetricSecurityKey Key() => new(Encoding.UTF8.GetBytes(SigningKey));
}

/// <summary>
/// Component-to-component authentication: a component accepts JWTs signed with the shared key
/// whose audience is its own name.
/// </summary>
public static class ComponentAuthExtensions
{
    /// <summary>Any caller with a valid component token.</summary>
    public const string PublicPolicy = "component-public";

    /// <summary>
    /// With <paramref name="requireByDefault"/> every endpoint needs a component token unless it
    /// is opened with AllowAnonymous.
    /// </summary>
    public static WebApplicationBuilder AddComponentAuth(this WebApplicationBuilder builder,
        string componentName, bool requireByDefault)
    {
        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
        // The key is read when the options are first used, so configuration added by a host
        // after this call still counts.
        builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
            .Configure<IConfiguration>((o, config) =>
            {
                var auth = config.GetSection(ComponentAuthOptions.SectionName).Get<ComponentAuthOptions>()
                           ?? new ComponentAuthOptions();
                o.MapInboundClaims = false;
                o.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidAudience = componentName,
                    IssuerSigningKey = auth.Key(),
                };
            });
        builder.Services.AddAuthorization(o =>
        {
            o.AddPolicy(PublicPolicy, p => p.RequireAuthenticatedUser());
            if (requireByDefault)
                o.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
        });
        return builder;
    }
}

/// <summary>Signs each outgoing request with a short-lived component token for <c>audience</c>.</summary>
public sealed class ComponentTokenHandler : DelegatingHandler
{
    private static readonly JsonWebTokenHandler Tokens = new();
    private readonly ComponentAuthOptions _options;
    private readonly string _audience;

    public ComponentTokenHandler(ComponentAuthOptions options, string audience)
    {
        _options = options;
        _audience = audience;
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var token = Tokens.CreateToken(new SecurityTokenDescriptor
        {
            Audience = _audience,
            Expires = DateTime.UtcNow.AddMinutes(5),
            SigningCredentials = new SigningCredentials(_options.Key(), SecurityAlgorithms.HmacSha256),
        });
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return base.SendAsync(request, ct);
    }
}

/// <summary>
/// Passes the acting user of the incoming request on to the called component in
/// <see cref="HeaderName"/>: the header the caller sent, else the signed-in user's name.
/// </summary>
public sealed class ActingUserForwardingHandler : DelegatingHandler
{
    public const string HeaderName = "X-Acting-User";

    private readonly IHttpContextAccessor _accessor;

    public ActingUserForwardingHandler(IHttpContextAccessor accessor) => _accessor = accessor;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var ctx = _accessor.HttpContext;
        string? user = ctx?.Request.Headers[HeaderName].FirstOrDefault();
        if (string.IsNullOrWhiteSpace(user))
            user = ctx?.User.Identity?.Name;
        if (!string.IsNullOrWhiteSpace(user) && !request.Headers.Contains(HeaderName))
            request.Headers.Add(HeaderName, user);
        return base.SendAsync(request, ct);
    }
}
