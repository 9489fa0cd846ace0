/*
 * Shows a staff-only list of exams with an inline editor, built by hand with RenderTreeBuilder
 * instead of Razor markup. OnInitializedAsync loads the dropdown lookups and then the list.
 * Toolbar, row and editor events change the component's fields, and each handler that changes data
 * reloads the list afterwards. The `editing` field decides the mode: while it holds a copy, the
 * create button is hidden and every row button is disabled. A LiveUpdates child reports changes
 * made elsewhere so the list can be refreshed, and each row carries a popover of PDF report links.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Junior.Core.Contracts;
using Junior.Operations.Components.Shared;
using Junior.Operations.Services;

namespace Junior.Operations.Components.Pages;

/// <summary>
/// Only users who meet the "module-operations" policy can open the page, and the route is fixed at
/// /exams, so nothing reaches the component through the address.
/// </summary>
[Authorize(Policy = "module-operations")]
[Route("/exams")]
public class Exams : ComponentBase
{
    /// <summary>
    /// Every read and write goes through this client. Each call is wrapped in try/catch, and
    /// failures end up in statusMessage, not as exceptions.
    /// </summary>
    [Inject] private IJuniorApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null means the first load has not finished, which shows a loading line. An empty list shows
    /// the no-results line. Load replaces the whole list every time it runs.
    /// </summary>
    private List<ExamDto>? rows;
    /// <summary>
    /// Starts as true, so the first load asks only for active exams. The header switch renders its
    /// checked state from this value.
    /// </summary>
    private bool activeOnly = true;
    /// <summary>
    /// Starts as an empty object, so the two selects show only their placeholder option until
    /// GetExamLookupsAsync returns, and also if that call fails.
    /// </summary>
    private ExamLookupsDto lookups = new();
    /// <summary>
    /// A detached copy of the exam being created or edited, or null when no editor is open. Besides
    /// showing the form, a non-null value hides the create button and locks the row buttons.
    /// </summary>
    private ExamDto? editing;
    /// <summary>
    /// Set only while Save awaits the API. It disables both form buttons so the same edit cannot be
    /// submitted twice.
    /// </summary>
    private bool saving;
    /// <summary>
    /// One shared banner for load, save and delete results. A later message overwrites an earlier
    /// one, and null hides the banner.
    /// </summary>
    private string? statusMessage;
    /// <summary>
    /// Inserted straight into the Bootstrap class as alert-{statusKind}. The code sets only
    /// "success" or "danger".
    /// </summary>
    private string statusKind = "success";
    // True when a LiveUpdates refresh replaced the list while the editor was
    // open (i.e. another user changed it meanwhile) — informational banner.
    private bool listChangedElsewhere;

    /// <summary>
    /// Emitted as raw markup at the end of every render. The popover rules rely on the HTML popover
    /// attribute and CSS anchor positioning, so each popover opens under the button whose
    /// anchor-name matches its position-anchor.
    /// </summary>
    private const string ReportsStyles = """
    <style>
        .reports-btn {
            border: 1px solid var(--accent-deep, #4338ca);
            background: transparent;
            color: var(--accent-deep, #4338ca);
            font-weight: 500;
        }
        .reports-btn:hover, .reports-btn:focus {
            background: var(--accent-soft, #eef2ff);
            color: var(--accent-deep, #4338ca);
            border-color: var(--accent-deep, #4338ca);
        }
        .reports-btn:disabled {
            color: var(--ink-muted, #6b7280);
            border-color: var(--rule, #e5e7eb);
            background: transparent;
        }

        .reports-popover {
            /* HTML5 popover defaults: position: fixed, in top layer.
               Clear default centering and anchor below the trigger button. */
            position: fixed;
            inset: auto;
            top: anchor(bottom);
            right: anchor(right);
            margin: 6px 0 0;
            width: min(360px, 92vw);
            max-height: 70vh;
            overflow: auto;
            background: var(--surface, #fff);
            border: 1px solid var(--rule, #e5e7eb);
            border-radius: 10px;
            box-shadow: 0 14px 40px rgba(15, 23, 42, 0.18);
            padding: 0.75rem 0.85rem;
        }
        .reports-popover__head {
            display: flex; flex-direction: column;
            padding-bottom: 0.5rem;
            margin-bottom: 0.5rem;
            border-bottom: 1px solid var(--rule, #e5e7eb);
        }
        .reports-popover__sub { font-size: 0.82rem; color: var(--ink-muted, #6b7280); }
        .reports-list { list-style: none; padding: 0; margin: 0.5rem 0 0; }
        .reports-list li + li { margin-top: 0.4rem; }
        .reports-item {
            display: flex; flex-direction: column;
            padding: 0.65rem 0.85rem;
            border: 1px solid var(--rule, #e5e7eb);
            border-radius: 8px;
            text-decoration: none;
            color: inherit;
            transition: background 120ms ease, border-color 120ms ease;
        }
        .reports-item:hover {
            background: var(--accent-soft, #eef2ff);
            border-color: var(--accent, #6366f1);
        }
        .reports-item__title { font-weight: 600; }
        .reports-item__hint { font-size: 0.82rem; color: var(--ink-muted, #6b7280); }
        .reports-item--disabled {
            opacity: 0.55; pointer-events: none; background: var(--surface-muted, #f9fafb);
        }
    </style>
    """;

    /// <summary>
    /// Sequence numbers are fixed literals, so the diff can match frames between renders.
    /// Conditional blocks keep their numbers whether they are shown or not, and the loops reuse the
    /// same numbers on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Vizsgák")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        // Passes the two entity names to watch and OnRemoteChange as the callback. Building the
        // callback with this as receiver ties it to this component.
        builder.OpenComponent<LiveUpdates>(4);
        builder.AddComponentParameter(5, "Watch", new string[] { "Exam", "Booking" });
        builder.AddComponentParameter(6, "OnChanged", EventCallback.Factory.Create(this, OnRemoteChange));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n");
        builder.AddMarkupContent(8, "<h1>Vizsgák</h1>");

        // Shown only after a remote refresh that happened while the editor was open. The close
        // button only clears the flag and does not reload anything.
        if (listChangedElsewhere)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "alert alert-info alert-dismissible py-2");
            builder.AddMarkupContent(11, "\n        A lista időközben frissült egy másik felhasználó módosítása miatt.\n        ");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "btn-close");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { listChangedElsewhere = false; }));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "d-flex align-items-center mb-3 gap-3");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "form-check form-switch m-0");
        builder.OpenElement(20, "input");
        builder.AddAttribute(21, "class", "form-check-input");
        builder.AddAttribute(22, "type", "checkbox");
        builder.AddAttribute(23, "id", "activeOnly");
        builder.AddAttribute(24, "checked", activeOnly);
        // Toggling the switch reloads the list straight away with the new filter. Nothing is done
        // on the client side to filter the rows.
        builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnActiveToggled));
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n        ");
        builder.AddMarkupContent(27, "<label class=\"form-check-label\" for=\"activeOnly\">Csak aktív vizsgák</label>");
        builder.CloseElement();
        // The create button is left out entirely while an editor is open, so a second new exam
        // cannot be started over an unsaved one.
        if (editing is null)
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "btn btn-primary");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
            builder.AddMarkupContent(31, "+ Új vizsga");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (statusMessage is not null)
        {
            builder.OpenElement(32, "div");
            // For example, a statusKind of "danger" gives "alert alert-danger alert-dismissible",
            // which is Bootstrap's red dismissible box.
            builder.AddAttribute(33, "class", $"alert alert-{statusKind} alert-dismissible");
            builder.AddContent(34, statusMessage);
            builder.AddMarkupContent(35, "\n        ");
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "btn-close");
            // Dismissing the banner only sets the message to null. The statusKind stays as it was
            // until the next message is set.
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { statusMessage = null; }));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The editor is drawn above the table, so the list stays visible with its buttons disabled
        // while the form is open.
        if (editing is not null)
        {
            RenderEditor(builder);
        }

        if (rows is null)
        {
            // Numbers 208 and 209 come after the editor's range (40–207), so these lines keep
            // their own sequence numbers whether or not the editor was rendered.
            builder.AddMarkupContent(208, "<p><em>Betöltés...</em></p>");
        }
        else if (rows.Count == 0)
        {
            builder.AddMarkupContent(209, "<p>Nincs találat.</p>");
        }
        else
        {
            RenderTable(builder, rows);
        }

        // Added after the table, but the popovers still find these rules, because styles apply to
        // the whole page.
        builder.AddMarkupContent(351, ReportsStyles);
    }

    /// <summary>
    /// Only called when `editing` is non-null, so the null-forgiving operator holds here. The
    /// header text uses Id 0 to tell a new exam from an existing one.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "card mb-3");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "card-header");
        builder.AddContent(44, editing!.Id == 0 ? "Új vizsga" : "Vizsga szerkesztése");
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n        ");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "card-body");
        builder.OpenComponent<EditForm>(48);
        builder.AddComponentParameter(49, "Model", editing);
        // EditForm calls Save only after the DataAnnotationsValidator inside it finds no errors.
        // An invalid model stays in the form and shows the summary.
        builder.AddComponentParameter(50, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
        // The EditContext argument is ignored. The fields read `editing` directly through the
        // helper lambdas, which all point at the same model instance.
        builder.AddAttribute(51, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFormFields(RenderTreeBuilder form)
    {
        // Captured once per render. Every setter lambda below writes into this same object, which
        // is the one EditForm validates.
        var model = editing!;

        form.OpenComponent<DataAnnotationsValidator>(52);
        form.CloseComponent();
        form.AddMarkupContent(53, "\n                ");
        form.OpenComponent<ValidationSummary>(54);
        form.AddComponentParameter(55, "class", "text-danger");
        form.CloseComponent();
        form.AddMarkupContent(56, "\n\n                ");

        form.OpenElement(57, "div");
        form.AddAttribute(58, "class", "row g-2");

        form.OpenElement(59, "div");
        form.AddAttribute(60, "class", "col-md-3");
        form.AddMarkupContent(61, "<label class=\"form-label\">Dátum</label>\n                        ");
        // The date-only input passes no Type, so InputDate keeps its default. The three time
        // fields below pass DateTimeLocal so the user can also pick a time.
        AddDateInput(form, 62, null, model.ExamDate, v => model.ExamDate = v, () => model.ExamDate);
        form.CloseElement();
        form.AddMarkupContent(67, "\n                    ");

        form.OpenElement(68, "div");
        form.AddAttribute(69, "class", "col-md-3");
        form.AddMarkupContent(70, "<label class=\"form-label\">Nyelv</label>\n                        ");
        AddSelect(form, 71, model.LangId, v => model.LangId = v, () => model.LangId, options =>
        {
            // The empty value maps to null for InputSelect<int?>, so a language can be left unset.
            options.AddMarkupContent(77, "<option value>—</option>");
            // Options come from `lookups`. If those failed to load, only the placeholder remains,
            // and an existing LangId has no matching option.
            foreach (var language in lookups.Languages)
            {
                options.OpenElement(78, "option");
                options.AddAttribute(79, "value", language.Id);
                options.AddContent(80, language.Name);
                options.CloseElement();
            }
        });
        form.CloseElement();
        form.AddMarkupContent(81, "\n                    ");

        form.OpenElement(82, "div");
        form.AddAttribute(83, "class", "col-md-3");
        form.AddMarkupContent(84, "<label class=\"form-label\">Vizsgahely</label>\n                        ");
        AddSelect(form, 85, model.PlaceId, v => model.PlaceId = v, () => model.PlaceId, options =>
        {
            options.AddMarkupContent(91, "<option value>—</option>");
            foreach (var venue in lookups.Venues)
            {
                options.OpenElement(92, "option");
                options.AddAttribute(93, "value", venue.Id);
                options.AddContent(94, venue.Name);
                options.CloseElement();
            }
        });
        form.CloseElement();
        form.AddMarkupContent(95, "\n\n                    ");

        form.AddMarkupContent(96, "<div class=\"col-12\"><p class=\"text-muted small mb-1\">\n                            A termek és ügyelők a vizsgabeosztásnál, csoportonként kerülnek megadásra.\n                            Itt csak az alkalom időpontjai szerepelnek.\n                        </p></div>\n                    ");

        form.OpenElement(97, "div");
        form.AddAttribute(98, "class", "col-md-4");
        form.AddMarkupContent(99, "<label class=\"form-label\">Labor időpont</label>\n                        ");
        AddDateInput(form, 100, InputDateType.DateTimeLocal, model.LabTime, v => model.LabTime = v, () => model.LabTime);
        form.CloseElement();
        form.AddMarkupContent(106, "\n                    ");

        form.OpenElement(107, "div");
        form.AddAttribute(108, "class", "col-md-4");
        form.AddMarkupContent(109, "<label class=\"form-label\">Írásbeli időpont</label>\n                        ");
        AddDateInput(form, 110, InputDateType.DateTimeLocal, model.WriTime, v => model.WriTime = v, () => model.WriTime);
        form.CloseElement();
        form.AddMarkupContent(116, "\n                    ");

        form.OpenElement(117, "div");
        form.AddAttribute(118, "class", "col-md-4");
        form.AddMarkupContent(119, "<label class=\"form-label\">Szóbeli kezdés</label>\n                        ");
        AddDateInput(form, 120, InputDateType.DateTimeLocal, model.OrlTime, v => model.OrlTime = v, () => model.OrlTime);
        form.CloseElement();
        form.AddMarkupContent(126, "\n\n                    ");

        form.OpenElement(127, "div");
        form.AddAttribute(128, "class", "col-md-3");
        form.AddMarkupContent(129, "<label class=\"form-label\">Írásbeli max pont</label>\n                        ");
        // Unlike the other fields, the point fields are plain inputs outside the EditForm
        // bindings, so they get no field validation state from EditContext.
        AddPointInput(form, 130, model.WriMaxPoint, v => model.WriMaxPoint = v);
        form.CloseElement();
        form.AddMarkupContent(137, "\n                    ");

        form.OpenElement(138, "div");
        form.AddAttribute(139, "class", "col-md-3");
        form.AddMarkupContent(140, "<label class=\"form-label\">Szóbeli max pont</label>\n                        ");
        AddPointInput(form, 141, model.OrlMaxPoint, v => model.OrlMaxPoint = v);
        form.CloseElement();
        form.AddMarkupContent(148, "\n                    ");

        form.OpenElement(149, "div");
        form.AddAttribute(150, "class", "col-md-3");
        form.AddMarkupContent(151, "<label class=\"form-label\">Ár (HUF)</label>\n                        ");
        // InputNumber<int?> turns an empty box into null, so an exam can be saved without a price.
        form.OpenComponent<InputNumber<int?>>(152);
        form.AddComponentParameter(153, "class", "form-control");
        form.AddComponentParameter(154, "Value", model.Price);
        form.AddComponentParameter(155, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => { model.Price = v; }));
        form.AddComponentParameter(156, "ValueExpression", (Expression<Func<int?>>)(() => model.Price));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(157, "\n                    ");

        // Base 158 covers offsets 158 to 169, so the literal 170 that follows continues right
        // after the helper's range. The second checkbox does the same with 171 to 182, followed by
        // 183.
        AddCheckbox(form, 158, "active", model.Active, v => model.Active = v, () => model.Active,
            "<label class=\"form-check-label\" for=\"active\">Aktív</label>");
        form.AddMarkupContent(170, "\n                    ");

        AddCheckbox(form, 171, "isPrivate", model.IsPrivate, v => model.IsPrivate = v, () => model.IsPrivate,
            "<label class=\"form-check-label\" for=\"isPrivate\" title=\"Egy adott iskolának tartott vizsga: a nyilvános oldalon nem jelenik meg, és oda nem lehet jelentkezni.\">\n                                A vizsga zárt/privát\n                            </label>");
        form.AddMarkupContent(183, "\n\n                    ");

        form.OpenElement(184, "div");
        form.AddAttribute(185, "class", "col-12");
        form.AddMarkupContent(186, "<label class=\"form-label\">Megjegyzés</label>\n                        ");
        form.OpenComponent<InputTextArea>(187);
        form.AddComponentParameter(188, "class", "form-control");
        form.AddComponentParameter(189, "rows", "2");
        form.AddComponentParameter(190, "Value", model.Note);
        form.AddComponentParameter(191, "ValueChanged", EventCallback.Factory.Create<string?>(this, v => { model.Note = v; }));
        form.AddComponentParameter(192, "ValueExpression", (Expression<Func<string?>>)(() => model.Note));
        form.CloseComponent();
        form.CloseElement();

        form.CloseElement();
        form.AddMarkupContent(193, "\n\n                ");

        form.OpenElement(194, "div");
        form.AddAttribute(195, "class", "mt-3");
        form.OpenElement(196, "button");
        form.AddAttribute(197, "type", "submit");
        form.AddAttribute(198, "class", "btn btn-primary");
        // Both buttons are disabled while `saving` is true. Cancel is included so the form cannot
        // be cleared while the API call is still running.
        form.AddAttribute(199, "disabled", saving);
        form.AddMarkupContent(200, "Mentés");
        form.CloseElement();
        form.AddMarkupContent(201, "\n                    ");
        form.OpenElement(202, "button");
        form.AddAttribute(203, "type", "button");
        form.AddAttribute(204, "class", "btn btn-secondary");
        form.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        form.AddAttribute(206, "disabled", saving);
        form.AddMarkupContent(207, "Mégse");
        form.CloseElement();
        form.CloseElement();
    }

    /// <summary>
    /// Uses offsets seq to seq+5. When type is null, offset seq+1 is skipped rather than
    /// renumbered, so the other parameters keep stable sequence numbers.
    /// </summary>
    private void AddDateInput(RenderTreeBuilder builder, int seq, InputDateType? type, DateTime? value,
        Action<DateTime?> setter, Expression<Func<DateTime?>> expression)
    {
        builder.OpenComponent<InputDate<DateTime?>>(seq);
        if (type is not null)
        {
            builder.AddComponentParameter(seq + 1, "Type", type.Value);
        }
        builder.AddComponentParameter(seq + 2, "class", "form-control");
        builder.AddComponentParameter(seq + 3, "Value", value);
        // The setter writes straight into the model. ValueExpression tells EditForm which model
        // field this input stands for, for validation messages and CSS state.
        builder.AddComponentParameter(seq + 4, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddComponentParameter(seq + 5, "ValueExpression", expression);
        builder.CloseComponent();
    }

    /// <summary>
    /// The caller supplies the option list as a fragment, which is placed at seq+5. The fragment's
    /// own sequence numbers live in a separate frame, so they do not clash with those of the form.
    /// </summary>
    private void AddSelect(RenderTreeBuilder builder, int seq, int? value, Action<int?> setter,
        Expression<Func<int?>> expression, RenderFragment options)
    {
        builder.OpenComponent<InputSelect<int?>>(seq);
        builder.AddComponentParameter(seq + 1, "class", "form-select");
        builder.AddComponentParameter(seq + 2, "Value", value);
        builder.AddComponentParameter(seq + 3, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddComponentParameter(seq + 4, "ValueExpression", expression);
        builder.AddComponentParameter(seq + 5, "ChildContent", options);
        builder.CloseComponent();
    }

    /// <summary>
    /// Takes value as object? so any numeric field type can be passed in. A null value leaves the
    /// box empty. The min and max attributes only limit the browser's spinner and checks, and the
    /// server still gets whatever ParseInt returns.
    /// </summary>
    private void AddPointInput(RenderTreeBuilder builder, int seq, object? value, Action<int?> setter)
    {
        builder.OpenElement(seq, "input");
        builder.AddAttribute(seq + 1, "type", "number");
        builder.AddAttribute(seq + 2, "min", "0");
        builder.AddAttribute(seq + 3, "max", "255");
        builder.AddAttribute(seq + 4, "class", "form-control");
        builder.AddAttribute(seq + 5, "value", value);
        // Fires on change, not on every keystroke. Text that does not parse as an integer reaches
        // the setter as null.
        builder.AddAttribute(seq + 6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setter(ParseInt(e.Value))));
        builder.CloseElement();
    }

    /// <summary>
    /// Uses twelve consecutive sequence numbers, from seq to seq+11. The label is inserted as raw
    /// markup so callers can add attributes such as a tooltip title.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int seq, string id, bool value, Action<bool> setter,
        Expression<Func<bool>> expression, string labelMarkup)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "col-md-3 d-flex align-items-end");
        builder.OpenElement(seq + 2, "div");
        builder.AddAttribute(seq + 3, "class", "form-check");
        builder.OpenComponent<InputCheckbox>(seq + 4);
        builder.AddComponentParameter(seq + 5, "class", "form-check-input");
        builder.AddComponentParameter(seq + 6, "id", id);
        builder.AddComponentParameter(seq + 7, "Value", value);
        builder.AddComponentParameter(seq + 8, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.AddComponentParameter(seq + 9, "ValueExpression", expression);
        builder.CloseComponent();
        builder.AddMarkupContent(seq + 10, "\n                            ");
        builder.AddMarkupContent(seq + 11, labelMarkup);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The count paragraph shows list.Count. That is the number of rows the API returned for the
    /// current filter, not a total across all exams.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder, List<ExamDto> list)
    {
        builder.OpenElement(210, "p");
        builder.AddAttribute(211, "class", "text-muted");
        builder.AddContent(212, list.Count);
        builder.AddContent(213, " vizsga");
        builder.CloseElement();
        builder.AddMarkupContent(214, "\n    ");
        builder.OpenElement(215, "div");
        builder.AddAttribute(216, "class", "table-responsive");
        builder.OpenElement(217, "table");
        builder.AddAttribute(218, "class", "table table-sm table-striped align-middle");
        builder.AddMarkupContent(219, "<thead><tr><th>ID</th>\n                    <th>Dátum</th>\n                    <th>Nyelv</th>\n                    <th>Vizsgahely</th>\n                    <th>Labor</th>\n                    <th>Írásbeli</th>\n                    <th>Szóbeli (alap)</th>\n                    <th>Max í/sz</th>\n                    <th>Ár</th>\n                    <th>Aktív</th>\n                    <th>Zárt</th>\n                    <th>Jelentk.</th>\n                    <th style=\"width: 1%;\"></th></tr></thead>\n            ");
        builder.OpenElement(220, "tbody");
        foreach (var e in list)
        {
            RenderRow(builder, e);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderRow(RenderTreeBuilder builder, ExamDto e)
    {
        const string sep = "\n                        ";
        // Computed once per row, so every action button in every row is disabled while any editor
        // is open, including the reports trigger.
        var locked = editing is not null;

        builder.OpenElement(221, "tr");

        builder.OpenElement(222, "td");
        builder.OpenElement(223, "code");
        builder.AddContent(224, e.Id);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(225, sep);

        builder.OpenElement(226, "td");
        // Null dates render as empty cells, because AddContent gets a null string when ExamDate
        // has no value.
        builder.AddContent(227, e.ExamDate?.ToString("yyyy.MM.dd"));
        builder.CloseElement();
        builder.AddMarkupContent(228, sep);

        builder.OpenElement(229, "td");
        builder.AddContent(230, e.LanguageName);
        builder.CloseElement();
        builder.AddMarkupContent(231, sep);

        builder.OpenElement(232, "td");
        builder.AddContent(233, e.PlaceName);
        builder.CloseElement();
        builder.AddMarkupContent(234, sep);

        builder.OpenElement(235, "td");
        builder.AddContent(236, e.LabTime?.ToString("yyyy.MM.dd HH:mm"));
        builder.CloseElement();
        builder.AddMarkupContent(237, sep);

        builder.OpenElement(238, "td");
        builder.AddContent(239, e.WriTime?.ToString("yyyy.MM.dd HH:mm"));
        builder.CloseElement();
        builder.AddMarkupContent(240, sep);

        builder.OpenElement(241, "td");
        builder.AddContent(242, e.OrlTime?.ToString("yyyy.MM.dd HH:mm"));
        builder.CloseElement();
        builder.AddMarkupContent(243, sep);

        builder.OpenElement(244, "td");
        builder.AddContent(245, e.WriMaxPoint);
        builder.AddContent(246, " / ");
        builder.AddContent(247, e.OrlMaxPoint);
        builder.CloseElement();
        builder.AddMarkupContent(248, sep);

        builder.OpenElement(249, "td");
        // N0 gives whole numbers with the current culture's group separators. For example, 25000
        // shows as 25,000 under an English culture. A null price shows an empty cell.
        builder.AddContent(250, e.Price?.ToString("N0") ?? "");
        builder.CloseElement();
        builder.AddMarkupContent(251, sep);

        builder.OpenElement(252, "td");
        builder.AddContent(253, e.Active ? "✓" : "");
        builder.CloseElement();
        builder.AddMarkupContent(254, sep);

        builder.OpenElement(255, "td");
        builder.AddContent(256, e.IsPrivate ? "✓" : "");
        builder.CloseElement();
        builder.AddMarkupContent(257, sep);

        builder.OpenElement(258, "td");
        builder.AddContent(259, e.BookingCount);
        builder.CloseElement();
        builder.AddMarkupContent(260, sep);

        builder.OpenElement(261, "td");
        builder.AddAttribute(262, "class", "text-nowrap");

        builder.OpenElement(263, "button");
        builder.AddAttribute(264, "class", "btn btn-sm reports-btn");
        // The popover's id and the anchor name both include the exam Id, so each button opens, and
        // positions against, only its own row's popover.
        builder.AddAttribute(265, "popovertarget", $"reports-pop-{e.Id}");
        builder.AddAttribute(266, "style", $"anchor-name: --reports-btn-{e.Id}");
        builder.AddAttribute(267, "disabled", locked);
        builder.AddContent(268, "Riportok");
        builder.CloseElement();
        builder.AddMarkupContent(269, "\n                            ");

        builder.OpenElement(270, "div");
        builder.AddAttribute(271, "popover");
        builder.AddAttribute(272, "id", $"reports-pop-{e.Id}");
        builder.AddAttribute(273, "class", "reports-popover");
        builder.AddAttribute(274, "style", $"position-anchor: --reports-btn-{e.Id}");
        builder.OpenElement(275, "div");
        builder.AddAttribute(276, "class", "reports-popover__head");
        builder.AddMarkupContent(277, "<strong>Riportok</strong>\n                                    ");
        builder.OpenElement(278, "span");
        builder.AddAttribute(279, "class", "reports-popover__sub");
        builder.AddContent(280, e.ExamDate?.ToString("yyyy.MM.dd"));
        builder.AddMarkupContent(281, " —\n                                        ");
        builder.AddContent(282, e.LanguageName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(283, "\n                                ");

        builder.OpenElement(284, "ul");
        builder.AddAttribute(285, "class", "reports-list");
        // Bases 286, 295, 304, 313, 322 and 331 are nine apart. Each link uses seq-1 to seq+7, so
        // the ranges sit end to end, and the last one ends at 338, just before the 339 used below.
        AddReportLink(builder, 286, $"/exams/{e.Id}/jegyzokonyv.pdf", "Jegyzőkönyv", "Vizsga protokoll");
        AddReportLink(builder, 295, $"/exams/{e.Id}/beosztas.pdf", "Vizsgabeosztás", "Csoportbeosztás összesítő");
        AddReportLink(builder, 304, $"/exams/{e.Id}/labor.pdf", "Beeresztő — Labor", "Beszédértés beeresztő lista");
        AddReportLink(builder, 313, $"/exams/{e.Id}/irasbeli.pdf", "Beeresztő — Írásbeli", "Írásbeli beeresztő lista");
        AddReportLink(builder, 322, $"/exams/{e.Id}/szobeli.pdf", "Beeresztő — Szóbeli", "Szóbeli beeresztő lista");
        AddReportLink(builder, 331, $"/exams/{e.Id}/etikett.pdf", "Etikett", "Címke ív (postázáshoz)");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(339, "\n                            ");

        builder.OpenElement(340, "button");
        builder.AddAttribute(341, "class", "btn btn-sm btn-outline-secondary");
        // The lambda captures this row's DTO, so StartEdit gets the clicked exam and not the loop
        // variable's last value.
        builder.AddAttribute(342, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(e)));
        builder.AddAttribute(343, "disabled", locked);
        builder.AddContent(344, "Szerk.");
        builder.CloseElement();
        builder.AddMarkupContent(345, "\n                            ");

        builder.OpenElement(346, "button");
        builder.AddAttribute(347, "class", "btn btn-sm btn-outline-danger");
        // Deletes on the first click, with no confirmation step in this component.
        builder.AddAttribute(348, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(e)));
        builder.AddAttribute(349, "disabled", locked);
        builder.AddMarkupContent(350, "Töröl");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds the whitespace separator only from the second link on. The first link's base, 286, is
    /// the one value that skips it, so a first link at another base would get the separator as
    /// well.
    /// </summary>
    private static void AddReportLink(RenderTreeBuilder builder, int seq, string href, string title, string hint)
    {
        if (seq > 286)
        {
            builder.AddMarkupContent(seq - 1, "\n                                    ");
        }
        builder.OpenElement(seq, "li");
        builder.OpenElement(seq + 1, "a");
        builder.AddAttribute(seq + 2, "class", "reports-item");
        // Opens each PDF in a new tab. rel=noopener keeps the opened page from reaching this
        // window through window.opener.
        builder.AddAttribute(seq + 3, "target", "_blank");
        builder.AddAttribute(seq + 4, "rel", "noopener");
        builder.AddAttribute(seq + 5, "href", href);
        // Title and hint go in as raw markup. All callers pass fixed literal text.
        builder.AddMarkupContent(seq + 6, $"<span class=\"reports-item__title\">{title}</span>\n                                            ");
        builder.AddMarkupContent(seq + 7, $"<span class=\"reports-item__hint\">{hint}</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task OnRemoteChange()
    {
        // Another user (or process) changed exams/bookings: refresh silently,
        // announcing it if an editor is open.
        await Load();
        // Set after Load finishes, so the banner reflects whether an editor is open now. Refreshes
        // while no editor is open clear any banner left from before.
        listChangedElsewhere = editing is not null;
        StateHasChanged();
    }

    /// <summary>
    /// Lookups are loaded first and their failure does not stop the list load. If both fail, the
    /// list error overwrites the lookup error, because they share one banner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            lookups = await Api.GetExamLookupsAsync();
        }
        catch (Exception ex)
        {
            statusKind = "danger";
            statusMessage = $"A segédlisták betöltése nem sikerült: {ex.Message}";
        }

        await Load();
    }

    private async Task OnActiveToggled(ChangeEventArgs e)
    {
        // The checkbox change event carries a bool. A null value counts as false, which would show
        // inactive exams too.
        activeOnly = (bool?)e.Value == true;
        await Load();
    }

    /// <summary>
    /// Takes the current activeOnly value at call time. It is called from init, the toggle, remote
    /// changes and after each save or delete.
    /// </summary>
    private async Task Load()
    {
        try
        {
            rows = await Api.GetExamsAsync(activeOnly);
        }
        catch (Exception ex)
        {
            statusKind = "danger";
            statusMessage = $"Betöltési hiba: {ex.Message}";
            // Setting an empty list on failure moves the page off the loading line to the
            // no-results line, while the banner explains the error.
            rows = [];
        }
    }

    /// <summary>
    /// A new DTO has Id 0, and Save and the editor header both read that as "create". Only the date
    /// (today) and Active are filled in beforehand.
    /// </summary>
    private void StartCreate()
    {
        editing = new ExamDto
        {
            ExamDate = DateTime.Today,
            Active = true
        };
        statusMessage = null;
    }

    /// <summary>
    /// Copies each field into a fresh DTO, so edits do not change the row shown in the table until
    /// a save and reload replace it. RowVersion is carried over from the listed row.
    /// </summary>
    private void StartEdit(ExamDto e)
    {
        editing = new ExamDto
        {
            Id = e.Id,
            ExamDate = e.ExamDate,
            LangId = e.LangId,
            PlaceId = e.PlaceId,
            LabTime = e.LabTime,
            WriTime = e.WriTime,
            OrlTime = e.OrlTime,
            WriMaxPoint = e.WriMaxPoint,
            OrlMaxPoint = e.OrlMaxPoint,
            Price = e.Price,
            Note = e.Note,
            Active = e.Active,
            IsPrivate = e.IsPrivate,
            RowVersion = e.RowVersion
        };
        statusMessage = null;
    }

    /// <summary>
    /// Drops the copy and its changes. The list is not reloaded, because nothing was sent to the
    /// API.
    /// </summary>
    private void CancelEdit() => editing = null;

    /// <summary>
    /// The null check covers a submit that arrives after the editor was closed.
    /// </summary>
    private async Task Save()
    {
        if (editing is null)
        {
            return;
        }

        saving = true;
        try
        {
            // Id 0 calls create and any other Id calls update, the same test the editor header
            // uses.
            if (editing.Id == 0)
            {
                await Api.CreateExamAsync(editing);
            }
            else
            {
                await Api.UpdateExamAsync(editing);
            }

            // The editor closes only after the API call succeeds. On failure the form stays open
            // with the user's changes and an error banner.
            editing = null;
            statusKind = "success";
            statusMessage = "Mentve.";
            // Runs after "Mentve." is set. If the reload fails, its error message replaces the
            // success message.
            await Load();
        }
        catch (Exception ex)
        {
            statusKind = "danger";
            statusMessage = $"Hiba mentéskor: {ex.Message}";
        }
        finally
        {
            // Runs on both success and failure, so the form buttons become usable again after an
            // error.
            saving = false;
        }
    }

    private async Task Delete(ExamDto e)
    {
        try
        {
            await Api.DeleteExamAsync(e.Id);
            statusKind = "success";
            statusMessage = "Vizsga törölve.";
            // Reloads only after a successful delete. On failure the row stays in the list and the
            // banner shows the error.
            await Load();
        }
        catch (Exception ex)
        {
            statusKind = "danger";
            statusMessage = $"Nem sikerült törölni: {ex.Message}";
        }
    }

    /// <summary>
    /// Works on the raw ChangeEventArgs value. For example, "42" gives 42, while "", "   ", "4.5"
    /// and "abc" all give null. int.TryParse uses the current culture.
    /// </summary>
    private static int? ParseInt(object? v)
    {
        var s = v?.ToString();
        return string.IsNullOrWhiteSpace(s) ? null : int.TryParse(s, out var i) ? i : null;
    }
}
