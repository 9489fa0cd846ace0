// Sign-in stand-in: the real sign-in service of the staff screens is not part of this code. This
// signs every request in as the one user named in the StandInUser settings, with the module
// claims that the policies ask for. It checks no password.

using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Junior.Operations.SignIn;

/// <summary>The StandInUser section: the user's name and the modules the user may open.</summary>
public sealed class StandInUserOptions : AuthenticationSchemeOptions
{
    public string Name { get; set; } = "";
    public string[] Modules { get; set; } = [];
}

public sealed class StandInSignInHandler(IOptionsMonitor<StandInUserOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<StandInUserOptions>(options, logger, encoder)
{
    public const string SchemeName = "StandIn";

    /// <summary>The claim the module policies ask for, e.g. module = operations.</summary>
    public const string ModuleClaim = "module";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (string.IsNullOrWhiteSpace(Options.Name))
            return Task.FromResult(AuthenticateResult.NoResult());
        var claims = Options.Modules.Select(m => new Claim(ModuleClaim, m)).Prepend(new Claim(ClaimTypes.Name, Options.Name));
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }
}
