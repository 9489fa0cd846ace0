using System;
using System.Reflection;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace Junior.Operations.Services;


/// <summary>
/// Environment-independent PDF typography.
///
/// The fonts are embedded in the assembly and registered with QuestPDF, so
/// PDF generation does not depend on the fonts installed on the host and
/// behaves identically on Windows and Linux.
///
/// Sans = Liberation Sans (≡ Arial). Certificate = Carlito (≡ Calibri).
/// </summary>
public static class PdfFonts
{
    public const string Sans = "Liberation Sans";
    public const string Certificate = "Carlito";

    private static readonly string[] Files =
    {
        "LiberationSans-Regular.ttf",
        "LiberationSans-Bold.ttf",
        "Carlito-Regular.ttf",
        "Carlito-Bold.ttf",
    };

    /// <summary>
    /// Lazy runs RegisterFonts at most once per process, even with concurrent callers. If it
    /// throws, that exception is cached and rethrown on every later Configure call.
    /// </summary>
    private static readonly Lazy<bool> Registered = new(RegisterFonts);

    /// <summary>Idempotent. Call before the first document is generated.</summary>
    public static void Configure()
    {
        // The licence is set before fonts are touched, so it is in place even when registration
        // fails.
        QuestPDF.Settings.License = LicenseType.Community;
        _ = Registered.Value;
    }

    private static bool RegisterFonts()
    {
        var asm = typeof(PdfFonts).Assembly;
        foreach (var file in Files)
        {
            // The name must be exactly "Fonts/" plus the file name. A missing font throws instead
            // of being skipped.
            using var stream = asm.GetManifestResourceStream("Fonts/" + file)
                ?? throw new InvalidOperationException("Embedded font missing: Fonts/" + file);
            FontManager.RegisterFontFromStream(stream);
        }
        return true;
    }
}
