/*
 * Renders a labelled wrapper around an input element that subclasses supply through
 * BuildInputRenderTree. Id and Title fall back to derived values when unset: Title comes from the
 * bound field's name, and Id comes from the title plus the instance hash. The label's for
 * attribute uses the same Id the subclass puts on its input. BuildRenderTree emits the wrapper, an
 * optional title and description block, the subclass input and, when an EditContext is present, a
 * validation message for the bound expression. String parsing is refused, so subclasses must bind
 * through CurrentValue.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Options;
using Zenvolin.Utilities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Fields
{
    public abstract class FieldBase<T> : InputBase<T>
    {
        private string? _id;
        private string? _title;

        protected abstract string Classes { get; }

        [Parameter]
        public string? Id { get => GetId(_id); set => _id = value; }

        [Parameter]
        public string? Title { get => GetTitle(_title); set => _title = value; }

        [Parameter]
        public RenderFragment? TitleContent { get; set; }

        [Parameter]
        public string? Description { get; set; }

        [Parameter]
        public RenderFragment? DescriptionContent { get; set; }

        private bool HasEditContext => EditContext is not null;
        private bool HasLabel => HasTitle || HasDescription;
        private bool HasTitle => Title is not null || TitleContent is not null;
        private bool HasDescription => Description is not null || DescriptionContent is not null;

        private string? GetId(string? value)
        {
            // When no Id is set, one is built from Title and the object's hash as eight hex
            // digits, e.g. Title "Volume" with hash 0x1a2b gives "Volume_00001a2b"; with a null
            // Title the leading underscore is trimmed, leaving "00001a2b".
            return value ?? $"{Title}_{this.GetHashCode():x8}".TrimStart('_');
        }

        private string? GetTitle(string? value)
        {
            if (value is not null)
                return value;

            // A TitleContent fragment suppresses the derived title, so the label shows only the
            // fragment.
            if (TitleContent is not null)
                return null;

            // Otherwise the title comes from the bound field's name, split into words, each
            // capitalized and joined with spaces; it is null when FieldName is null.
            return FieldIdentifier.FieldName?.SplitPascalCase().Select(x => x.Capitalize()).Join(" ");
        }

        protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out T result, [NotNullWhen(false)] out string? validationErrorMessage)
        {
            throw new NotSupportedException($"This component does not parse string inputs. Bind to the 'CurrentValue' property, not 'CurrentValueAsString'.");
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddMultipleAttributes(1, AdditionalAttributes);
            __builder.AddAttribute(2, "class", CssClass + " field " + Classes);

            if (HasLabel) {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "field-label");

                if (HasTitle) {
                    __builder.OpenElement(5, "label");
                    __builder.AddAttribute(6, "class", "field-title form-check-label");
                    // Uses the same Id getter the subclass gives its input, which links the label
                    // to the control.
                    __builder.AddAttribute(7, "for", Id);
                    __builder.AddContent(8, Title);
                    __builder.AddContent(9, TitleContent);
                    __builder.CloseElement();
                }

                if (HasDescription) {
                    __builder.OpenElement(10, "span");
                    __builder.AddAttribute(11, "class", "field-description");
                    __builder.AddContent(12, Description);
                    __builder.AddContent(13, DescriptionContent);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.AddContent(14, BuildInputRenderTree);
            __builder.CloseElement();

            // The validation message sits after the wrapper div and is rendered only when an
            // EditContext is present.
            if (HasEditContext) {
                __builder.OpenComponent<ValidationMessage<T>>(15);
                __builder.AddAttribute(16, nameof(ValidationMessage<T>.For), ValueExpression);
                __builder.CloseComponent();
            }
        }

        protected abstract void BuildInputRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder);
    }
}
