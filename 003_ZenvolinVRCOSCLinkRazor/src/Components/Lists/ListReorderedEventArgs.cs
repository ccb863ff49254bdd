using System;
using System.Collections.Generic;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Lists;

public class ListReorderedEventArgs(int oldIndex, int newIndex) : EventArgs
{
    /// <summary>
    /// The index to move.
    /// </summary>
    public int OldIndex { get; } = oldIndex;
    /// <summary>
    /// The target index. This index isn't necessarily the new index in the collection.
    /// All values below must be shifted down by 1 index and all other values starting at
    /// <see cref="NewIndex"/> need to be shifted upwards by one.
    /// </summary>
    public int NewIndex { get; } = newIndex;

    public void Rearrange<T>(IList<T> list)
    {
        // Equal indices never reach the list, so a 0 to 0 move on an empty list leaves it
        // untouched.
        if(OldIndex == NewIndex)
            return;
        
        list.Rearrange(OldIndex, NewIndex);
    }
}
