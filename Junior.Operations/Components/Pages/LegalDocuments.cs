/*
 * Renders an admin page that edits, previews and publishes each document in LegalDocumentKeys.All,
 * and shows each one's published version history. OnInitializedAsync loads the published documents
 * once and builds one DocState per key. BuildRenderTree draws only from that state, and the button
 * handlers change it and let the component re-render. Publishing takes two steps: the first button
 * sets confirmKey, and the confirm button calls Publish, which sends the editor text with its base
 * version and resets the card from the server's answer. History is fetched lazily per document by
 * ToggleHistory and dropped after each successful publish; saving and confirmKey are shared by all
 * cards.
 */
using Junior.Core.Contracts;
using Junior.Core.Services;
using Junior.Operations.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Junior.Operations.Components.Pages;

/// <summary>
/// Settings panel for the public legal texts (privacy policy, exam rules): a card per
/// document with an editor, a preview, and the list of previous published versions. The
/// public pages (<c>/adatkezeles</c>, <c>/vizsgaszabalyzat</c>) render whatever this page
/// publishes.
/// </summary>
/// <remarks>
/// Changes always become a NEW version (edits never rewrite history); publishing is
/// confirmed first.
/// </remarks>
[Authorize(Policy = "module-settings")]
[Route("/system-legal-documents")]
public class LegalDocuments : ComponentBase
{
    /// <summary>
    /// Supplies the signed-in user whose name Publish records as PublishedBy; see CurrentUserName.
    /// </summary>
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
    /// <summary>
    /// Remote API used to load the current documents, load one document's versions and publish;
    /// each call here is wrapped so an exception becomes a status message.
    /// </summary>
    [Inject] private ISettingsApiClient Settings { get; set; } = default!;

    /// <summary>
    /// Null until OnInitializedAsync succeeds, and it stays null if loading fails, which keeps the
    /// loading placeholder on screen beside the error alert. Keys are the entries of
    /// LegalDocumentKeys.All.
    /// </summary>
    private Dictionary<string, DocState>? docs;
    /// <summary>
    /// Key of the one card whose publish confirmation is showing; null means none. Because it is a
    /// single field, starting a confirmation on another card replaces the current one.
    /// </summary>
    private string? confirmKey;
    /// <summary>
    /// True while a publish request is in flight; it disables the confirm, cancel, publish, revert
    /// and load-into-editor buttons on every card.
    /// </summary>
    private bool saving;
    /// <summary>
    /// Bootstrap alert suffix, either success or danger, paired with statusMessage; the alert
    /// renders only while statusMessage is non-null.
    /// </summary>
    private string statusKind = "success";
    private string? statusMessage;

    /// <summary>
    /// Applied to every timestamp on the page after ToLocalTime, giving year.month.day followed by
    /// a 24-hour hour and minute.
    /// </summary>
    private const string DateFormat = "yyyy.MM.dd HH:mm";

    /// <summary>
    /// One document's editorial state.
    /// </summary>
    private sealed class DocState
    {
        /// <summary>
        /// Bound per keystroke to the title input. It may carry surrounding spaces, which IsDirty
        /// ignores but Publish sends as typed.
        /// </summary>
        public string Title { get; set; } = "";
        public string Body { get; set; } = "";
        /// <summary>The public version; null when nothing is published.</summary>
        public LegalDocumentDto? Current { get; set; }
        /// <summary>Version the editor is based on — sent as the optimistic-concurrency check.</summary>
        public int BaseVersion => Current?.Version ?? 0;
        /// <summary>Lazily loaded version history.</summary>
        public List<LegalDocumentDto>? History { get; set; }
        /// <summary>History row currently expanded for reading, if any.</summary>
        public LegalDocumentDto? Viewing { get; set; }
        /// <summary>
        /// Whether the history panel is open; ToggleHistory flips it and a successful publish
        /// forces it closed.
        /// </summary>
        public bool ShowHistory { get; set; }

        /// <summary>The editor differs from the published version (case-sensitive; gates
        /// the publish and revert buttons).</summary>
        public bool IsDirty =>
            Title.Trim() != (Current?.Title ?? "")
            || Body.Trim() != (Current?.Body ?? "");

        /// <summary>
        /// Points the editor at a published version, or at none, and overwrites the editor text
        /// with it, so IsDirty is false unless the stored text has surrounding whitespace. With
        /// current null, the title falls back to the document label and the body to empty. Since
        /// IsDirty then compares against empty strings, a never-published document is dirty at once
        /// (its label versus ""), which enables its publish button.
        /// </summary>
        public void Reset(LegalDocumentDto? current, string fallbackTitle)
        {
            Current = current;
            Title = current?.Title ?? fallbackTitle;
            Body = current?.Body ?? "";
        }
    }

