namespace Zenvolin.Utilities.Jobs;

/// <summary>
/// QueuingCoroutine without state; DBNull stands in for the state argument.
/// </summary>
public class QueuingCoroutine : QueuingCoroutine<DBNull> {
    public QueuingCoroutine(Action callback)
        : base(_ => {
            callback();
        }) { }

    public QueuingCoroutine(Func<CancellationToken, Task> callback)
        : base((_, c) => callback(c)) { }
}
