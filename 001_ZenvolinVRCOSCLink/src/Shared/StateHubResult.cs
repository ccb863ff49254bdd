/*
 * Wraps either a state-hub operation's value or a failure code with a message, and IsOk tells the
 * two apart by comparing Code with Ok.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Strong typed result of a state-hub operation.
/// </summary>
/// <typeparam name="T">Type of the underlying value.</typeparam>
public readonly record struct StateHubResult<T>
{
    public StateHubResult(T value)
    {
        Message = null;

        Value = value;
        Code = StateHubReturnCode.Ok;
    }

    public StateHubResult(StateHubReturnCode code, string? message)
    {
        Value = default!;
        Code = code;
        // A null message falls back to the code's label, so Offline yields its unreachable-API
        // text.
        Message = message ?? Code.Label;
    }

    public T Value { get; }

    public StateHubReturnCode Code { get; }

    public string? Message { get; }

    [MemberNotNullWhen(true, nameof(Value))]
    [MemberNotNullWhen(false, nameof(Code), nameof(Message))]
    public bool IsOk => Code == StateHubReturnCode.Ok;
}