    /// <summary>
    /// Builds the page by hand. The integer in each call is a sequence number that must stay fixed
    /// per call site rather than per loop pass, so Blazor's diff can match frames between renders;
    /// reuse inside the loops is expected, and new calls need their own unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title through the PageTitle component, whose content is passed as a
        // RenderFragment.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Szabályzatok")));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Szabályzatok</h1>\n\n");
        builder.AddMarkupContent(5,
            "<p class=\"page-lead\">\n"
            + "    A nyilvános jelentkezési oldalon közzétett dokumentumok: az adatkezelési tájékoztató\n"
            + "    (<code>/adatkezeles</code>) és a vizsgaszabályzat (<code>/vizsgaszabalyzat</code>).\n"
            + "    Minden mentés új verziót tesz közzé azonnal; a korábbi verziók megmaradnak, és a\n"
            + "    jelentkezéskor elfogadott verzió a hozzájárulási naplóba kerül.\n"
            + "</p>");

        // One status line shared by the results of loading, history and publishing; each new
        // message replaces the last.
        if (statusMessage is not null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", $"alert alert-{statusKind} alert-dismissible");
            builder.AddContent(8, statusMessage);
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn-close");
            // Dismissing clears only the message; statusKind keeps its value until the next
            // message sets it.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => statusMessage = null));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Static collapsible help text describing the formatting that the preview converter below
        // understands.
        builder.AddMarkupContent(14,
            "<details class=\"card mb-4\"><summary class=\"card-header\">Formázás</summary>\n"
            + "    <div class=\"card-body small\"><p class=\"text-muted mb-2\">\n"
            + "            A szöveg egyszerű jelölésekkel formázható (HTML nem használható — a beírt szöveg\n"
            + "            mindig szövegként jelenik meg):\n"
            + "        </p>\n"
            + "        <ul class=\"mb-0\"><li>Üres sor választja el a bekezdéseket; a bekezdésen belüli sortörés megmarad.</li>\n"
            + "            <li><code># Cím</code> — fejezetcím, <code>## Alcím</code> — alcím (sor elején).</li>\n"
            + "            <li><code>- tétel</code> — felsorolás, <code>1. tétel</code> — számozott lista (sor elején).</li>\n"
            + "            <li><code>**félkövér**</code> — félkövér szöveg.</li>\n"
            + "            <li><code>[szöveg](https://pelda.hu)</code> vagy <code>[info@vizsgakozpont.example](mailto:info@vizsgakozpont.example)</code>\n"
            + "                — hivatkozás; a puszta <code>https://…</code> cím is hivatkozás lesz.\n"
            + "            </li></ul></div></details>");

        // Cards are drawn only once OnInitializedAsync has built docs; a failed load leaves this
        // placeholder.
        if (docs is null)
        {
            builder.AddMarkupContent(15, "<p><em>Betöltés...</em></p>");
        }
        else
        {
            // Iterates the fixed key list rather than the dictionary, so card order follows
            // LegalDocumentKeys.All.
            foreach (var key in LegalDocumentKeys.All)
            {
                // d is null only for a key missing from docs; such a card then shows just its
                // header with the not-published badge.
                var d = docs.GetValueOrDefault(key);
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card mb-4");

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "card-header d-flex flex-wrap align-items-center gap-2");
                builder.OpenElement(20, "strong");
                builder.AddContent(21, DocLabel(key));
                builder.CloseElement();
                builder.AddMarkupContent(22, "\n                ");
                builder.OpenElement(23, "code");
                builder.AddAttribute(24, "class", "small");
                builder.AddContent(25, PublicPath(key));
                builder.CloseElement();
                // The header badge shows the published version, the local publish time and, when
                // recorded, the publisher after a middle dot.
                if (d?.Current is { } current)
                {
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "badge bg-secondary");
                    builder.AddContent(28, LegalDocumentKeys.VersionLabel(current.Version));
                    builder.CloseElement();
                    builder.AddMarkupContent(29, "\n                    ");
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "text-muted small");
                    builder.AddMarkupContent(32, "\n                        közzétéve ");
                    builder.AddContent(33, current.PublishedAt.ToLocalTime().ToString(DateFormat));
                    builder.AddContent(34, current.PublishedBy is { } by ? " · " + by : "");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(35, "<span class=\"badge bg-warning text-dark\">még nincs közzétéve</span>");
                }
                // The unsaved-changes badge uses the same IsDirty test that enables the publish
                // and revert buttons.
                if (d is not null && d.IsDirty)
                {
                    builder.AddMarkupContent(36, "<span class=\"badge bg-info text-dark\">nem mentett módosítás</span>");
                }
                builder.CloseElement();

