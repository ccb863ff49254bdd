using System.Linq.Expressions;

namespace Zenvolin.Utilities;

/// <summary>
/// Backslashes become '/' and the pattern is split on '/'. A "**" part matches entries at any
/// depth, the last part is a search pattern, and other parts are used as literal directory names.
/// </summary>
public class PathFilter(string pattern)
{
    /// <summary>
    /// Counts pattern parts, not folder levels walked under "**". Parts at this index or beyond
    /// yield nothing.
    /// </summary>
    public int MaxDepth { get; set; } = 16;

    /// <summary>
    /// Gets the raw pattern that was used to construct the <see cref="PathFilter"/>.
    /// </summary>
    public string Pattern { get; } = pattern.Replace('\\', '/');

    public IEnumerable<FileInfo> EnumerateFiles()
    {
        return Enumerate(true, false).Cast<FileInfo>();
    }
    public IEnumerable<DirectoryInfo> EnumerateDirectories()
    {
        return Enumerate(false, true).Cast<DirectoryInfo>();
    }

    public IEnumerable<FileSystemInfo> Enumerate(bool includeFiles = true, bool includeDirectories = true)
    {
        var parts = Pattern.Split('/');
        return Enumerate(null, includeFiles, includeDirectories, parts, 0);
    }

    private IEnumerable<FileSystemInfo> Enumerate(FileSystemInfo? root, bool includeFiles, bool includeDirectories, IList<string> parts, int index = 0)
    {
        if (index >= MaxDepth)
            yield break;

        var part = parts.ElementAtOrDefault(index);
        if (part == null)
        {
            // Reached the final part of the path, return whatever matched so far.
            if (root != null)
                yield return root;
            yield break;
        }

        // If the file can't be a file or directory and directories are disabled, stop
        if (!CanBeFile(parts.Last()) && !includeDirectories)
            yield break;

        // Get the next part
        var next = parts.ElementAtOrDefault(index + 1);

        if (part is "**")
        {
            root ??= new DirectoryInfo(".");

            // If recursive wildcard, walk each file or directory that matches the next element from the root
            var paths = Walk(root, includeFiles, x =>
            {
                // The walk's start is never a match but is still descended. When "**" has a
                // following part, a match stops the descent below it. When "**" is last, every
                // entry is yielded and walked.
                if (x == root)
                    return (false, false);

                // Check if we should include this result
                var include = ((includeFiles && x is FileInfo) || (includeDirectories && x is DirectoryInfo)) &&
                              MatchPattern(x.Name, next);

                // If we should include it, and have something after the wildcard, return it and stop
                return (include, include && next != null);
            });

            // Then recursively enumerate the rest of the parts starting at +2 from the index
            foreach (var path in paths.SelectMany(x => Enumerate(x, includeFiles, includeDirectories, parts, index + 2)))
                yield return path;
        }
        else if (next != null)
        {
            // Progress to the next part of the pattern
            var path = root == null ? part + "/" : Path.Combine(root.FullName, part);

            // The first part stays relative, as "part/". Wildcards in middle parts are not
            // expanded.
            foreach (var p in Enumerate(new DirectoryInfo(path), includeFiles, includeDirectories, parts, index + 1))
                yield return p;
        }
        else
        {
            // Handle the last element
            root ??= new DirectoryInfo(".");

            // The last part goes to the .NET search pattern, not to MatchPattern.
            foreach (var p in EnumerateFileSystemEntries(root, part, includeFiles, includeDirectories))
                yield return p;
        }
    }

    private static IEnumerable<FileSystemInfo> EnumerateFileSystemEntries(FileSystemInfo path, string pattern, bool includeFiles, bool includeDirectories)
    {
        if (path is not DirectoryInfo directory)
            return [];

        if (includeFiles && includeDirectories)
            return directory.EnumerateFileSystemInfos(pattern);
        if (includeFiles)
            return directory.EnumerateFiles(pattern);
        if (includeDirectories)
            return directory.EnumerateDirectories(pattern);

        return [];
    }

    private static IEnumerable<FileSystemInfo> Walk(FileSystemInfo path, bool includeFiles, Func<FileSystemInfo, (bool Yield, bool Halt)> predicate)
    {
        var (yield, halt) = predicate(path);

        if (yield)
            yield return path;

        if (halt)
            yield break;

        // Directories are always listed so the walk can descend. Files are listed only when
        // included.
        var result = EnumerateFileSystemEntries(path, "*", includeFiles, true);
        foreach (var file in result.SelectMany(x => Walk(x, includeFiles, predicate)))
            yield return file;
    }

    /// <summary>
    /// Tokens between '*' must appear in order, case-sensitive, and the start is not anchored.
    /// "*.cs" on "Foo.cs" finds ".cs" at 3 and leaves nothing, so it matches. On "Foo.csx" it
    /// leaves "x" and fails.
    /// </summary>
    private static bool MatchPattern(string path, string? pattern)
    {
        // Null means "**" was the last part, so any name matches.
        if (pattern == null)
            return true;

        var tokens = pattern.Split(['*'], StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0)
            return true;

        var name = path;
        // Check if the url contains the tokens, in the order they were found in the original pattern
        foreach (var part in tokens)
        {
            var index = path.IndexOf(part, StringComparison.InvariantCulture);
            if (index == -1)
                return false;

            index += part.Length;
            path = path[index..];
        }

        // If there isn't an trailing * wildcard, the url must end with the last token. It may occur
        // earlier too, as in "a.cs.cs" for "*.cs", so the end is checked and not what is left.
        return pattern.EndsWith('*') || name.EndsWith(tokens[^1], StringComparison.InvariantCulture);
    }

    private static bool CanBeFile(string path)
    {
        // "**" is recursive, can't be a file
        return !IsRecursiveWildcard(path);
    }

    private static bool HasWildcard(string path)
    {
        var file = Path.GetFileNameWithoutExtension(path);
        return file.Contains('*');
    }

    private static bool IsRecursiveWildcard(string path)
    {
        return Path.GetFileName(path) == "**";
    }
}
