/*
 * Renders a page that lists exam groups from the API client in a table, with an inline card form
 * for creating or editing one group and a delete button per row. The page keeps its state in
 * fields: `rows` holds the loaded list, `editing` holds the group in the form, `saving` marks a
 * save in progress, and a status pair drives a dismissible alert. Loading happens on init and
 * again whenever the `LiveUpdates` child reports a change for "ExamGroup". `Save` and `Delete`
 * each call the API and then reload the whole list rather than patching `rows` locally.
 */
using System.Linq.Expressions;
using Junior.Core.Contracts;
using Junior.Operations.Components.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Junior.Operations.Services;

namespace Junior.Operations.Components.Pages;

/// <summary>
/// Access to the page requires the "module-operations" authorization policy, and the `Route`
/// attribute maps it to /exam-groups.
/// </summary>
[Authorize(Policy = "module-operations")]
[Route("/exam-groups")]
public class ExamGroups : ComponentBase
{
    /// <summary>
    /// Null means the first load has not finished. After a failed load `Reload` sets this to an
    /// empty list, so the page shows "no groups" instead of waiting forever.
    /// </summary>
    private List<ExamGroupDto>? rows;
    /// <summary>
    /// Null means no form is open. An `Id` of 0 marks a group that is being created; any other `Id`
    /// marks an edit of an existing group.
    /// </summary>
    private ExamGroupDto? editing;
    /// <summary>
    /// While true, the form's submit and cancel buttons render as disabled.
    /// </summary>
    private bool saving;
    /// <summary>
    /// Inserted into the alert's CSS class, so "success" becomes "alert-success" and "danger"
    /// becomes "alert-danger".
    /// </summary>
    private string? statusKind = "success";
    private string? statusMessage;

    [Inject] private IJuniorApiClient Api { get; set; } = default!;

    /// <summary>
    /// The tree is built by hand. Each call site keeps a fixed sequence number, which the renderer
    /// uses to match elements between renders, so a number must not be reused at a different site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Csoportok kezelése")));
        builder.CloseComponent();

        builder.OpenComponent<LiveUpdates>(3);
        builder.AddComponentParameter(4, "Watch", new[] { "ExamGroup" });
        // Remote changes to exam groups are routed to `OnRemoteChange`, which reloads the table.
        builder.AddComponentParameter(5, "OnChanged", EventCallback.Factory.Create(this, OnRemoteChange));
        builder.CloseComponent();

        builder.AddMarkupContent(6, "<h1>Csoportok kezelése</h1>");

