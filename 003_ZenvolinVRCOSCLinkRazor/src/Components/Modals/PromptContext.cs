namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

/// <summary>
///  Provides a context environment from which prompts can be submitted or cancelled.
///  Holds the specified input value and a metadata dictionary used to share state.
/// </summary>
/// <typeparam name="TIn">The input value type.</typeparam>
/// <typeparam name="TOut">The output value type.</typeparam>
public record PromptContext<TIn, TOut>(TIn Input, Action<TOut> OnSubmit, Action OnCancel)
{
    /// <summary>
    ///  The input value the prompt was shown with.
    /// </summary>
    public TIn Input { get; init; } = Input;

    /// <summary>
    ///  Metadata used to share state within the prompt.
    /// </summary>
    public IDictionary<object, object> Data { get; } = new Dictionary<object, object>();

    /// <summary>
    /// Held privately so callers can only complete the prompt through Submit, not reach the owner's
    /// callback directly.
    /// </summary>
    private Action<TOut> OnSubmit { get; } = OnSubmit;

    private Action OnCancel { get; } = OnCancel;

    /// <summary>
    ///  Move the current prompt to its completion state, setting the specified output value.
    ///  This immediately hides the prompt component from view.
    /// </summary>
    /// <param name="result">The output value.</param>
    public void Submit(TOut result)
    {
        // The owning prompt's callback completes its task with this value, so a second call after
        // completion has no further effect on the awaited result.
        OnSubmit(result);
    }

    /// <summary>
    ///  Cancels a prompt by moving it to its cancelled state.
    ///  This immediately hides the prompt component from view.
    /// </summary>
    public void Cancel()
    {
        // Cancelling faults the awaiting task with a cancellation, so callers of Show must expect
        // an exception rather than a default value.
        OnCancel();
    }

}
