/*
 * Builds an admin page for the outgoing-mail queue and its full send log, with a render tree
 * written by hand instead of Razor markup. Every piece of data comes from the injected settings
 * API client, and Reload is the single place that fetches it. Reload sends the current status,
 * search and date filters and stores the result in the data field. Each filter change, and each
 * action (retry, cancel, pause/resume), calls the API and then reloads. An action sets its notice
 * after the reload, because Reload clears it. The loading flag disables the buttons while a call
 * is in flight. The detail panel and the cancel-confirmation panel are drawn below the main
 * content whenever their fields are set.
 */
using Junior.Core.Contracts;
using Junior.Operations.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Junior.Operations.Components.Pages;

/// <summary>
/// Only users who satisfy the "module-settings" authorization policy can reach the page at this
/// route.
/// </summary>
[Authorize(Policy = "module-settings")]
[Route("/system-email-outbox")]
public class SystemEmailOutbox : ComponentBase
{
    /// <summary>
    /// Every read and every action on this page goes through this client; failures surface as
    /// exceptions that the handlers turn into the error message.
    /// </summary>
    [Inject] private ISettingsApiClient SettingsApi { get; set; } = default!;

    /// <summary>
    /// Last successful outbox snapshot. It stays null until the first load succeeds, which shows
    /// the loading text. A later failed load keeps the old value, but the error branch hides it.
    /// </summary>
    private EmailOutboxMonitorDto? data;
    /// <summary>
    /// Row awaiting delete confirmation. While it is non-null, the confirm panel is drawn, and
    /// DoCancel reads its id from here.
    /// </summary>
    private EmailOutboxLogItemDto? pendingCancel;
    /// <summary>
    /// Loaded detail of one message. Non-null shows the detail card; the close button sets it back
    /// to null without any API call.
    /// </summary>
    private EmailOutboxDetailDto? detail;
    /// <summary>
    /// Status filter sent to the API as is. It starts empty and is replaced by the select's value
    /// in OnStatusChanged.
    /// </summary>
    private string status = "";
    private string search = "";
    /// <summary>
    /// Optional lower date bound from the date input. Null means the input is empty or could not be
    /// parsed.
    /// </summary>
    private DateTime? from;
    private DateTime? to;
    /// <summary>
    /// Message of the last failed API call. While non-null, it replaces the entire monitor with an
    /// alert and a retry button. Only a successful Reload clears it.
    /// </summary>
    private string? error;
    /// <summary>
    /// Result text of the last action. Reload resets it, so action handlers assign it after
    /// reloading.
    /// </summary>
    private string? notice;
    /// <summary>
    /// True while an API call is running. Action buttons bind their disabled attribute to it, and
    /// the handlers reset it in finally blocks.
    /// </summary>
    private bool loading;

    /// <summary>
    /// Sequence numbers here are fixed per call site, as the Blazor diff requires. Helper methods
    /// are wrapped in regions so they can restart their own numbering at 0 without clashing with
    /// these. The error, loading and monitor branches are exclusive, but the detail and cancel
    /// panels are checked separately, so they still appear under an error alert.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Levélforgalom")));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "<h1>Levélforgalom</h1>\n");
        builder.AddMarkupContent(4,
            "<p class=\"page-lead\">\n" +
            "    A kimenő levelek várólistája és teljes küldési naplója (a <strong>Junior.Settings</strong>\n" +
            "    szolgáltatáson keresztül). A rendszer minden kiküldött levelet nyilvántart: kinek, mikor,\n" +
            "    melyik szabály alapján ment ki — ez egyben az <strong>adatvédelmi kiküldési napló</strong>.\n" +
            "</p>");

