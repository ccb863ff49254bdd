/*
 * Edits one OSC state property, identified by Address, through one control per character of its
 * OscType. UnpackProperty wraps each slot of Property.Value's object array in an OscValue. Each
 * control writes straight into that shared array, then SendValueAsync pushes the whole array
 * through StateHubClient. The component subscribes to StatePropertyUpdated on init and rebuilds
 * its wrappers when an update for the same path arrives. Dispose removes that subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Sessions;

public class StatePropertyEditView : ComponentBase, IDisposable
{
    [Inject]
    private StateHubClient StateClient { get; set; } = null!;

    [Parameter, EditorRequired]
    public string Address { get; set; } = "";

    [Parameter, EditorRequired]
    public StatePropertyModel? Property { get; set; }

    /// <summary>
    /// Until both parameters are supplied, nothing is unpacked or rendered.
    /// </summary>
    private bool Ready => Address is not null && Property is not null;

    /// <summary>
    /// Comparing against true folds a null Property into the disabled case; only properties with
    /// the Write access flag are editable.
    /// </summary>
    private bool Disabled => Property?.Access.HasFlag(StatePropertyAccess.Write) != true;

    /// <summary>
    /// Remembers the address that was last unpacked, so repeated parameter sets for the same
    /// address keep the existing wrappers. Later values for that address arrive through
    /// OnStatePropertyUpdated instead.
    /// </summary>
    private string? oldAddress;

    protected override void OnInitialized()
    {
        StateClient.StatePropertyUpdated += OnStatePropertyUpdated;
    }

    protected override void OnParametersSet()
    {
        if (!Ready) return;
        if (this.oldAddress == Address) return;
        this.oldAddress = Address;

        UnpackProperty();

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!Ready) return;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "d-flex flex-column align-items-start gap-2");
        // Before the first unpack, values is empty and only the empty container div is rendered.
        foreach (OscValue value in values)
        {
            switch (value.Type)
            {
                // The button shows True or False as text and is coloured green or red. A click
                // flips the slot and sends the whole property.
                case 'T':
                    __builder.OpenElement(2, "button");
                    __builder.AddAttribute(3, "id", Address);
                    __builder.AddAttribute(4, "class", "btn btn-sm py-0 btn-" + (value.Bool ? "success" : "danger"));
                    __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        value.Bool = !value.Bool;
                        await SendValueAsync();
                    }));
                    __builder.AddAttribute(6, "disabled", Disabled);
                    __builder.AddContent(7, value.Bool);
                    __builder.CloseElement();
                    break;

                case 'f':
                    // A NaN scale hides the slider and lets the number box take the full width;
                    // otherwise the box narrows to make room for the slider.
                    var hasScale = !float.IsNaN(value.FloatScale);
                    var inputClass = "form-control form-control-sm py-0";
                    inputClass += hasScale
                        ? " w-25"
                        : " w-100";
                    __builder.OpenElement(8, "div");
                    __builder.AddAttribute(9, "class", "d-flex col gap-2 w-100 align-items-center");
                    __builder.OpenComponent<InputNumber<float>>(10);
                    __builder.AddAttribute(11, "id", Address);
                    __builder.AddAttribute(12, "class", inputClass);
                    __builder.AddAttribute(13, "disabled", Disabled);
                    __builder.AddAttribute(14, "Value", value.Float);
                    __builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<float>(this, __value => { value.Float = __value; return SendValueAsync(); }));
                    __builder.AddAttribute(16, "ValueExpression", (System.Linq.Expressions.Expression<Func<float>>)(() => value.Float));
                    __builder.CloseComponent();
                    if (hasScale)
                    {
                        __builder.OpenElement(17, "input");
                        __builder.AddAttribute(18, "id", Address + "_slider");
                        __builder.AddAttribute(19, "class", "form-range w-75");
                        __builder.AddAttribute(20, "type", "range");
                        // The range is expressed in scaled units. For example, an avatar parameter
                        // with scale 100 gets -100 to 100, which is stored as -1 to 1.
                        __builder.AddAttribute(21, "min", -value.FloatScale);
                        __builder.AddAttribute(22, "max", value.FloatScale);
                        __builder.AddAttribute(23, "step", "0.01");
                        __builder.AddAttribute(24, "disabled", Disabled);
                        __builder.AddAttribute(25, "value", BindConverter.FormatValue(value.Float));
                        // The oninput binder writes and sends on every drag step, not only when
                        // the slider is released.
                        __builder.AddAttribute(26, "oninput", EventCallback.Factory.CreateBinder(this, __value => { value.Float = __value; return SendValueAsync(); }, value.Float));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    break;

                case 'i':
                    __builder.OpenComponent<InputNumber<int>>(27);
                    __builder.AddAttribute(28, "id", Address);
                    __builder.AddAttribute(29, "class", "form-control form-control-sm py-0 col");
                    __builder.AddAttribute(30, "disabled", Disabled);
                    __builder.AddAttribute(31, "Value", value.Int);
                    __builder.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<int>(this, __value => { value.Int = __value; return SendValueAsync(); }));
                    __builder.AddAttribute(33, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => value.Int));
                    __builder.CloseComponent();
                    break;

                case 's':
                    __builder.OpenElement(34, "div");
                    __builder.AddAttribute(35, "class", "d-flex col gap-2");
                    __builder.OpenComponent<InputText2>(36);
                    __builder.AddAttribute(37, "id", Address);
                    __builder.AddAttribute(38, "class", "form-control w-auto h-100 flex-grow-1");
                    __builder.AddAttribute(39, "OnKeyPress", true);
                    __builder.AddAttribute(40, "disabled", Disabled);
                    __builder.AddAttribute(41, "Value", value.String);
                    __builder.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => { value.String = __value; return SendValueAsync(); }));
                    __builder.AddAttribute(43, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => value.String));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    break;

                default:
                    __builder.OpenElement(44, "code");
                    // Type tags without an editor show the property's whole raw value array as
                    // text; an empty array shows null.
                    __builder.AddContent(45, ((object[]?)Property!.Value).EmptyIfNull().DefaultIfEmpty("null").Join(", "));
                    __builder.CloseElement();
                    break;
            }
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// One wrapper per OSC type character, replaced on every unpack.
    /// </summary>
    private OscValue[] values = [];

    /// <summary>
    /// A typed view onto slot i of the shared array. Setters write into the array that
    /// Property.Value holds, which is why SendValueAsync sees every edit. Getters fall back to
    /// false, 0 or null when the slot holds another type.
    /// </summary>
    class OscValue(object[] values, char type, int i)
    {
        public float FloatScale { get; init; }

        public char Type { get; } = type;

        public bool Bool { get => (values[i] as bool?) ?? false; set => values[i] = value; }
        public int Int { get => (values[i] as int?) ?? 0; set => values[i] = value; }
        /// <summary>
        /// Values are stored normalized and shown scaled. With scale 100, a stored 0.5 reads as 50,
        /// and writing 25 stores 0.25. A NaN scale passes the value through unchanged.
        /// </summary>
        public float Float { get { var o = (values[i] as float?) ?? 0; if (!float.IsNaN(FloatScale)) o *= FloatScale; return o; } set { if (!float.IsNaN(FloatScale)) value /= FloatScale; values[i] = value; } }
        public string? String { get => values[i] as string; set => values[i] = value; }
    }

    private void UnpackProperty()
    {
        if (Property is null)
            return;

        // The array is resized to exactly one slot per type character, so every index used by
        // OscValue exists. For OscType "ff" and a one-element value, the second slot becomes null
        // and reads as 0. The result is reassigned because Array.Resize can return a new array.
        var replacement = (object[]?)Property.Value ?? new object[Property.OscType.Length];
        Array.Resize(ref replacement, Property.OscType.Length);
        Property.Value = replacement;

        // Avatar parameters use 100, tracking pitch and yaw use 180, and other addresses pass
        // values through with scale 1, which gives a -1 to 1 slider.
        var scale = 1f;
        if (Address.StartsWith("/avatar/"))
            scale = 100;
        else if (Address.StartsWith("/tracking/") && (Address.Contains("Pitch") || Address.Contains("Yaw")))
            scale = 180;
        else if (Address.StartsWith("/usercamera/"))
            scale = float.NaN; //Hacky way to disable the scale view

        // Building new wrappers ties each control to the array that was just assigned to
        // Property.Value.
        this.values = new OscValue[Property.OscType.Length];
        for (var i = 0; i < values.Length; i++)
            values[i] = new((object[])Property.Value, Property.OscType[i], i) { FloatScale = scale };
    }

    /// <summary>
    /// The whole value array is sent with Write set, even when a single slot changed. Property is
    /// non-null here because the controls that call this method render only when Ready.
    /// </summary>
    private async Task SendValueAsync()
    {
        await StateClient.UpdateStateProperty(new()
        {
            Path = Address,
            OscType = Property!.OscType,
            Value = (object[])Property.Value!,
            Write = true,
        });
    }

    /// <summary>
    /// Updates for other paths are ignored. The update's own value is not read; UnpackProperty
    /// rebuilds from whatever Property.Value holds, and InvokeAsync runs this work through the
    /// component's dispatcher.
    /// </summary>
    private void OnStatePropertyUpdated(StatePropertyUpdateModel model, StatePropertyUpdateType _)
    {
        if (model.Path != Address)
            return;
            
        InvokeAsync(() =>
        {
            UnpackProperty();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Unsubscribing stops the client from calling back into this component after it is removed.
    /// </summary>
    public void Dispose()
    {
        StateClient.StatePropertyUpdated -= OnStatePropertyUpdated;
    }
}
