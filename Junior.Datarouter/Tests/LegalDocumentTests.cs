/*
 * Exercises legal-document publishing through the datarouter. Each publish posts a body with the
 * version it was based on, and the tests check numbering, the rendered HTML, the stale-version
 * conflict and input validation. The publishing tests each use their own document key, since the
 * fixture shares one database across the class.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Core.Services;

namespace Junior.Datarouter.Tests;

public sealed class LegalDocumentTests(DatarouterHost host) : IClassFixture<DatarouterHost>
{
    /// <summary>
    /// The title is padded with spaces so the tests can see it trimmed on publish.
    /// </summary>
    private static LegalDocumentSaveDto Save(int baseVersion, string body) =>
        new() { Title = " Vizsgaszabályzat ", Body = body, BaseVersion = baseVersion, PublishedBy = "admin" };

    [Fact]
    public async Task Publishing_makes_a_new_current_version_with_its_history()
    {
        var http = host.Client();
        var url = $"/api/legal-documents/{LegalDocumentKeys.ExamRules}";

        var first = await (await http.PostAsJsonAsync(url + "/versions", Save(0, "# Szabályok\n- egy"))).Content.ReadFromJsonAsync<LegalDocumentDto>();
        var second = await (await http.PostAsJsonAsync(url + "/versions", Save(1, "# Szabályok\n- kettő"))).Content.ReadFromJsonAsync<LegalDocumentDto>();
        // The body differs only by trailing spaces, so no new version is made and version 2 comes
        // back.
        var same = await (await http.PostAsJsonAsync(url + "/versions", Save(2, "# Szabályok\n- kettő  "))).Content.ReadFromJsonAsync<LegalDocumentDto>();
        var current = await http.GetFromJsonAsync<LegalDocumentDto>(url);
        var versions = await http.GetFromJsonAsync<List<LegalDocumentDto>>(url + "/versions");
        var list = await http.GetFromJsonAsync<List<LegalDocumentDto>>("/api/legal-documents");

        Assert.Equal((1, 2, 2), (first!.Version, second!.Version, same!.Version));
        Assert.Equal(("Vizsgaszabályzat", "admin"), (current!.Title, current.PublishedBy));
        // The markdown heading renders as h2 and the list item as li inside ul.
        Assert.Equal("<h2>Szabályok</h2>\n<ul>\n<li>kettő</li>\n</ul>", current.BodyHtml);
        // Versions are listed newest first.
        Assert.Equal([2, 1], versions!.Select(v => v.Version));
        Assert.Equal(LegalDocumentKeys.ExamRules, Assert.Single(list!).Key);
    }

    [Fact]
    public async Task Publishing_from_an_old_version_is_refused_as_stale()
    {
        var http = host.Client();
        var url = $"/api/legal-documents/{LegalDocumentKeys.Privacy}/versions";
        // The first publish starts from base version 0 and creates version 1.
        await http.PostAsJsonAsync(url, Save(0, "Első"));

        // Base 0 again, while version 1 already exists, is answered with 409 and stale_version.
        var stale = await http.PostAsJsonAsync(url, Save(0, "Másik"));

        Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
        Assert.Contains("\"stale_version\"", await stale.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// A title or body that is blank after trimming gives 400 with its error code; an unknown key
    /// gives 404, and the empty expected error matches any body.
    /// </summary>
    [Theory]
    [InlineData("privacy", "  ", "x", HttpStatusCode.BadRequest, "missing_title")]
    [InlineData("privacy", "Cím", " ", HttpStatusCode.BadRequest, "missing_body")]
    [InlineData("eula", "Cím", "x", HttpStatusCode.NotFound, "")]
    public async Task Publishing_is_validated(string key, string title, string body, HttpStatusCode status, string error)
    {
        var response = await host.Client().PostAsJsonAsync($"/api/legal-documents/{key}/versions",
            new LegalDocumentSaveDto { Title = title, Body = body, BaseVersion = 0 });

        Assert.Equal(status, response.StatusCode);
        Assert.Contains(error, await response.Content.ReadAsStringAsync());
    }
}
