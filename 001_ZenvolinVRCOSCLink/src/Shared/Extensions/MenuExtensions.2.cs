/*
 * Flattens menu trees into (path, menu, control) tuples and finds a control by its name path. The
 * descriptor overload builds an id lookup over all menus and starts at the first menu. It then
 * walks depth first, yielding each control before its submenu. A visited set shared across the
 * recursion stops cycles. The interface overload gets submenus from a caller-supplied function
 * instead. Find compares names only after angle-bracket tags are stripped from both sides.
 */
using System.Text.RegularExpressions;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Shared.Extensions;

public static class MenuExtensions
{
    /// <summary>
    /// Regex that captures all rich text.
    /// </summary>
    private static readonly Regex RichTextRegex = new Regex(@"<.+?>", RegexOptions.Compiled);
    
    /// <summary>
    /// Removes rich text from <paramref name="s"/>.
    /// </summary>
    public static string StripRichText(string s)
        => RichTextRegex.Replace(s, string.Empty).Trim();
    
    /// <summary>
    /// Assumes Menus holds at least one menu; the first one is treated as the root.
    /// </summary>
    public static Menu GetRoot(this MenuDescriptor menu) => menu.Menus[0];
    public static IEnumerable<(string[] Path, Menu Menu, MenuControl Control)> Walk(this MenuDescriptor menu)
    {
        // ToDictionary throws if two menus share an id.
        var lookup = menu.Menus.ToDictionary(x => x.Id);
        var passed = new HashSet<Menu>();
        
        return Walk_Inner([], menu.GetRoot(), passed, lookup);
    }

    private static IEnumerable<(string[] Path, Menu Menu, MenuControl Control)> Walk_Inner(string[] path, Menu menu,
        HashSet<Menu> passed, Dictionary<string, Menu> lookup)
    {
        // A menu already visited yields nothing, so a submenu reachable from two folders appears
        // only under the first path that reaches it.
        if (!passed.Add(menu))
            yield break;
        
        foreach (var control in menu.Controls.EmptyIfNull().ToList())
        {
            // Each path extends its parent's, e.g. root folder "Props" yields ["Props"], and its
            // child "Lights" yields ["Props","Lights"].
            var controlPath = path.Append(control.Name).ToArray();
            yield return (controlPath, menu, control);
            
            // Any control with a SubMenu id descends, not only folders; ids absent from the lookup
            // are skipped.
            if (control.SubMenu is not null && lookup.TryGetValue(control.SubMenu, out var subMenu))
            {
                foreach (var childControl in Walk_Inner(controlPath, subMenu, passed, lookup))
                    yield return childControl;
            }
        }
    }

    public static MenuControl? Find(this MenuDescriptor menu, IReadOnlyList<string> path)
    {
        var lookup = menu.Menus.ToDictionary(x => x.Id);
        MenuControl? control = null;
        Menu menuCursor = menu.GetRoot();

        // Stripping lets a path part "<b>Props</b>" match a control named "Props".
        path = path.Select(StripRichText).ToList();
        foreach (var part in path)
        {
            // With duplicate names the first match wins; an empty path returns null at the end.
            control = menuCursor.Controls.EmptyIfNull().FirstOrDefault(x => StripRichText(x.Name) == part);
            if (control is null)
                return null;
            // A non-folder control, or a folder with no submenu, stops the walk and is returned
            // even if path parts remain.
            if (control.Type != MenuControlType.Folder || control.SubMenu is null)
                break;
            
            // From here on out we know that the current control is a folder, and it has a SubMenu.
            menuCursor = lookup[control.SubMenu!];
        }
        return control;
    }

    public static IEnumerable<(string[] Path, IMenu Menu, IMenuControl Control)> Walk(
        this IMenu menu,
        Func<string, IMenu?> subMenuGetter)
    {
        var passed = new HashSet<IMenu>();
        return Walk_Inner(menu, [], passed, subMenuGetter);
    }

    public static IEnumerable<(string[] Path, IMenu Menu, IMenuControl Control)> Walk_Inner(
        IMenu menu,
        string[] path,
        HashSet<IMenu> passed,
        Func<string, IMenu?> subMenuGetter)
    {
        if (!passed.Add(menu))
            yield break;

        foreach (var control in menu.Controls.EmptyIfNull())
        {
            var controlPath = path.Append(control.Name).ToArray();
            yield return (controlPath, menu, control);

            // Only IMenuFolderControl controls descend, and a null from subMenuGetter skips that
            // branch.
            if (control is IMenuFolderControl folder && folder.SubMenu is not null)
            {
                var subMenu = subMenuGetter.Invoke(folder.SubMenu);
                if (subMenu == null) continue;
                foreach (var childControl in Walk_Inner(subMenu, controlPath, passed, subMenuGetter))
                    yield return childControl;
            }
        }
    }
}
