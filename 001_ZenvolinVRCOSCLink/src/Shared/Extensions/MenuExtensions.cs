using System.Text.RegularExpressions;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Shared.Extensions;

public static class MenuExtensions
{
    /// <summary>
    /// The lazy match removes each tag separately, so "&lt;b&gt;Hat&lt;/b&gt; On" becomes "Hat On".
    /// It does not span newlines.
    /// </summary>
    private static readonly Regex RichTextRegex = new("<.+?>", RegexOptions.Compiled);

    public static string StripRichText(string s) =>
        RichTextRegex.Replace(s, string.Empty).Trim();
    
    /// <summary>
    /// Assumes the first entry of Menus is the root; an empty list throws.
    /// </summary>
    public static Unity.Menu GetRoot(this Unity.MenuDescriptor menu) =>
        menu.Menus[0];
    
    /// <summary>
    /// Iterates through all submenus, yields their control, the full path to it and the menu its in (probably useful)
    /// </summary>
    public static IEnumerable<(string[] Path, Unity.Menu Menu, Unity.MenuControl Control)> Walk(this Unity.MenuDescriptor menu)
    {
        // Duplicate menu Ids make ToDictionary throw ArgumentException.
        var lookup = menu.Menus.ToDictionary(x => x.Id, x => x);
        // Menus are visited at most once, so cycles between submenus cannot recurse forever.
        var seen = new HashSet<Unity.Menu>();
        return Walk_Inner([], menu.GetRoot(), seen, lookup);
    }

    private static IEnumerable<(string[] Path, Unity.Menu Menu, Unity.MenuControl Control)> Walk_Inner(string[] path, Unity.Menu menu, HashSet<Unity.Menu> passed, Dictionary<string, Unity.Menu> lookup)
    {
        // A menu reachable from two folders is yielded only under the first path found.
        if (!passed.Add(menu))
            yield break;
        
        // Controls are copied before iterating, since this lazy iterator may resume after the list
        // has changed.
        foreach (var control in menu.Controls.EmptyIfNull().ToList())
        {
            // The path grows by one raw name per level, e.g. ["Outfits", "Hat"], with rich text
            // kept.
            var controlPath = path.Append(control.Name).ToArray();
            // Pre-order: each control is yielded before the contents of its submenu.
            yield return (controlPath, menu, control);

            // Submenu ids missing from Menus are skipped silently; the control type is not checked
            // here.
            if (control.SubMenu == null || !lookup.TryGetValue(control.SubMenu, out var sub)) 
                continue;
            
            foreach (var value in Walk_Inner(controlPath, sub, passed, lookup))
            {
                yield return value;
            }
        }
    }
    
    /// <summary>
    /// Finds a control based on a path. Will strip rich text tags from the control names.
    /// </summary>
    /// <returns>A control if found, otherwise null.</returns>
    public static Unity.MenuControl? Find(this Unity.MenuDescriptor menu, IReadOnlyList<string> path)
    {
        var lookup = menu.Menus.ToDictionary(x => x.Id, x => x);
        Unity.MenuControl? ctrl = null;
        var curMenu = menu.GetRoot();

        // Path parts and control names are both stripped and then compared exactly.
        path = path.Select(StripRichText).ToList();
        foreach (var part in path)
        {
            // When names collide after stripping, the first control wins.
            ctrl = curMenu.Controls.EmptyIfNull().FirstOrDefault(x => StripRichText(x.Name) == part);
            if (ctrl == null)
                return null;
            
            // The first non-folder control ends the search and is returned, and any remaining path
            // parts are ignored.
            if (ctrl.Type != Unity.MenuControlType.SubMenu)
                break;
            
            if (ctrl.SubMenu == null)
                break;

            // Throws KeyNotFoundException if the SubMenu id is not in Menus.
            curMenu = lookup[ctrl.SubMenu];
        }

        // An empty path returns null.
        return ctrl;
    }
    
    /// <summary>
    /// Iterates through all submenus, yields their control, the full path to it and the menu its in (probably useful)
    /// </summary>
    /// <param name="subMenuGetter">Is expected to return the menu downstream if any, null otherwise.</param>
    public static IEnumerable<(string[] Path, Unity.IMenu Menu, Unity.IMenuControl Control)> Walk(this Unity.IMenu menu, Func<string, Unity.IMenu?> subMenuGetter)
    {
        var seen = new HashSet<Unity.IMenu>();
        return Walk_Inner(menu, [], seen, subMenuGetter);
    }

    public static IEnumerable<(string[] Path, Unity.IMenu Menu, Unity.IMenuControl Control)> Walk_Inner(Unity.IMenu menu, string[] path, HashSet<Unity.IMenu> passed, Func<string, Unity.IMenu?> subMenuGetter)
    {
        if (!passed.Add(menu))
            yield break;
        
        foreach (var control in menu.Controls.EmptyIfNull())
        {
            var controlPath = path.Append(control.Name).ToArray();
            yield return (controlPath, menu, control);
            
            // Only folder controls with a SubMenu descend; a getter returning null skips that
            // branch.
            if (control is not Unity.IMenuFolderControl { SubMenu: not null } subMenuCtrl // Not a submenu control
                || subMenuGetter.Invoke(subMenuCtrl.SubMenu) is not { } sub)
                continue;
            
            foreach (var value in Walk_Inner(sub, controlPath, passed, subMenuGetter))
            {
                yield return value;
            }
        }
    }

}
