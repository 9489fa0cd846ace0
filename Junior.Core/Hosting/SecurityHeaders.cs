using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Junior.Core.Hosting;

/// <summary>A komponens böngészőnek szóló válasz-fejlécei (SecurityHeaders.md):
/// Content-Security-Policy, X-Content-Type-Options, Referrer-Policy, X-Frame-Options.
/// A CSP-t a hívó adja meg (<see cref="BlazorServerCsp"/> vagy <see cref="PublicSiteCsp"/>).</summary>
public static class SecurityHeaders
{
    /// <summary>
    /// Directives are separated by "; ", as a single CSP header value requires.
    /// </summary>
    private static string Build(params string[] directives) => string.Join("; ", directives);

    /// <summary>A Blazor Server belső felület (Junior.Server) — wasm-eval és
    /// websocket-kapcsolat engedélyezve.</summary>
    public static string BlazorServerCsp { get; } = Build(
        "default-src 'self'",
        "base-uri 'self'",
        "object-src 'none'",
        "frame-ancestors 'self'",
        "img-src 'self' data:",
        "font-src 'self'",
        "style-src 'self' 'unsafe-inline'",
        "script-src 'self' 'wasm-unsafe-eval'",
        "connect-src 'self' ws: wss:",
        "form-action 'self'");

    /// <summary>A statikus regisztrációs oldal (Junior.Web) — Google Fonts,
    /// data:-képek és blob-worker.</summary>
    public static string PublicSiteCsp { get; } = Build(
        "default-src 'self'",
        "base-uri 'self'",
        "object-src 'none'",
        "frame-ancestors 'none'",
        "img-src 'self' data:",
        "style-src 'self' 'unsafe-inline' https://fonts.googleapis.com",
        "font-src 'self' https://fonts.gstatic.com",
        "script-src 'self'",
        "worker-src 'self' blob:",
        "connect-src 'self'",
        "form-action 'self'");

    /// <summary>Hozzáadja a fejléceket a komponens minden válaszához.</summary>
    public static IApplicationBuilder UseSecurityHeaders(this IApplicationBuilder app, string csp)
    {
        return app.Use((ctx, next) =>
        {
            // OnStarting runs just before headers are sent, so these values overwrite any set by
            // later middleware or endpoints. Responses started before this middleware runs get
            // none of them.
            ctx.Response.OnStarting(static state =>
            {
                // A static lambda with a state tuple avoids allocating a closure for each request.
                var (res, policy) = ((HttpResponse, string))state;
                var h = res.Headers;
                h["Content-Security-Policy"] = policy;
                h["X-Content-Type-Options"] = "nosniff";
                h["Referrer-Policy"] = "strict-origin-when-cross-origin";
                // This is fixed for both policies. Browsers that support CSP frame-ancestors apply
                // that directive instead, so 'none' still applies to PublicSiteCsp.
                h["X-Frame-Options"] = "SAMEORIGIN";
                return Task.CompletedTask;
            }, (ctx.Response, csp));
            return next();
        });
    }
}
