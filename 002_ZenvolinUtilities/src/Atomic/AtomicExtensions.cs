namespace Zenvolin.Utilities.Atomic;

public static class AtomicExtensions
{
    /// <summary>
    /// Sets the flag to true in one atomic step and returns its previous value.
    /// </summary>
    public static bool AtomicSet(this ref bool flag) => Interlocked.Exchange(ref flag, true);
}