                if (d is not null)
                {
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "card-body");

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "mb-2");
                    builder.AddMarkupContent(41, "<label class=\"form-label\">Cím</label>\n                        ");
                    builder.OpenElement(42, "input");
                    builder.AddAttribute(43, "class", "form-control");
                    // Caps typing at 200 characters, the limit named in the title_too_long message
                    // that Publish translates.
                    builder.AddAttribute(44, "maxlength", "200");
                    builder.AddAttribute(45, "value", BindConverter.FormatValue(d.Title));
                    // Binds on oninput rather than onchange, so the title updates on every
                    // keystroke and the preview heading and dirty badge follow live. The lambda
                    // captures this iteration's d, so each card writes to its own DocState.
                    builder.AddAttribute(46, "oninput", EventCallback.Factory.CreateBinder(this, value => d.Title = value, d.Title));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\n                    ");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "row g-3");
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "col-lg-6");
                    builder.AddMarkupContent(52, "<label class=\"form-label\">Szöveg</label>\n                            ");
                    builder.OpenElement(53, "textarea");
                    builder.AddAttribute(54, "class", "form-control font-monospace small");
                    builder.AddAttribute(55, "rows", "22");
                    builder.AddAttribute(56, "value", BindConverter.FormatValue(d.Body));
                    // Same live binding for the body; each keystroke re-renders the card and
                    // converts the whole body again for the preview.
                    builder.AddAttribute(57, "oninput", EventCallback.Factory.CreateBinder(this, value => d.Body = value, d.Body));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(58, "\n                        ");
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "col-lg-6");
                    builder.AddMarkupContent(61, "<label class=\"form-label\">Előnézet</label>\n                            ");
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "legal-preview border rounded p-3");
                    builder.OpenElement(64, "h2");
                    builder.AddAttribute(65, "class", "h4");
                    builder.AddContent(66, d.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "\n                                ");
                    // ToHtml output is inserted as raw markup through MarkupString, so the preview
                    // shows the converted formatting rather than escaped tags.
                    builder.AddContent(68, new MarkupString(LegalDocumentMarkup.ToHtml(d.Body)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(69, "\n\n                    ");

                    builder.OpenElement(70, "div");
                    builder.AddAttribute(71, "class", "mt-3 d-flex flex-wrap gap-2 align-items-center");
                    // Only the card whose key matches confirmKey shows the confirm and cancel
                    // pair; every other card shows the normal publish and revert buttons.
                    if (confirmKey == key)
                    {
                        builder.OpenElement(72, "span");
                        builder.AddMarkupContent(73, "\n                                Közzéteszed új verzióként\n                                (");
                        builder.OpenElement(74, "strong");
                        // Announces the version the server is expected to create, BaseVersion + 1.
                        // For example, published version 3 prompts for version 4, and a
                        // never-published document with BaseVersion 0 prompts for version 1.
                        builder.AddContent(75, LegalDocumentKeys.VersionLabel(d.BaseVersion + 1));
                        builder.CloseElement();
                        builder.AddMarkupContent(76, ")? A nyilvános oldalon azonnal megjelenik.\n                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(77, "\n                            ");
                        builder.OpenElement(78, "button");
                        builder.AddAttribute(79, "type", "button");
                        builder.AddAttribute(80, "class", "btn btn-primary");
                        // Blazor omits a disabled attribute whose bool value is false, so the
                        // button is clickable whenever no save is running.
                        builder.AddAttribute(81, "disabled", saving);
                        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Publish(key)));
                        builder.AddMarkupContent(83, "\n                                Igen, közzéteszem\n                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(84, "\n                            ");
                        builder.OpenElement(85, "button");
                        builder.AddAttribute(86, "type", "button");
                        builder.AddAttribute(87, "class", "btn btn-outline-secondary");
                        builder.AddAttribute(88, "disabled", saving);
                        // Cancel only clears confirmKey; the editor text is kept.
                        builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => confirmKey = null));
                        builder.AddMarkupContent(90, "\n                                Mégse\n                            ");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(91, "button");
                        builder.AddAttribute(92, "type", "button");
                        builder.AddAttribute(93, "class", "btn btn-primary");
                        // With no unsaved changes the button is disabled, so no confirmation can
                        // start.
                        builder.AddAttribute(94, "disabled", saving || !d.IsDirty);
                        // Does not publish; it only switches this card into the confirmation state
                        // above.
                        builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => confirmKey = key));
                        builder.AddMarkupContent(96, "\n                                Közzététel\n                            ");
                        builder.CloseElement();
                        builder.AddMarkupContent(97, "\n                            ");
                        builder.OpenElement(98, "button");
                        builder.AddAttribute(99, "type", "button");
                        builder.AddAttribute(100, "class", "btn btn-outline-secondary");
                        builder.AddAttribute(101, "disabled", saving || !d.IsDirty);
                        // Revert returns the editor to the published text.
                        builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Revert(key)));
                        builder.AddMarkupContent(103, "\n                                Módosítások elvetése\n                            ");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(104, "\n\n                    ");

                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "mt-4");
                    builder.OpenElement(107, "button");
                    builder.AddAttribute(108, "type", "button");
                    builder.AddAttribute(109, "class", "btn btn-link p-0");
                    // ToggleHistory opens or closes the panel and fetches the versions the first
                    // time it opens.
                    builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleHistory(key)));
                    builder.AddContent(111, d.ShowHistory ? "▾" : "▸");
                    builder.AddMarkupContent(112, " Korábbi verziók\n                        ");
                    builder.CloseElement();
                    // An open panel with History still null means the fetch has not finished.
                    if (d.ShowHistory && d.History is null)
                    {
                        builder.AddMarkupContent(113, "<p class=\"mt-2\"><em>Betöltés...</em></p>");
                    }
                    else if (d.ShowHistory && d.History is not null)
                    {
                        builder.OpenElement(114, "table");
                        builder.AddAttribute(115, "class", "table table-sm mt-2 mb-0");
                        builder.AddMarkupContent(116, "<thead><tr><th>Verzió</th><th>Cím</th><th>Közzétéve</th><th>Közzétette</th><th></th></tr></thead>\n                                ");
                        builder.OpenElement(117, "tbody");
                        // Rows appear in the order GetLegalDocumentVersionsAsync returns them; no
                        // sorting is done here.
                        foreach (var v in d.History)
                        {
                            builder.OpenElement(118, "tr");
                            builder.OpenElement(119, "td");
                            builder.AddContent(120, LegalDocumentKeys.VersionLabel(v.Version));
                            builder.CloseElement();
                            builder.AddMarkupContent(121, "\n                                            ");
                            builder.OpenElement(122, "td");
                            builder.AddContent(123, v.Title);
                            builder.CloseElement();
                            builder.AddMarkupContent(124, "\n                                            ");
                            builder.OpenElement(125, "td");
                            builder.AddAttribute(126, "class", "text-nowrap");
                            builder.AddContent(127, v.PublishedAt.ToLocalTime().ToString(DateFormat));
                            builder.CloseElement();
                            builder.AddMarkupContent(128, "\n                                            ");
                            builder.OpenElement(129, "td");
                            builder.AddContent(130, v.PublishedBy ?? "–");
                            builder.CloseElement();
                            builder.AddMarkupContent(131, "\n                                            ");
                            builder.OpenElement(132, "td");
                            builder.AddAttribute(133, "class", "text-end text-nowrap");
                            builder.OpenElement(134, "button");
                            builder.AddAttribute(135, "type", "button");
                            builder.AddAttribute(136, "class", "btn btn-sm btn-outline-secondary");
                            // Toggles the reader for this row: clicking the open row closes it,
                            // and clicking another row switches to that row. Matching is by
                            // reference, which is why Publish clears Viewing together with
                            // History.
                            builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => d.Viewing = ReferenceEquals(d.Viewing, v) ? null : v));
                            builder.AddContent(138, ReferenceEquals(d.Viewing, v) ? "Bezár" : "Megtekint");
                            builder.CloseElement();
                            builder.AddMarkupContent(139, "\n                                                ");
                            builder.OpenElement(140, "button");
                            builder.AddAttribute(141, "type", "button");
                            builder.AddAttribute(142, "class", "btn btn-sm btn-outline-primary");
                            builder.AddAttribute(143, "disabled", saving);
                            // Copies this version's text into the editor without changing Current,
                            // so BaseVersion still names the published version and publishing the
                            // copy creates a new version. For example, loading version 2 while
                            // version 5 is published makes the card dirty if the text differs, and
                            // the prompt then offers version 6.
                            builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadIntoEditor(d, v)));
                            builder.AddMarkupContent(145, "\n                                                    Szerkesztőbe\n                                                ");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();

                        // The reader is drawn under the table only while a row is selected and the
                        // panel is open with a loaded list.
                        if (d.Viewing is { } viewing)
                        {
                            builder.OpenElement(146, "div");
                            builder.AddAttribute(147, "class", "legal-preview border rounded p-3 mt-2");
                            builder.OpenElement(148, "p");
                            builder.AddAttribute(149, "class", "text-muted small mb-2");
                            builder.AddContent(150, LegalDocumentKeys.VersionLabel(viewing.Version));
                            builder.AddMarkupContent(151, " — közzétéve\n                                        ");
                            builder.AddContent(152, viewing.PublishedAt.ToLocalTime().ToString(DateFormat));
                            builder.CloseElement();
                            builder.AddMarkupContent(153, "\n                                    ");
                            builder.OpenElement(154, "h2");
                            builder.AddAttribute(155, "class", "h4");
                            builder.AddContent(156, viewing.Title);
                            builder.CloseElement();
                            builder.AddMarkupContent(157, "\n                                    ");
                            // Old versions pass through the same converter as the live preview.
                            builder.AddContent(158, new MarkupString(LegalDocumentMarkup.ToHtml(viewing.Body)));
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        // Page-scoped CSS: preview boxes scroll after 34rem, so long documents do not stretch the
        // card.
        builder.AddMarkupContent(159,
            "<style>\n"
            + "    .page-lead { color: var(--ink-muted); margin: 0 0 1.25rem; max-width: 70ch; }\n"
            + "    .legal-preview { max-height: 34rem; overflow-y: auto; background: var(--bs-body-bg); }\n"
            + "    .legal-preview h2 { margin-top: 1rem; }\n"
            + "    .legal-preview h2:first-child { margin-top: 0; }\n"
            + "</style>");
    }

    /// <summary>
    /// Display name per key; an unknown key is shown as is. It also serves as the fallback title
    /// that Reset gives unpublished documents.
    /// </summary>
    private static string DocLabel(string key) => key switch
    {
        LegalDocumentKeys.Privacy => "Adatkezelési tájékoztató",
        LegalDocumentKeys.ExamRules => "Vizsgaszabályzat",
        _ => key,
    };

    /// <summary>
    /// Public URL shown in the card header; an unknown key gets an empty string.
    /// </summary>
    private static string PublicPath(string key) => key switch
    {
        LegalDocumentKeys.Privacy => "/adatkezeles",
        LegalDocumentKeys.ExamRules => "/vizsgaszabalyzat",
        _ => "",
    };

    /// <summary>
    /// Loads all published documents in one call and pairs them with the known keys. A key with no
    /// match gets a DocState with no Current, the label as its title and an empty body. If several
    /// entries share a key, FirstOrDefault takes the first, and documents whose key is not in
    /// LegalDocumentKeys.All are ignored.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            var current = await Settings.GetLegalDocumentsAsync();
            docs = LegalDocumentKeys.All.ToDictionary(k => k, k =>
            {
                var d = new DocState();
                d.Reset(current.FirstOrDefault(c => c.Key == k), DocLabel(k));
                return d;
            });
        }
        catch (Exception ex)
        {
            // docs stays null here, so the cards never appear and only this alert explains why.
            statusKind = "danger";
            statusMessage = $"A dokumentumok betöltése nem sikerült: {ex.Message}";
        }
    }

    /// <summary>Toggle the version history for a document, loading it on first open.</summary>
    private async Task ToggleHistory(string key)
    {
        // Nothing to toggle when docs is not loaded or the key is unknown.
        if (docs?.GetValueOrDefault(key) is not { } d)
            return;
        d.ShowHistory = !d.ShowHistory;
        // Closing the panel, or reopening it with the list already cached, needs no request; only
        // the first open after a reset fetches.
        if (!d.ShowHistory || d.History is not null)
            return;
        try
        {
            // The loading text shows during this await because ShowHistory is already true and
            // History is still null, and the component re-renders at the await.
            d.History = await Settings.GetLegalDocumentVersionsAsync(key);
        }
        catch (Exception ex)
        {
            // An empty list ends the loading state. Being non-null, it also stops later toggles
            // from fetching again until a successful publish clears History.
            d.History = [];
            statusKind = "danger";
            statusMessage = $"A korábbi verziók betöltése nem sikerült: {ex.Message}";
        }
    }

    /// <summary>Discard unpublished edits — back to the current published text.</summary>
    private void Revert(string key)
    {
        // Reset with the document's own Current discards typed text and any old version loaded
        // into the editor.
        if (docs?.GetValueOrDefault(key) is { } d)
            d.Reset(d.Current, DocLabel(key));
        // Clears whichever confirmation is open, even one on another card.
        confirmKey = null;
    }

    /// <summary>Load an old version into the editor as a starting point (not yet published).</summary>
    private static void LoadIntoEditor(DocState d, LegalDocumentDto v)
    {
        // Only the editor fields change; Viewing, History and the panel state stay as they are.
        d.Title = v.Title;
        d.Body = v.Body;
    }

    /// <summary>
    /// Publish the editor as the next version.
    /// </summary>
    private async Task Publish(string key)
    {
        // Returns before the try, so saving and confirmKey are left untouched when the key is
        // unknown.
        if (docs?.GetValueOrDefault(key) is not { } d)
            return;
        // Set before any await, so the re-render during the request already disables the buttons;
        // the finally block clears it on every path.
        saving = true;
        try
        {
            // BaseVersion is the published version the edit started from; a stale_version reply,
            // handled below, reports that a newer version exists. CurrentUserName is awaited while
            // the DTO is built, after saving is already true.
            var result = await Settings.PublishLegalDocumentAsync(key, new LegalDocumentSaveDto
            {
                Title = d.Title,
                Body = d.Body,
                BaseVersion = d.BaseVersion,
                // Audit trail: which admin published this version.
                PublishedBy = await CurrentUserName(),
            });
            // A result carrying a Document counts as success; any other result is reported through
            // its Error code.
            switch (result)
            {
                case { Document: { } doc }:
                    // Must be computed before Reset, because Reset replaces Current and so changes
                    // BaseVersion. If the server answers with the same version (3 sent, 3
                    // returned), nothing new was stored and the message says so.
                    var changed = doc.Version != d.BaseVersion;
                    // The editor now mirrors the server's copy, so IsDirty turns false and the
                    // dirty badge and the publish and revert buttons reset.
                    d.Reset(doc, DocLabel(key));
                    // Both the cached list and Viewing point at the old list's row objects.
                    // Viewing is matched by reference, so a reloaded list would never match the
                    // old Viewing object. Clearing both forces a fresh fetch and closes the
                    // reader; the panel closes too, so the next open fetches the list.
                    d.History = null; // reload lazily on next open
                    d.Viewing = null;
                    d.ShowHistory = false;
                    statusKind = "success";
                    statusMessage = changed
                        ? $"{DocLabel(key)}: {LegalDocumentKeys.VersionLabel(doc.Version)} közzétéve."
                        : $"{DocLabel(key)}: a szöveg nem változott, nem készült új verzió.";
                    break;
                default:
                    statusKind = "danger";
                    // Known error codes get fixed messages. Any other code, including a missing
                    // one, produces the generic text with the code in parentheses.
                    statusMessage = result.Error switch
                    {
                        "missing_title" => "A cím nem lehet üres.",
                        "title_too_long" => "A cím legfeljebb 200 karakter lehet.",
                        "missing_body" => "A szöveg nem lehet üres.",
                        "stale_version" => "Közben valaki más új verziót tett közzé. Másold ki a módosításaidat, töltsd újra az oldalt, és vezesd át őket a legújabb verzión.",
                        _ => $"A közzététel nem sikerült ({result.Error}).",
                    };
                    break;
            }
        }
        catch (Exception ex)
        {
            // An exception leaves the editor text and history untouched, so nothing typed is lost.
            statusKind = "danger";
            statusMessage = $"Hiba közzétételkor: {ex.Message}";
        }
        finally
        {
            // Runs after success, an error reply and an exception alike, closing the confirmation
            // and enabling the buttons again.
            saving = false;
            confirmKey = null;
        }
    }

    /// <summary>
    /// Returns the current principal's name for the audit field, or null when the user is not
    /// authenticated; Publish sends whatever this returns as PublishedBy.
    /// </summary>
    private async Task<string?> CurrentUserName()
    {
        var state = await AuthProvider.GetAuthenticationStateAsync();
        // An authenticated identity can still have a null Name; that null is passed through
        // unchanged.
        return state.User.Identity?.IsAuthenticated == true ? state.User.Identity.Name : null;
    }
}