        // The error check comes before the data check, so a failed reload hides stale data even
        // though data is still set.
        if (error != null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "alert alert-danger");
            builder.AddContent(7, "A Junior.Settings szolgáltatás nem érhető el: ");
            builder.AddContent(8, error);
            builder.AddContent(9, " ");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "btn btn-sm btn-outline-danger ms-2");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
            builder.AddAttribute(13, "disabled", loading);
            builder.AddContent(14, "Újra");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (data is null)
        {
            builder.AddMarkupContent(15, "<p><em>Betöltés…</em></p>");
        }
        else
        {
            builder.OpenRegion(16);
            RenderMonitor(builder, data);
            builder.CloseRegion();
        }

        if (detail is not null)
        {
            builder.OpenRegion(17);
            RenderDetail(builder, detail);
            builder.CloseRegion();
        }

        if (pendingCancel is not null)
        {
            builder.OpenRegion(18);
            RenderCancelConfirm(builder, pendingCancel);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Draws, in order: the pause banner and toggle, the four summary cards, a stuck or slow-queue
    /// alert, the filter bar, the notice, and finally either the empty-result text or the message
    /// table.
    /// </summary>
    private void RenderMonitor(RenderTreeBuilder b, EmailOutboxMonitorDto monitor)
    {
        var summary = monitor.Summary;
        var paused = summary.SendingPaused;

        // Kiküldés állapota és leállító/folytató gomb
        b.OpenElement(0, "div");
        // A paused queue gets a red card border, and the toggle button flips between a green
        // resume and a red stop style.
        b.AddAttribute(1, "class", "card mb-3 " + (paused ? "border-danger" : ""));
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "card-body py-2 d-flex align-items-center justify-content-between flex-wrap gap-2");
        b.OpenElement(4, "div");
        if (paused)
        {
            b.AddMarkupContent(5,
                "<span class=\"badge text-bg-danger me-2\">KIKÜLDÉS LEÁLLÍTVA</span>\n" +
                "<span class=\"small\">Jelenleg <strong>egyetlen levél sem megy ki</strong>. A várakozó levelek " +
                "megmaradnak; a folytatáskor onnan indulnak, ahol megálltak.</span>");
        }
        else
        {
            b.AddMarkupContent(6,
                "<span class=\"badge text-bg-success me-2\">KIKÜLDÉS AKTÍV</span>\n" +
                "<span class=\"small\">A rendszer folyamatosan küldi a várakozó leveleket. Hibás tömeges " +
                "kiküldést a leállítással lehet megfogni, amíg ki nem mentek.</span>");
        }
        b.CloseElement();
        b.OpenElement(7, "button");
        b.AddAttribute(8, "class", "btn btn-sm " + (paused ? "btn-success" : "btn-danger"));
        b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePause));
        b.AddAttribute(10, "disabled", loading);
        b.AddContent(11, paused ? "Kiküldés folytatása" : "Kiküldés leállítása");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        // Összesítő kártyák
        b.OpenElement(12, "div");
        b.AddAttribute(13, "class", "row g-2 mb-3");
        // Each stat card sits in its own region because RenderStatCard numbers its frames from 0;
        // without the regions, the four calls would reuse the same sequence numbers.
        b.OpenRegion(14);
        RenderStatCard(b, "Várakozó", summary.Pending, "card h-100", "fs-4");
        b.CloseRegion();
        b.OpenRegion(15);
        RenderStatCard(b, "Újrapróbálkozik", summary.Retrying, "card h-100",
            "fs-4 " + (summary.Retrying > 0 ? "text-warning" : ""));
        b.CloseRegion();
        b.OpenRegion(16);
        RenderStatCard(b, "Elakadt", summary.Stuck, "card h-100 " + (summary.Stuck > 0 ? "border-danger" : ""),
            "fs-4 " + (summary.Stuck > 0 ? "text-danger fw-bold" : ""));
        b.CloseRegion();
        b.OpenRegion(17);
        RenderStatCard(b, "Elküldve (24 óra)", summary.SentLast24h, "card h-100", "fs-4");
        b.CloseRegion();
        b.CloseElement();

        // A stuck-message alert takes precedence over the slow-queue warning. The warning needs no
        // stuck messages and an oldest pending time more than an hour before UtcNow. For example,
        // oldest pending 90 minutes ago gives the text "1 órája".
        if (summary.Stuck > 0)
        {
            b.OpenElement(18, "div");
            b.AddAttribute(19, "class", "alert alert-danger py-2");
            b.OpenElement(20, "strong");
            b.AddContent(21, summary.Stuck);
            b.AddContent(22, " levél elakadt.");
            b.CloseElement();
            b.AddMarkupContent(23,
                "\nAz újrapróbálkozási keret elfogyott, ezért ezeket a rendszer magától már nem küldi ki.\n" +
                "Leggyakoribb ok: hibás vagy lejárt levélküldési jelszó. A hiba elhárítása után\n" +
                "az érintett soroknál a <em>Újraküldés</em> gombbal engedhetők vissza a sorba.\n");
            b.CloseElement();
        }
        else if (summary.OldestPendingAt is DateTime oldest && oldest < DateTime.UtcNow.AddHours(-1))
        {
            b.OpenElement(24, "div");
            b.AddAttribute(25, "class", "alert alert-warning py-2");
            b.AddContent(26, "A legrégebbi kiküldetlen levél ");
            b.OpenElement(27, "strong");
            b.AddContent(28, FormatAge(oldest));
            b.CloseElement();
            b.AddContent(29, " óta várakozik. Ha ez nő, a küldő szolgáltatás (Operations) valószínűleg nem fut.");
            b.CloseElement();
        }

        // Szűrők
        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "d-flex align-items-end gap-3 mb-3 flex-wrap");

        b.OpenElement(32, "div");
        b.AddMarkupContent(33, "<label class=\"form-label mb-1\">Állapot</label>\n");
        b.OpenElement(34, "select");
        b.AddAttribute(35, "class", "form-select form-select-sm");
        // The select only receives the current value; user changes come back through onchange to
        // OnStatusChanged, which stores the value and reloads.
        b.AddAttribute(36, "value", status);
        b.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnStatusChanged));
        b.OpenElement(38, "option");
        b.AddAttribute(39, "value");
        b.AddContent(40, "mind");
        b.CloseElement();
        b.OpenElement(41, "option");
        b.AddAttribute(42, "value", "pending");
        b.AddContent(43, "várakozó");
        b.CloseElement();
        b.OpenElement(44, "option");
        b.AddAttribute(45, "value", "retrying");
        b.AddContent(46, "újrapróbálkozik");
        b.CloseElement();
        b.OpenElement(47, "option");
        b.AddAttribute(48, "value", "stuck");
        b.AddContent(49, "elakadt");
        b.CloseElement();
        b.OpenElement(50, "option");
        b.AddAttribute(51, "value", "sent");
        b.AddContent(52, "elküldve");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(53, "div");
        b.AddMarkupContent(54, "<label class=\"form-label mb-1\">Címzett vagy tárgy</label>\n");
        b.OpenElement(55, "input");
        b.AddAttribute(56, "class", "form-control form-control-sm");
        b.AddAttribute(57, "style", "width: 16rem;");
        b.AddAttribute(58, "value", search);
        // The standard change event fires when the input is committed (blur or Enter), not on
        // every keystroke, so each committed search triggers one Reload.
        b.AddAttribute(59, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchChanged));
        b.AddAttribute(60, "placeholder", "keresés…");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(61, "div");
        b.AddMarkupContent(62, "<label class=\"form-label mb-1\">Ettől</label>\n");
        b.OpenElement(63, "input");
        b.AddAttribute(64, "type", "date");
        b.AddAttribute(65, "class", "form-control form-control-sm");
        // Date inputs take the yyyy-MM-dd format, so a null bound renders as no value and the
        // field shows empty.
        b.AddAttribute(66, "value", from?.ToString("yyyy-MM-dd"));
        b.AddAttribute(67, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFromChanged));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(68, "div");
        b.AddMarkupContent(69, "<label class=\"form-label mb-1\">Eddig</label>\n");
        b.OpenElement(70, "input");
        b.AddAttribute(71, "type", "date");
        b.AddAttribute(72, "class", "form-control form-control-sm");
        b.AddAttribute(73, "value", to?.ToString("yyyy-MM-dd"));
        b.AddAttribute(74, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnToChanged));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(75, "button");
        b.AddAttribute(76, "class", "btn btn-sm btn-outline-primary");
        b.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
        b.AddAttribute(78, "disabled", loading);
        b.AddContent(79, loading ? "Frissítés…" : "Frissítés");
        b.CloseElement();
        b.CloseElement();

        if (notice != null)
        {
            b.OpenElement(80, "div");
            b.AddAttribute(81, "class", "alert alert-success py-2");
            b.AddContent(82, notice);
            b.CloseElement();
        }

        // With no matching items, the method returns here, so the count line and the table are
        // skipped; the filters and notice above are already drawn.
        if (monitor.Items.Count == 0)
        {
            b.AddMarkupContent(83, "<p class=\"text-muted\">Nincs a szűrésnek megfelelő levél.</p>");
            return;
        }

        b.OpenElement(84, "p");
        b.AddAttribute(85, "class", "small text-muted mb-1");
        // The shown count is the number of items returned, while TotalMatching is reported
        // separately by the API. They can differ, e.g. "200 megjelenítve 1350 találatból."
        b.AddContent(86, monitor.Items.Count);
        b.AddContent(87, " megjelenítve ");
        b.AddContent(88, monitor.TotalMatching);
        b.AddContent(89, " találatból.");
        b.CloseElement();

        b.OpenElement(90, "div");
        b.AddAttribute(91, "class", "table-responsive");
        b.OpenElement(92, "table");
        b.AddAttribute(93, "class", "table table-sm table-striped align-middle");
        b.AddMarkupContent(94,
            "<thead><tr><th style=\"width: 10rem;\">Létrehozva</th>\n" +
            "<th style=\"width: 8rem;\">Állapot</th>\n" +
            "<th>Címzett</th>\n" +
            "<th>Tárgy</th>\n" +
            "<th style=\"width: 12rem;\">Szabály</th>\n" +
            "<th style=\"width: 9rem;\"></th></tr></thead>\n");
        b.OpenElement(95, "tbody");
        // Every row uses the same region sequence with no key, so rows are matched by position
        // when the list changes between renders.
        foreach (var m in monitor.Items)
        {
            b.OpenRegion(96);
            RenderRow(b, m);
            b.CloseRegion();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Takes the value as object so integer counts can be passed directly; the caller supplies the
    /// card and value CSS classes, which carry the warning and danger highlighting.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder b, string label, object value, string cardClass, string valueClass)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "col-6 col-md-3");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", cardClass);
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "card-body py-2");
        b.OpenElement(6, "div");
        b.AddAttribute(7, "class", "small text-muted");
        b.AddContent(8, label);
        b.CloseElement();
        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", valueClass);
        b.AddContent(11, value);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Renders one log row: created time, status badge with attempt count, recipient, subject with
    /// attachment and error hints, rule key, and the action buttons allowed for that status.
    /// </summary>
    private void RenderRow(RenderTreeBuilder b, EmailOutboxLogItemDto m)
    {
        b.OpenElement(0, "tr");

        b.OpenElement(1, "td");
        b.AddAttribute(2, "class", "text-nowrap small");
        // ToLocalTime treats an Unspecified or UTC value as UTC and shows it in the time zone of
        // the process running the component.
        b.AddContent(3, m.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
        b.CloseElement();

        b.OpenElement(4, "td");
        b.OpenElement(5, "span");
        b.AddAttribute(6, "class", "badge " + StatusBadge(m.Status));
        b.AddContent(7, StatusLabel(m.Status));
        b.CloseElement();
        // The attempt counter appears only after at least one attempt, e.g. "3×" next to the
        // badge.
        if (m.AttemptCount > 0)
        {
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "small text-muted ms-1");
            b.AddContent(10, m.AttemptCount);
            b.AddContent(11, "×");
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(12, "td");
        b.AddAttribute(13, "class", "small");
        b.AddContent(14, m.To);
        if (!string.IsNullOrWhiteSpace(m.ToName))
        {
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "text-muted");
            b.AddContent(17, "(");
            b.AddContent(18, m.ToName);
            b.AddContent(19, ")");
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(20, "td");
        b.AddAttribute(21, "class", "small");
        b.AddContent(22, m.Subject);
        if (m.AttachmentNames.Count > 0)
        {
            b.OpenElement(23, "span");
            b.AddAttribute(24, "class", "text-muted ms-1");
            // The tooltip lists every attachment name, while the visible text shows only the
            // paperclip and the count.
            b.AddAttribute(25, "title", string.Join(", ", m.AttachmentNames));
            b.AddContent(26, "📎 ");
            b.AddContent(27, m.AttachmentNames.Count);
            b.CloseElement();
        }
        // The last error is placed in a details element, which the browser shows collapsed until
        // the user opens the summary.
        if (m.LastError != null)
        {
            b.OpenElement(28, "details");
            b.AddAttribute(29, "class", "mt-1");
            b.AddMarkupContent(30, "<summary class=\"text-danger small\">Hiba</summary>\n");
            b.OpenElement(31, "pre");
            b.AddAttribute(32, "class", "small mb-0");
            b.AddContent(33, m.LastError);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(34, "td");
        b.AddAttribute(35, "class", "font-monospace small text-break");
        b.AddContent(36, m.RuleKey);
        b.CloseElement();

        b.OpenElement(37, "td");
        b.AddAttribute(38, "class", "text-end text-nowrap");
        b.OpenElement(39, "button");
        b.AddAttribute(40, "class", "btn btn-sm btn-outline-secondary");
        // The lambda captures this row's item, so each button opens the detail of its own message
        // id.
        b.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(m.Id)));
        b.AddAttribute(42, "disabled", loading);
        b.AddContent(43, "Megnyitás");
        b.CloseElement();
        // Retry is offered only for stuck messages. Delete is offered for every status except
        // "sent", including statuses this page has no label for.
        if (m.Status == "stuck")
        {
            b.OpenElement(44, "button");
            b.AddAttribute(45, "class", "btn btn-sm btn-outline-primary ms-1");
            b.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetryOne(m.Id)));
            b.AddAttribute(47, "disabled", loading);
            b.AddContent(48, "Újraküldés");
            b.CloseElement();
        }
        if (m.Status != "sent")
        {
            b.OpenElement(49, "button");
            b.AddAttribute(50, "class", "btn btn-sm btn-outline-danger ms-1");
            b.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmCancel(m)));
            b.AddAttribute(52, "disabled", loading);
            b.AddAttribute(53, "title", "A levél törlése, mielőtt kimenne");
            b.AddContent(54, "Törlés");
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// Draws the opened message: a header with a close button, rule and timestamp metadata, the
    /// attachment list, and the body, either as sandboxed HTML or as wrapped plain text.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder b, EmailOutboxDetailDto d)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "card mt-3");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "card-header d-flex justify-content-between align-items-center");
        b.OpenElement(4, "span");
        b.OpenElement(5, "strong");
        b.AddContent(6, d.Subject);
        b.CloseElement();
        b.AddContent(7, " — ");
        b.AddContent(8, d.To);
        b.CloseElement();
        b.OpenElement(9, "button");
        b.AddAttribute(10, "class", "btn-close");
        // Closing only drops the loaded detail locally; nothing is sent to the API.
        b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { detail = null; }));
        b.AddAttribute(12, "aria-label", "Bezárás");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(13, "div");
        b.AddAttribute(14, "class", "card-body");
        b.OpenElement(15, "dl");
        b.AddAttribute(16, "class", "row small mb-2");
        b.AddMarkupContent(17, "<dt class=\"col-sm-3\">Szabály</dt>\n");
        b.OpenElement(18, "dd");
        b.AddAttribute(19, "class", "col-sm-9 font-monospace");
        b.AddContent(20, d.RuleKey);
        b.CloseElement();
        b.AddMarkupContent(21, "<dt class=\"col-sm-3\">Létrehozva</dt>\n");
        b.OpenElement(22, "dd");
        b.AddAttribute(23, "class", "col-sm-9");
        b.AddContent(24, d.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        b.CloseElement();
        b.AddMarkupContent(25, "<dt class=\"col-sm-3\">Elküldve</dt>\n");
        b.OpenElement(26, "dd");
        b.AddAttribute(27, "class", "col-sm-9");
        // A null SentAt means the message has not gone out yet, and the dash text is shown instead
        // of a timestamp.
        b.AddContent(28, d.SentAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "— még nem");
        b.CloseElement();
        if (d.AttachmentNames.Count > 0)
        {
            b.AddMarkupContent(29, "<dt class=\"col-sm-3\">Mellékletek</dt>\n");
            b.OpenElement(30, "dd");
            b.AddAttribute(31, "class", "col-sm-9");
            b.AddContent(32, string.Join(", ", d.AttachmentNames));
            b.AddMarkupContent(33, "\n<span class=\"text-muted\">(a tartalom kiküldés után törlődik, a fájlnév marad)</span>");
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(34, "div");
        b.AddAttribute(35, "class", "border rounded p-2 bg-light");
        if (d.IsHtml)
        {
            // A HTML törzs homokozóban jelenik meg, szkriptek nélkül
            b.OpenElement(36, "iframe");
            // A bare sandbox attribute applies every iframe restriction. The body is passed
            // through srcdoc, so it becomes its own document instead of being inserted into this
            // page's markup.
            b.AddAttribute(37, "sandbox");
            b.AddAttribute(38, "srcdoc", d.Body);
            b.AddAttribute(39, "style", "width:100%; height:26rem; border:0;");
            b.CloseElement();
        }
        else
        {
            b.OpenElement(40, "pre");
            b.AddAttribute(41, "class", "mb-0 small");
            b.AddAttribute(42, "style", "white-space: pre-wrap;");
            // Plain-text bodies go through AddContent, which encodes the text, and pre-wrap keeps
            // the line breaks while still wrapping long lines.
            b.AddContent(43, d.Body);
            b.CloseElement();
        }
        b.CloseElement();

        b.AddMarkupContent(44,
            "<p class=\"small text-muted mt-2 mb-0\">\n" +
            "    A levél megnyitása naplózásra került (<span class=\"font-monospace\">email.view</span>) —\n" +
            "    a Naplózás (audit) oldalon látszik, ki és mikor olvasta el.\n" +
            "</p>");
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// Asks for confirmation before deleting the row stored in pendingCancel, showing its recipient
    /// and subject. The delete button calls DoCancel, which reads the id from the field, not from
    /// this parameter.
    /// </summary>
    private void RenderCancelConfirm(RenderTreeBuilder b, EmailOutboxLogItemDto m)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "alert alert-danger mt-3");
        b.OpenElement(2, "p");
        b.AddAttribute(3, "class", "mb-2");
        b.AddMarkupContent(4, "Biztosan törli ezt a levelet, mielőtt kimenne?<br>\n");
        b.OpenElement(5, "strong");
        b.AddContent(6, m.To);
        b.CloseElement();
        b.AddContent(7, " — ");
        b.AddContent(8, m.Subject);
        b.CloseElement();
        b.AddMarkupContent(9,
            "<p class=\"small mb-2\">\n" +
            "    A levél véglegesen törlődik, és soha nem megy ki. A törlés naplózásra kerül\n" +
            "    (<span class=\"font-monospace\">email.cancel</span>) a címzettel és a tárggyal együtt.\n" +
            "</p>\n");
        b.OpenElement(10, "button");
        b.AddAttribute(11, "class", "btn btn-sm btn-danger");
        b.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoCancel));
        b.AddAttribute(13, "disabled", loading);
        b.AddContent(14, "Törlés");
        b.CloseElement();
        b.OpenElement(15, "button");
        b.AddAttribute(16, "class", "btn btn-sm btn-outline-secondary ms-1");
        // Cancelling the confirmation just clears the pending row; no API call is made.
        b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { pendingCancel = null; }));
        b.AddContent(18, "Mégsem");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The first load runs here. Until it completes, data is null and the page shows the loading
    /// text.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Reload();
    }

    /// <summary>
    /// Fetches the outbox with the current filters. The third argument is always null and the last
    /// is always 200. A success replaces data and clears the error; a failure keeps the old data
    /// but sets the error, which hides it.
    /// </summary>
    private async Task Reload()
    {
        loading = true;
        notice = null;
        try
        {
            data = await SettingsApi.GetEmailOutboxAsync(status, search, null, from, to, 200);
            error = null;
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
        finally
        {
            loading = false;
        }
    }

    private async Task OnStatusChanged(ChangeEventArgs e)
    {
        // The new status is stored before reloading so that Reload sends it; a missing value
        // becomes an empty string.
        status = e.Value?.ToString() ?? "";
        await Reload();
    }

    private async Task OnSearchChanged(ChangeEventArgs e)
    {
        search = e.Value?.ToString() ?? "";
        await Reload();
    }

    private async Task OnFromChanged(ChangeEventArgs e)
    {
        // A cleared date input gives an empty string, which fails to parse and resets the bound to
        // null. A valid date parses to midnight of that day.
        from = DateTime.TryParse(e.Value?.ToString(), out var d) ? d : null;
        await Reload();
    }

    private async Task OnToChanged(ChangeEventArgs e)
    {
        to = DateTime.TryParse(e.Value?.ToString(), out var d) ? d : null;
        await Reload();
    }

    /// <summary>
    /// Loads the detail for one message id. A failure sets the error, which replaces the monitor
    /// with the error alert until the next successful Reload.
    /// </summary>
    private async Task OpenDetail(int id)
    {
        loading = true;
        try { detail = await SettingsApi.GetEmailOutboxDetailAsync(id); }
        catch (Exception ex) { error = ex.Message; }
        finally { loading = false; }
    }

    /// <summary>
    /// Asks the API to requeue one stuck message. Its boolean result only selects the notice text,
    /// and the list is reloaded either way so the row's new status shows.
    /// </summary>
    private async Task RetryOne(int id)
    {
        loading = true;
        try
        {
            var ok = await SettingsApi.RetryEmailOutboxAsync(id);
            var msg = ok
                ? "A levél visszakerült a küldési sorba."
                : "A levél nem küldhető újra (ismeretlen azonosító, vagy már kiment).";
            await Reload();
            notice = msg;     // a Reload törli, ezért utána
        }
        catch (Exception ex) { error = ex.Message; }
        finally { loading = false; }
    }

    /// <summary>
    /// The target state is the inverse of the pause flag in the last loaded snapshot, so nothing
    /// happens before the first successful load. After the call, the reload refreshes the banner.
    /// </summary>
    private async Task TogglePause()
    {
        if (data is null) return;
        var target = !data.Summary.SendingPaused;
        loading = true;
        try
        {
            var ok = await SettingsApi.SetEmailSendingPausedAsync(target);
            var msg = ok
                ? (target
                    ? "A kiküldés leállítva — mostantól egyetlen levél sem megy ki."
                    : "A kiküldés folytatódik.")
                : "A művelet nem sikerült.";
            await Reload();
            notice = msg;
        }
        catch (Exception ex) { error = ex.Message; }
        finally { loading = false; }
    }

    /// <summary>
    /// Only remembers the row; nothing is deleted until the user confirms through DoCancel.
    /// </summary>
    private void ConfirmCancel(EmailOutboxLogItemDto m) => pendingCancel = m;

    /// <summary>
    /// The id is copied from pendingCancel before the await. The panel is closed only after the API
    /// call returns, whatever its result; if the call throws, pendingCancel stays set and the
    /// confirm panel remains.
    /// </summary>
    private async Task DoCancel()
    {
        if (pendingCancel is null) return;
        var id = pendingCancel.Id;
        loading = true;
        try
        {
            var ok = await SettingsApi.CancelEmailOutboxAsync(id);
            var msg = ok
                ? "A levél törölve — nem fog kimenni."
                : "A levél nem törölhető (ismeretlen azonosító, vagy már kiment).";
            pendingCancel = null;
            await Reload();
            notice = msg;
        }
        catch (Exception ex) { error = ex.Message; }
        finally { loading = false; }
    }

    /// <summary>
    /// Maps known status codes to display labels; any other code is shown unchanged.
    /// </summary>
    private static string StatusLabel(string s) => s switch
    {
        "pending" => "várakozó",
        "retrying" => "újrapróbál",
        "stuck" => "elakadt",
        "sent" => "elküldve",
        _ => s,
    };

    /// <summary>
    /// Pending and any unknown status share the neutral secondary badge style.
    /// </summary>
    private static string StatusBadge(string s) => s switch
    {
        "sent" => "text-bg-success",
        "stuck" => "text-bg-danger",
        "retrying" => "text-bg-warning",
        _ => "text-bg-secondary",
    };

    /// <summary>
    /// Truncates to the largest whole unit: 1 day 23 hours gives "1 napja", 5 hours 50 minutes
    /// gives "5 órája". The shown caller passes only ages over an hour, so it never reaches the
    /// minute branch.
    /// </summary>
    private static string FormatAge(DateTime utc)
    {
        var span = DateTime.UtcNow - utc;
        if (span.TotalDays >= 1) return $"{(int)span.TotalDays} napja";
        if (span.TotalHours >= 1) return $"{(int)span.TotalHours} órája";
        return $"{(int)span.TotalMinutes} perce";
    }
}
