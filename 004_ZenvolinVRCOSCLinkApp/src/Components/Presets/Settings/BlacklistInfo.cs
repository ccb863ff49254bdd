/*
 * Shows an info button titled as a blacklist how-to, whose popover body is fixed markup. The text
 * explains that blacklist rules decide which parameters a preset records and applies, and
 * describes the wildcard syntax and the two rule types. The component has no parameters or state,
 * so it renders the same output every time. It only describes the matching rules and does no
 * matching itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Razor.Components;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;

public class BlacklistInfo : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Class, Title and the body are handed to InfoButton as attributes; the body is a render
        // fragment that InfoButton places wherever it chooses.
        builder.OpenComponent<InfoButton>(0);
        builder.AddAttribute(1, "Class", "info-button-h3");
        builder.AddAttribute(2, "Title", "Blacklist how-to");
        builder.AddAttribute(3, "ChildContent", (RenderFragment) (builder2 =>
        {
            // States that rules are checked both when a preset is recorded and again when it is
            // applied.
            builder2.AddMarkupContent(4, "<p>\r\n        The presets blacklist is a list of rules that determine which parameters get saved and subsequently applied. These rules are checked again when applying a preset. This means you can decide later whether you still want to include certain parameters.\r\n    </p>\r\n    ");
            // Warns that exclusion at recording time is permanent: deleting a rule afterwards
            // cannot restore values that were never saved.
            builder2.AddMarkupContent(5, "<p><b>Note:</b> Removing a rule does not bring back properties that were blacklisted when the preset was recorded. Only once the preset is recorded, the blacklist becomes irreversible.\r\n    </p>\r\n    ");
            builder2.AddMarkupContent(6, "<h2>Syntax</h2>\r\n    ");
            builder2.AddMarkupContent(7, "<p>\r\n        The blacklist expressions follow a simple syntax for matching menus or parameters. It consists of the following rules:\r\n        <ul><li><code>*</code> → Matches 0 or more characters\r\n            </li>\r\n            <li><code>?</code> → Matches exactly 1 character\r\n            </li>\r\n            <li>Anything else is matched exactly as-is</li></ul></p>\r\n    ");
            // Worked example: in _Internal/Sync/Float the literal parts match _Internal/ and
            // /Float, and * takes up Sync.
            builder2.AddMarkupContent(8, "<p>\r\n        When strung together, these simple rules create patterns that can match specific sequences of text.\r\n        <br>\r\n        Take the following expression as an example:\r\n        <code>_Internal/*/Float</code>. It can be broken down as follows:\r\n        <ul><li><code>_Internal/</code> matches a sequence equal to\r\n                <code>_Internal/</code></li>\r\n            <li><code>*</code> matches any number of characters\r\n            </li>\r\n            <li><code>/Float</code> matches a sequence equal to\r\n                <code>/Float</code></li></ul>\r\n\r\n        This example expression will match text such as\r\n        <code>_Internal/SaveSlot/Float</code> or\r\n        <code>_Internal/Sync/Float</code>.\r\n    </p>\r\n    ");
            builder2.AddMarkupContent(9, "<h2>Rule types</h2>\r\n    ");
            // Parameter rules match raw parameter names and are described as always applying.
            builder2.AddMarkupContent(10, "<p><h4>Parameter</h4>\r\n        <p>\r\n            Matches only with parameter names. These are the raw expression parameters as seen in the avatar debug panel, or the avatar's\r\n            <code>VRCExpressionParameter</code> asset. These rules always apply.\r\n            <br>\r\n            For more information, refer to the official VRChat documentation for\r\n            <a class=\"link-external\" href=\"https://creators.vrchat.com/avatars/expression-menu-and-controls/\">Expressions Menu and Controls</a>.\r\n        </p></p>\r\n    ");
            builder2.AddMarkupContent(11, "<p><h4>Menu</h4>\r\n        <p>\r\n            Matches with fully qualified menu control paths. These rules only apply if a menu asset is loaded.\r\n            <br></p>\r\n        <p>\r\n            Fully qualified menu control paths (or just 'paths' for short) are the combination of all preceding menus + the menu control itself separated by forward slashes (\r\n            <code>/</code>). For example, the toggle\r\n            <b>Flashlight</b> in the menu\r\n            <b>Equipment » Handheld</b> will have the path\r\n            <code>Equipment/Handheld/Flashlight</code>.\r\n        </p>\r\n        <p><b>Tip:</b> When writing an expression for an entire menu, make sure to leave a trailing\r\n            <code>/*</code> to ensure no unrelated menu items get matched by accident. Example:\r\n            <code>Body/*</code>.\r\n        </p></p>");
        }));
        builder.CloseComponent();
    }
}
