/*
 * Tests for shared hosting pieces: the security-header middleware and the in-memory buffer of
 * recent log lines. The first test runs a minimal test server whose endpoint writes "ok". The
 * second logs through a real LoggerFactory into a provider that feeds the buffer, then reads the
 * buffer back with different filters.
 */
using Junior.Core.Hosting;
using Junior.Core.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Junior.Core.Tests;

public sealed class HostingTests
{
    [Fact]
    public async Task Security_headers_are_set_on_every_response()
    {
        using var host = await new HostBuilder()
            .ConfigureWebHost(web => web.UseTestServer().Configure(app =>
            {
                app.UseSecurityHeaders(SecurityHeaders.BlazorServerCsp);
                app.Run(ctx =>
                {
                    // The endpoint sets its own X-Frame-Options, yet SAMEORIGIN is expected below,
                    // so the middleware's value must win over the one the app writes.
                    ctx.Response.Headers["X-Frame-Options"] = "ALLOW";
                    return ctx.Response.WriteAsync("ok");
                });
            }))
            .StartAsync();

        var response = await host.GetTestClient().GetAsync("/");

        Assert.Equal(SecurityHeaders.BlazorServerCsp, response.Headers.GetValues("Content-Security-Policy").Single());
        // The policy must allow ws: and wss: connections, which a Blazor Server circuit uses.
        Assert.Contains("connect-src 'self' ws: wss:", SecurityHeaders.BlazorServerCsp);
        Assert.Equal("SAMEORIGIN", response.Headers.GetValues("X-Frame-Options").Single());
        Assert.Equal("nosniff", response.Headers.GetValues("X-Content-Type-Options").Single());
        Assert.Equal("strict-origin-when-cross-origin", response.Headers.GetValues("Referrer-Policy").Single());
    }

    [Fact]
    public void Log_provider_fills_the_buffer_newest_first()
    {
        // A capacity of 3 with four messages logged means the oldest, "egy", is dropped.
        var buffer = new RecentLogBuffer(capacity: 3);
        using var factory = LoggerFactory.Create(b => b.SetMinimumLevel(LogLevel.Trace)
            .AddProvider(new RecentLogBufferProvider(buffer)));
        var logger = factory.CreateLogger("Teszt");

        logger.LogDebug("egy");
        logger.LogInformation("kettő");
        logger.LogWarning("három");
        // A 5000-character exception message is cut down: the stored text is 4002 characters long
        // and ends in " …", that is 4000 characters plus the marker.
        logger.LogError(new InvalidOperationException(new string('x', 5000)), "négy");

        var all = buffer.Snapshot();
        Assert.Equal(["négy", "három", "kettő"], all.Select(e => e.Message));
        Assert.Equal("Teszt", all[0].Category);
        Assert.EndsWith(" …", all[0].Exception);
        Assert.Equal(4002, all[0].Exception!.Length);
        // A level filter keeps Warning and above, and take limits the result to the newest
        // entries.
        Assert.Equal(["négy", "három"], buffer.Snapshot(LogLevel.Warning).Select(e => e.Message));
        Assert.Equal(["négy"], buffer.Snapshot(take: 1).Select(e => e.Message));
    }
}
