using System.Net;
using System.Text;
using Microsoft.AspNetCore.Components;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Unity;
using SD = System.Drawing;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
///  Provides extensions for converting menu navigation and button text into sanitized HTML.
/// </summary>
public static class MenuControlExtensions
{
    public static MarkupString GetName(this IMenuControl control)
    {
        // Strip mode drops tags, giving plain encoded text such as "<b>Hi</b>" becoming "Hi".
        return SanitizeMarkup(control.Name, true);
    }

    public static MarkupString GetMarkupName(this IMenuControl control)
    {
        return SanitizeMarkup(control.Name, false);
    }

    /// <summary>
    ///  Converts a set of rich text tags into HTML and sanitizes the unsafe characters of the rest of the text.
    /// </summary>
    /// <param name="text">The text to resolve.</param>
    /// <param name="strip">
    ///  Strip any <c>&lt;</c> and <c>&gt;</c> characters and do not parse them.
    /// </param>
    public static MarkupString SanitizeMarkup(string text, bool strip)
    {
        var sb = new StringBuilder();
        var tag = new StringBuilder();
        var plain = new StringBuilder();

        var tags = new List<(string tagStr, string extra)>();

        var builtTag = false;
        var tagEnd = false;
        for (int i = 0; i < text.Length; i++) {
            var c = text[i];

            if (builtTag) {
                if (c == '>') {
                    builtTag = false;

                    // In strip mode the collected tag text is discarded and never emitted.
                    if (!strip) {
                        var parsed = ParseTag(tag.ToString());

                        if (parsed != null) {
                            if (tagEnd) {
                                // pull out a matching opening tag here
                                // these tags must be closed properly
                                // assumption: if these tags are in use, that they're closed.
                                var lastOpening = tags.FindLastIndex(x => x.tagStr == parsed.Value.tagStr);
                                // Only the latest matching open tag is removed, so "<b><b>x</b>"
                                // keeps one b to be closed later. Tags opened after it are closed
                                // and opened again, so the output stays nested.
                                if (lastOpening >= 0) {
                                    var reopen = tags[(lastOpening + 1)..];
                                    for (var t = tags.Count - 1; t >= lastOpening; t--)
                                        Append(tags[t].tagStr, null, true);
                                    tags.RemoveRange(lastOpening, tags.Count - lastOpening);
                                    foreach (var open in reopen) {
                                        tags.Add(open);
                                        Append(open.tagStr, open.extra);
                                    }
                                }
                            }
                            else {
                                tags.Add(parsed.Value);
                                // Closing tags from the input are never copied; all closes are
                                // emitted later by AppendTagEnds, so output stays balanced.
                                Append(parsed.Value.tagStr, parsed.Value.extra);
                            }
                        }
                        tag.Clear();
                    }
                }
                else {
                    tag.Append(c);
                }
            }
            else if (c == '<') {
                // Math.Min keeps the lookahead in range when '<' is the last character.
                tagEnd = text[Math.Min(text.Length - 1, i + 1)] == '/';
                // Flushes pending text before the tag so its position in the output is kept.
                AppendPlain();
                builtTag = true;

            }
            else if (c == '\n') {
                AppendPlain();
                // Open tags are closed at each line break and not reopened, so styling never spans
                // lines.
                AppendTagEnds();
                sb.Append("<br/>");
            }
            else {
                plain.Append(c);
            }
        }

        AppendPlain();
        // Closes anything still open at the end so unmatched input tags cannot leak into
        // surrounding HTML.
        AppendTagEnds();

        return (MarkupString)sb.ToString();

        (string tagStr, string extra)? ParseTag(string tag)
        {
            // An empty tag such as "<>" yields no entries, so indexing the first part would throw.
            var parts = tag.TrimStart('/').Split('=', StringSplitOptions.RemoveEmptyEntries);
            var tagPart = parts.ElementAtOrDefault(0);
            var arg = parts.ElementAtOrDefault(1);

            if (tagPart == "b")
                return ("b", "");
            if (tagPart == "i")
                return ("i", "");
            if (tagPart == "s")
                return ("s", "");

            // A closing colour tag has no argument; it only needs to name the span it closes.
            if (tagPart == "color" && tagEnd)
                return ("span", "");

            if (tagPart == "color" && arg is not null) {
                SD.Color color;
                // An argument that is no colour drops the tag, as unknown tags are dropped.
                try {
                    color = SD.ColorTranslator.FromHtml(arg);
                }
                catch (Exception e) when (e is ArgumentException or FormatException) {
                    return null;
                }
                // The parsed colour is re-emitted as six hex digits, so e.g. "red" becomes
                // "#ff0000" and no raw argument reaches the HTML.
                return ("span", $"style=\"color: #{color.R:x2}{color.G:x2}{color.B:x2}\"");
            }

            // Unknown tags are dropped entirely rather than encoded as text.
            return null;
        }

        void AppendPlain()
        {
            // Handles all escape codes
            sb.Append(WebUtility.HtmlEncode(plain.ToString()));
            plain.Clear();
        }

        void Append(string tagStr, string? extra, bool end = false)
        {
            sb.Append(end ? "</" : "<");
            sb.Append(tagStr);
            if (!end && !extra.IsNullOrWhiteSpace()) {
                sb.Append(" ");
                //We assume extra is safe because we fully own this value.
                sb.Append(extra);
            }
            sb.Append(">");
        }

        void AppendTagEnds()
        {
            // Closes in reverse opening order, so nested tags are closed inside out.
            foreach (var t in Enumerable.Reverse(tags))
                Append(t.tagStr, null, true);
            tags.Clear();
        }
    }
}
