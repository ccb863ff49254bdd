/*
 * Defines a closed set of hub return codes. Each code pairs a success flag with a display label.
 * The codes are serialized to JSON through the enum-int converter.
 */
using System.Text.Json.Serialization;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Shared;

[JsonConverter(typeof(AbstractEnumIntConverter<StateHubReturnCode>))]
public sealed class StateHubReturnCode : AbstractEnumInt<StateHubReturnCode>
{
    // ReSharper disable once InconsistentNaming
    private static int _counter = 0;
    
    /// <summary>
    /// Static initializers run in textual order, so each code gets the next counter value as it is
    /// created: Ok is 0 and SessionNotFound is 1. Reordering or inserting values renumbers them.
    /// </summary>
    public override int Value { get; } = _counter++;
    public bool Success { get; }
    public string Label { get; }

    /// <summary>
    /// The private constructor limits the codes to the static instances below.
    /// </summary>
    private StateHubReturnCode(bool success, string label)
    {
        Success = success;
        Label = label;
    }

    public override string ToString() => Label;

    #region Values
    public static readonly StateHubReturnCode Ok = new StateHubReturnCode(true, "Ok");
    public static readonly StateHubReturnCode SessionNotFound = new StateHubReturnCode(false, "Session not found");
    #endregion
}
