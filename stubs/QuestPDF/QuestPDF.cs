// Stand-in for the QuestPDF library, which is not served here: only the members that
// Junior.Operations' PdfFonts and its test call. It renders no documents.

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>The licence the application declares; null until it sets one.</summary>
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community,
    }
}

namespace QuestPDF.Drawing
{
    public static class FontManager
    {
        private static readonly List<byte[]> Registered = [];

        /// <summary>Keeps a copy of the font file for the documents to come.</summary>
        public static void RegisterFontFromStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            lock (Registered)
                Registered.Add(copy.ToArray());
        }
    }
}
