namespace Zenvolin.Utilities;

public static class ListExtensions
{
    /// <summary>
    /// Moves the item at <paramref name="oldIndex"/> so that it ends at <paramref name="newIndex"/>:
    /// it is removed first, then inserted.
    /// </summary>
    public static void Rearrange<T>(this IList<T> list, int oldIndex, int newIndex)
    {
        var item = list[oldIndex];
        list.RemoveAt(oldIndex);
        list.Insert(newIndex, item);
    }
}
