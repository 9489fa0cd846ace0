/*
 * Turns plain text with light markup into HTML, working line by line. It keeps two pieces of
 * state: a buffer of paragraph lines and the tag of the currently open list. Blank lines and
 * headings end both. List items end the paragraph, and plain lines close any open list. Inline
 * text is HTML-encoded before links and bold are applied, so the link and bold patterns run on
 * encoded text.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Junior.Core.Services;

public static partial class LegalDocumentMarkup
{
    public static string ToHtml(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";
        var html = new StringBuilder();
        // CRLF and lone CR are normalised to LF, so a single split handles every line ending.
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var paragraph = new List<string>();
        // Holds "ul" or "ol" while a list is open, and null otherwise.
        string? listTag = null;

        void FlushParagraph()
        {
            if (paragraph.Count == 0) return;
            html.Append("<p>").Append(string.Join("<br>", paragraph.Select(Inline))).Append("</p>\n");
            paragraph.Clear();
        }

        void CloseList()
        {
            if (listTag == null) return;
            html.Append("</").Append(listTag).Append(">\n");
            listTag = null;
        }

        foreach (var raw in lines)
        {
            // Indentation is dropped here, so indented items do not produce nested lists.
            var line = raw.Trim();
            if (line.Length == 0)
            {
                FlushParagraph();
                CloseList();
                continue;
            }

            var heading = HeadingRegex().Match(line);
            if (heading.Success)
            {
                FlushParagraph();
                CloseList();
                // "#" gives h2 and "##" gives h3. "### x" fails the pattern, because whitespace
                // must follow one or two hashes, so it becomes paragraph text.
                var tag = heading.Groups["level"].Value.Length == 1 ? "h2" : "h3";
                html.Append('<').Append(tag).Append('>')
                    .Append(Inline(heading.Groups["text"].Value))
                    .Append("</").Append(tag).Append(">\n");
                continue;
            }

            var bullet = BulletRegex().Match(line);
            var numbered = bullet.Success ? Match.Empty : NumberedRegex().Match(line);
            if (bullet.Success || numbered.Success)
            {
                FlushParagraph();
                var tag = bullet.Success ? "ul" : "ol";
                // Consecutive items of the same kind share one list. A switch from bullets to
                // numbers closes the ul and opens an ol. The source numbers are dropped, so the ol
                // counts from 1.
                if (listTag != tag)
                {
                    CloseList();
                    html.Append('<').Append(tag).Append(">\n");
                    listTag = tag;
                }

                var item = (bullet.Success ? bullet : numbered).Groups["text"].Value;
                html.Append("<li>").Append(Inline(item)).Append("</li>\n");
                continue;
            }

            // A plain line after list items closes the list rather than continuing the last item.
            CloseList();
            paragraph.Add(line);
        }

        FlushParagraph();
        CloseList();
        // Removes the newline left after the final block.
        return html.ToString().TrimEnd('\n');
    }

    private static string Inline(string text)
    {
        // Encoding first means an ampersand in a URL reaches the href as "&amp;". It also means
        // bare links must stop before encoded brackets and quotes.
        var encoded = Encode(text);
        var withLinks = LinkRegex().Replace(encoded, m =>
        {
            if (m.Groups["url"].Success)
                return Anchor(m.Groups["url"].Value, m.Groups["label"].Value);

            var url = m.Groups["bare"].Value;
            var suffix = "";
            // Trailing punctuation is moved outside the anchor, so a bare link followed by "),"
            // keeps both characters as plain text after the link.
            while (url.Length > 0 && ".,;:!?)".Contains(url[^1]))
            {
                suffix = url[^1] + suffix;
                url = url[..^1];
            }

            return Anchor(url, url) + suffix;
        });
        // The non-greedy match makes "**a** and **b**" two separate strong elements.
        return BoldRegex().Replace(withLinks, "<strong>$1</strong>");
    }

    /// <summary>
    /// "&amp;" is replaced first so the entities added by the later replacements are not escaped
    /// again.
    /// </summary>
    public static string Encode(string text) =>
        text.Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;")
            .Replace("'", "&#39;");

    private static string Anchor(string url, string label) =>
        $"<a href=\"{url}\" rel=\"noopener noreferrer\">{label}</a>";

    [GeneratedRegex(@"^(?<level>#{1,2})\s+(?<text>.+)$")]
    private static partial Regex HeadingRegex();

    [GeneratedRegex(@"^[-*]\s+(?<text>.+)$")]
    private static partial Regex BulletRegex();

    [GeneratedRegex(@"^\d{1,3}\.\s+(?<text>.+)$")]
    private static partial Regex NumberedRegex();

    /// <summary>
    /// Labelled links accept http, https and mailto. Bare links accept only http and https, and
    /// end before an encoded bracket or quotation mark.
    /// </summary>
    [GeneratedRegex(@"\[(?<label>[^\]]+)\]\((?<url>(?:https?://|mailto:)[^\s()]+)\)|(?<bare>https?://(?:(?!&(?:lt|gt|quot|#39);)[^\s<])+)")]
    private static partial Regex LinkRegex();

    [GeneratedRegex(@"\*\*(.+?)\*\*")]
    private static partial Regex BoldRegex();
}
