/*
 * Checks that PdfFonts.Configure sets QuestPDF's Community license and can run twice without
 * throwing.
 */
using System;
using Junior.Operations.Services;
using QuestPDF.Infrastructure;

namespace Junior.Operations.Tests.Services;

public sealed class PdfFontsTests
{
    [Fact]
    public void Configure_sets_the_community_license()
    {
        PdfFonts.Configure();
        Assert.Equal(LicenseType.Community, QuestPDF.Settings.License);
    }

    [Fact]
    public void Configure_is_idempotent()
    {
        PdfFonts.Configure();
        // The second call must reuse the cached lazy registration instead of failing.
        var ex = Record.Exception(PdfFonts.Configure);
        Assert.Null(ex);
    }
}
