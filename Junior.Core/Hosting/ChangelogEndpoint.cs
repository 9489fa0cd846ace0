using System.Reflection;
using Junior.Core.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Junior.Core.Hosting;

/// <summary>
/// A modul verziótörténetének végpontja:
/// a komponens GET /changelog olvassa a beágyazott CHANGELOG.md-t és visszaadja a
/// futó verziójával együtt — az admin UI Admin → Rendszer „Változások” panele innen húz.
/// </summary>
public static class ChangelogEndpoint
{
    public static ModuleChangelogDto Read(string component)
    {
        // This is the host application's assembly, so CHANGELOG.md must be embedded there. It is
        // null without a managed entry point, which gives "unknown" and an empty Markdown.
        var asm = Assembly.GetEntryAssembly();
        var version = (asm?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                       ?.InformationalVersion ?? asm?.GetName().Version?.ToString()) ?? "unknown";
        // A build-metaadatot (a + utáni részt) levágjuk, csak a verziószám marad.
        version = version.Split('+')[0];
        return new ModuleChangelogDto
        {
            Module = component,
            Version = version,
            Markdown = ReadEmbedded(asm) ?? ""
        };
    }

    public static IEndpointConventionBuilder MapModuleChangelog(this IEndpointRouteBuilder app, string component)
    {
        // Read runs once, at mapping time, so the response stays the same for the life of the
        // process.
        var dto = Read(component);
        return app.MapGet("/changelog", () => Results.Ok(dto));
    }

    private static string? ReadEmbedded(Assembly? asm)
    {
        if (asm is null) return null;
        // The first resource whose name ends in CHANGELOG.md is used, which allows names with a
        // namespace prefix.
        var resource = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("CHANGELOG.md", StringComparison.OrdinalIgnoreCase));
        if (resource is null) return null;
        using var stream = asm.GetManifestResourceStream(resource);
        if (stream is null) return null;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
