namespace Zenvolin.VRC.OSCLink.Razor.Components.Modals;

/// <summary>
///  Provides extensions to allow parameter-less prompts.
/// </summary>
public static class PromptExtensions
{
    /// <summary>
    ///  Shows a prompt without an input value.
    /// </summary>
    /// <param name="prompt">The prompt instance.</param>
    /// <typeparam name="T">The prompt type.</typeparam>
    public static Task<T> Show<T>(this Prompt<Services.Modals.None, T> prompt)
    {
        // The None input carries no data, so its default value is enough to start the prompt.
        return prompt.Show(default(Services.Modals.None));
    }

    /// <summary>
    ///  Submits a prompt with a null value.
    /// </summary>
    /// <param name="prompt">The prompt instance.</param>
    public static void Submit<T>(this PromptContext<T, Services.Modals.None> prompt)
    {
        // Uses the shared None.Value so every parameter-less prompt completes with the same marker
        // value.
        prompt.Submit(Services.Modals.None.Value);
    }

    /// <summary>
    ///  Submits a prompt with a null value. The value is null after the specified task has completed.
    /// </summary>
    /// <param name="prompt">The prompt instance.</param>
    /// <param name="result">The task that the prompt waits for before submitting.</param>
    public static async Task Submit<T>(this PromptContext<T, Services.Modals.None> prompt, Task result)
    {
        // If the task fails, the exception propagates here and the prompt is never submitted, so
        // it stays open.
        await result;
        Submit(prompt);
    }

    /// <summary>
    ///  Submits a prompt with the value of the specified task.
    /// </summary>
    /// <typeparam name="TIn">The input value type.</typeparam>
    /// <typeparam name="TOut">The output value type.</typeparam>
    /// <param name="prompt">The prompt instance.</param>
    /// <param name="result">The task that the prompt waits for before submitting.</param>
    public static async Task Submit<TIn, TOut>(this PromptContext<TIn, TOut> prompt, Task<TOut> result)
    {
        // The prompt stays visible until the task finishes; a faulted task leaves it open and
        // unsubmitted.
        prompt.Submit(await result);
    }
}
