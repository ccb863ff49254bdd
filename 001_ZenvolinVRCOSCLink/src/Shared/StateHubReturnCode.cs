/*
 * Defines a fixed set of state-hub result codes as static instances, each pairing a success flag
 * with a readable label, with JSON handled by AbstractEnumIntConverter.
 */
using System.Text.Json.Serialization;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Represents the result of requesting a state-hub's services, e.g. creating and joining sessions.
/// </summary>
[JsonConverter(typeof(AbstractEnumIntConverter<StateHubReturnCode>))]
public sealed class StateHubReturnCode : AbstractEnumInt<StateHubReturnCode>
{
    private StateHubReturnCode(bool success, string label)
    {
        Success = success;
        Label = label;
    }

    public bool Success { get; }

    public string Label { get; }

    /// <summary>
    /// Each instance takes the next counter value when it is built, so values follow the order of
    /// the static fields: Ok is 0, SessionNotFound 1, Offline 2.
    /// </summary>
    public override int Value { get; } = _counter++;

    private static int _counter;

    public override string ToString()
    {
        return Label;
    }

    public static readonly StateHubReturnCode Ok
        = new StateHubReturnCode(true, nameof(Ok));

    public static readonly StateHubReturnCode SessionNotFound
        = new StateHubReturnCode(false, "Session not found");

    public static readonly StateHubReturnCode Offline
        = new StateHubReturnCode(false, "The API appears to be unreachable.");
}
