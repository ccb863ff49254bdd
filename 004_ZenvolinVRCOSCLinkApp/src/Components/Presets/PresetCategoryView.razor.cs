/*
 * Shows one preset category in one of three forms: a disabled button, a link to its page that also
 * takes dropped preset items, or a text box for renaming it. Editing state is kept in the
 * component. StartEditing copies the name into _editText and focuses the input under the captured
 * root element, and CommitChanges writes _editText back to Category before raising Changed.
 * Without a Changed handler, or with Interactive false, the category is read-only. When
 * Interactive is true, a MoreActions popover offers Rename and, if a Delete handler is bound,
 * Delete.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Popovers;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

[SuppressMessage("Roslyn", "RZ10012", Justification = "Can be dynamic")]
public class PresetCategoryView : ComponentBase
{
    private ElementReference rootElement;

    [EditorRequired, Parameter]
    public PresetCategory? Category { get; set; }

    [Parameter]
    public PresetsViewModel? Model { get; set; }

    [Parameter]
    public bool Interactive { get; set; } = true;

    [Parameter]
    public bool Editing { get; set; }

    [Parameter]
    public bool EditingInitially { get; set; }

    [Parameter]
    public EventCallback<PresetCategory> Changed { get; set; }

    [Parameter]
    public EventCallback<PresetCategory> Delete { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Holds the text typed while renaming; Category.Name receives it only on commit.
    /// </summary>
    private string _editText = "";

    /// <summary>
    /// Example: Interactive true with no Changed handler gives Disabled true, so the plain disabled
    /// button is drawn and renaming is off.
    /// </summary>
    private bool Disabled => Interactive ? !Changed.HasDelegate : true;

    private bool CanEdit => !Disabled;

    /// <summary>
    /// The Editing flag alone is not enough, because a read-only category never shows the input
    /// even when Editing is set.
    /// </summary>
    private bool IsEditing => Editing && CanEdit;

    private string? Href => Category is { } c ? $"/presets/{c.Id}" : null;

    private string CssClass => AdditionalAttributes.Class("preset-category");

    [Inject]
    private JsHelpers Js { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    protected override void OnParametersSet()
    {
        // While editing, parent re-renders keep the typed text instead of resetting it to the
        // stored name.
        if (Editing || Category is null) return;

        // Reset
        _editText = Category.Name;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // rootElement is captured only after the first render, so editing that starts initially is
        // begun here, where the focus call can find it.
        if (!firstRender) return;
        if (!EditingInitially) return;

        await StartEditing();
    }

    private async Task StartEditing()
    {
        if (Category is null) return;

        _editText = Category.Name;
        Editing = true;
        // The re-render that swaps in the input is requested before the focus call. That call goes
        // through InvokeAsync and looks for the input by selector under rootElement.
        StateHasChanged();

        await InvokeAsync(async () =>
        {
            await Js.FocusAndSelect(rootElement, "input");
        });
    }

    private void StopEditing()
    {
        Editing = false;
        StateHasChanged();
    }

    private async Task CommitChanges()
    {
        if (Category is null) return;

        // The shared Category object is changed in place before Changed is raised, so handlers
        // receive the new name.
        Category.Name = _editText;
        StopEditing();

        await Changed.InvokeAsync(Category);
    }

    private async Task CommitOnEnter(KeyboardEventArgs e)
    {
        // Both Enter and losing focus commit; other keys are ignored.
        if (e.Key != "Enter") return;

        await CommitChanges();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Category is null) return;

        __builder.OpenElement(0, "div");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "class", CssClass);
        __builder.AddElementReferenceCapture(3, value => rootElement = value);

        // Read-only form: a disabled button with no link and no drop area.
        if (Disabled)
        {
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "class", "btn btn-outline-dark w-100 d-flex align-items-baseline gap-1");
            __builder.AddAttribute(6, "disabled");
            __builder.AddMarkupContent(7, "<i class=\"bi bi-folder-fill me-1\"></i>\r\n            ");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "flex-grow-1");
            __builder.AddContent(10, Category.Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (!IsEditing)
        {
            // The anchor is position-relative so that the absolutely positioned drop area inside
            // it is placed against the link.
            __builder.OpenElement(11, "a");
            __builder.AddAttribute(12, "class", "btn btn-outline-dark w-100 d-flex align-items-baseline gap-1 position-relative");
            __builder.AddAttribute(13, "href", Href);
            __builder.AddAttribute(14, "disabled", Disabled);
            __builder.AddMarkupContent(15, "<i class=\"bi bi-folder-fill me-1\"></i>\r\n            ");
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "flex-grow-1");
            __builder.AddContent(18, Category.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n            <i class=\"bi bi-chevron-right\"></i>\r\n            ");
            // The drop area lets a preset item dragged onto this link be moved into this category.
            __builder.OpenComponent<PresetCategoryDropArea>(20);
            __builder.AddComponentParameter(21, "Model", Model);
            __builder.AddComponentParameter(22, "Target", Category);
            __builder.AddComponentParameter(23, "class", "w-100 end-0");
            __builder.AddComponentParameter(24, "style", "top: 33%");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenComponent<InputText2>(25);
            __builder.AddComponentParameter(26, "class", "form-control");
            __builder.AddComponentParameter(27, "OnKeyPress", true);
            __builder.AddComponentParameter(28, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, CommitChanges));
            __builder.AddComponentParameter(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, CommitOnEnter));
            __builder.AddComponentParameter(30, "disabled", Disabled);
            __builder.AddComponentParameter(31, "Value", _editText);
            // Typing updates only _editText; Category changes in CommitChanges.
            __builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editText = value));
            __builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => _editText));
            __builder.CloseComponent();
        }

        // The action menu depends only on Interactive, so it also appears for a read-only
        // category; in that case CanEdit hides its Rename entry.
        if (Interactive)
        {
            __builder.OpenComponent<MoreActions>(34);
            __builder.AddAttribute(35, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // Don't use else-if here, we want to keep all actions visible when renaming
                if (CanEdit && !Editing)
                {
                    __builder2.OpenComponent<PopoverAction>(36);
                    __builder2.AddComponentParameter(37, "Action", EventCallback.Factory.Create(this, StartEditing));
                    __builder2.AddComponentParameter(38, "Icon", "bi bi-pencil-square");
                    __builder2.AddAttribute(39, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(40, "Rename")));
                    __builder2.CloseComponent();
                }
                // Delete passes the current Category to the bound handler, and the divider
                // separates it from Rename.
                if (Delete.HasDelegate)
                {
                    __builder2.OpenComponent<PopoverDivider>(41);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(42, "\r\n                ");
                    __builder2.OpenComponent<PopoverAction>(43);
                    __builder2.AddComponentParameter(44, "Class", "text-danger");
                    __builder2.AddComponentParameter(45, "Icon", "bi bi-trash3-fill");
                    __builder2.AddComponentParameter(46, "Action", EventCallback.Factory.Create(this, () => Delete.InvokeAsync(Category)));
                    __builder2.AddAttribute(47, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(48, "Delete")));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    }
}