        if (statusMessage is not null)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", $"alert alert-{statusKind} alert-dismissible");
            builder.AddContent(9, statusMessage);
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn-close");
            // The close button only clears the message. The next render then drops the alert,
            // because it is drawn only while `statusMessage` is non-null.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => statusMessage = null));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The create button is hidden while a form is open, so only one group can be edited at a
        // time.
        if (editing is null)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn btn-primary mb-3");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
            builder.AddContent(17, "+ Új csoport");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "card mb-3");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card-header");
            builder.AddContent(22, editing.Id == 0 ? "Új csoport" : "Csoport szerkesztése");
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "card-body");
            builder.OpenComponent<EditForm>(25);
            builder.AddComponentParameter(26, "Model", editing);
            builder.AddComponentParameter(27, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            // The fragment ignores its `EditContext` argument and returns `RenderEditorFields`,
            // which reads and writes the `editing` field directly.
            builder.AddAttribute(28, "ChildContent", (RenderFragment<EditContext>)(context => RenderEditorFields));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        // The early return skips only the table. The alert and the editor above have already been
        // rendered.
        if (rows is null)
        {
            builder.AddMarkupContent(29, "<p><em>Betöltés...</em></p>");
            return;
        }

        if (rows.Count == 0)
        {
            builder.AddMarkupContent(30, "<p>Nincs csoport felvéve.</p>");
            return;
        }

        builder.OpenElement(31, "p");
        builder.AddAttribute(32, "class", "text-muted");
        builder.AddContent(33, rows.Count);
        builder.AddContent(34, " csoport");
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "table-responsive");
        builder.OpenElement(37, "table");
        builder.AddAttribute(38, "class", "table table-sm table-striped align-middle");
        builder.AddMarkupContent(39,
            "<thead><tr>" +
            "<th style=\"width: 1%;\">ID</th>" +
            "<th style=\"width: 1%;\">Kód</th>" +
            "<th>Megnevezés</th>" +
            "<th style=\"width: 1%;\"></th>" +
            "</tr></thead>");
        builder.OpenElement(40, "tbody");
        // Each iteration reuses the same sequence numbers, which the renderer allows for content
        // produced in a loop.
        foreach (var g in rows)
        {
            builder.OpenElement(41, "tr");

            builder.OpenElement(42, "td");
            builder.OpenElement(43, "code");
            builder.AddContent(44, g.Id);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(45, "td");
            builder.OpenElement(46, "strong");
            builder.AddContent(47, g.Code);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(48, "td");
            builder.AddContent(49, g.Name);
            builder.CloseElement();

            builder.OpenElement(50, "td");
            builder.AddAttribute(51, "class", "text-nowrap");
            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "class", "btn btn-sm btn-outline-secondary");
            // The lambda captures the loop variable `g`, so each row's button edits its own group.
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(g)));
            // The row buttons are disabled while any form is open, so an edit or delete cannot
            // start in the middle of another edit.
            builder.AddAttribute(55, "disabled", editing is not null);
            builder.AddContent(56, "Szerk.");
            builder.CloseElement();
            builder.AddContent(57, " ");
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "class", "btn btn-sm btn-outline-danger");
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(g)));
            builder.AddAttribute(61, "disabled", editing is not null);
            builder.AddContent(62, "Töröl");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderEditorFields(RenderTreeBuilder builder)
    {
        // Returns nothing if `editing` has been cleared by the time the form's child content
        // renders.
        if (editing is null)
        {
            return;
        }

        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenComponent<ValidationSummary>(1);
        builder.AddComponentParameter(2, "class", "text-danger");
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row g-2");

        // The read-only ID field appears only for existing groups, because a new group still has
        // `Id` 0.
        if (editing.Id != 0)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-md-2");
            builder.AddMarkupContent(7, "<label class=\"form-label\">Azonosító</label>");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "class", "form-control");
            builder.AddAttribute(10, "value", editing.Id);
            builder.AddAttribute(11, "disabled");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-md-2");
        builder.AddMarkupContent(14, "<label class=\"form-label\">Kód</label>");
        builder.OpenComponent<InputText>(15);
        builder.AddComponentParameter(16, "class", "form-control");
        builder.AddComponentParameter(17, "Value", editing.Code);
        // Typed input goes straight into `editing`. For an edit, `editing` is a copy made by
        // `StartEdit`, so the table row stays unchanged until the save succeeds and the list
        // reloads.
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing!.Code = value));
        // The expression tells the validators which property a message belongs to, so
        // `DataAnnotationsValidator` can attach errors to the Code field.
        builder.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => editing!.Code));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-md-6");
        builder.AddMarkupContent(22, "<label class=\"form-label\">Megnevezés</label>");
        builder.OpenComponent<InputText>(23);
        builder.AddComponentParameter(24, "class", "form-control");
        builder.AddComponentParameter(25, "Value", editing.Name);
        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing!.Name = value));
        builder.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => editing!.Name));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "mt-3");
        builder.OpenElement(30, "button");
        // As a submit button it triggers `EditForm` validation, and `Save` runs only when
        // validation passes.
        builder.AddAttribute(31, "type", "submit");
        builder.AddAttribute(32, "class", "btn btn-primary");
        builder.AddAttribute(33, "disabled", saving);
        builder.AddContent(34, "Mentés");
        builder.CloseElement();
        builder.AddContent(35, " ");
        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "type", "button");
        builder.AddAttribute(38, "class", "btn btn-secondary");
        // Cancelling only drops the form. Nothing is sent to the API, and any status message stays
        // visible.
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddAttribute(40, "disabled", saving);
        builder.AddContent(41, "Mégse");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await Reload();
    }

    private async Task OnRemoteChange()
    {
        // After the list is replaced, a re-render is requested explicitly so the table shows the
        // new rows.
        await Reload();
        StateHasChanged();
    }

    private async Task Reload()
    {
        try
        {
            // On failure the exception message is shown in a danger alert and the list becomes
            // empty.
            rows = await Api.GetExamGroupsAsync();
        }
        catch (Exception ex)
        {
            statusKind = "danger";
            statusMessage = $"A csoportok betöltése nem sikerült: {ex.Message}";
            rows = [];
        }
    }

    private void StartCreate()
    {
        editing = new ExamGroupDto();
        // Clears any previous alert when a new form opens.
        statusMessage = null;
    }

    private void StartEdit(ExamGroupDto g)
    {
        // Copies the row's fields rather than holding a reference to the row, so cancelling leaves
        // the listed group untouched.
        editing = new ExamGroupDto { Id = g.Id, Code = g.Code, Name = g.Name };
        statusMessage = null;
    }

    private void CancelEdit()
    {
        editing = null;
    }

    /// <summary>
    /// Runs from `OnValidSubmit`. A group with `Id` 0 is created, and any other group is updated.
    /// </summary>
    private async Task Save()
    {
        if (editing is null)
        {
            return;
        }

        // Set before the first await, so the buttons are already disabled while the API call runs.
        saving = true;
        try
        {
            if (editing.Id == 0)
            {
                await Api.CreateExamGroupAsync(editing);
            }
            else
            {
                await Api.UpdateExamGroupAsync(editing);
            }

            // The form is cleared before reloading so the refreshed list renders with its row
            // buttons enabled. If the API call throws, `editing` is kept, so the user's input
            // stays in the form for another attempt.
            editing = null;
            statusKind = "success";
            statusMessage = "Mentve.";
            await Reload();
        }
        catch (Exception ex)
        {
            statusKind = "danger";
            statusMessage = $"Hiba mentéskor: {ex.Message}";
        }
        finally
        {
            // Runs on both success and failure, so the form buttons never stay disabled after a
            // failed save.
            saving = false;
        }
    }

    /// <summary>
    /// Sends the delete right away for the row's ID. On success the list is reloaded, and the alert
    /// names the deleted group by its `Code`.
    /// </summary>
    private async Task Delete(ExamGroupDto g)
    {
        try
        {
            await Api.DeleteExamGroupAsync(g.Id);
            statusKind = "success";
            statusMessage = $"Törölve: {g.Code}";
            await Reload();
        }
        catch (Exception ex)
        {
            // On failure the list is not reloaded, so the row stays in the table.
            statusKind = "danger";
            statusMessage = $"Nem sikerült törölni: {ex.Message}";
        }
    }
}
