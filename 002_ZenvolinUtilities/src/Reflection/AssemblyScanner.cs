/*
 * Collects the app's non-framework assemblies by a breadth-first walk. It starts from the loaded,
 * non-dynamic assemblies and loads each referenced assembly not yet seen. Each newly loaded
 * assembly is queued so that its own references are walked too.
 */
using System.Reflection;

namespace Zenvolin.Utilities.Reflection;

public static class AssemblyScanner
{
    /// <summary>
    /// The loaded assemblies and, loaded on the way, every assembly they reference; the
    /// framework's own assemblies are left out.
    /// </summary>
    public static IEnumerable<Assembly> GetAllAssemblies()
    {
        // DistinctBy runs before ToDictionary because the same full name can be loaded more than
        // once, which would make ToDictionary throw. The dictionary then doubles as the set of
        // names already seen.
        var found = AppDomain.CurrentDomain.GetAssemblies()
            .Where(x => !x.IsDynamic && !IsFramework(x.GetName()))
            .DistinctBy(x => x.FullName)
            .ToDictionary(x => x.FullName!);
        var queue = new Queue<Assembly>(found.Values);
        while (queue.TryDequeue(out var assembly))
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (found.ContainsKey(name.FullName) || IsFramework(name))
                    continue;
                // A reference that fails to load is skipped. It is not added to found, so it is
                // tried again wherever else it is referenced.
                try
                {
                    var loaded = Assembly.Load(name);
                    found[name.FullName] = loaded;
                    queue.Enqueue(loaded);
                }
                catch (Exception e) when (e is FileNotFoundException or FileLoadException or BadImageFormatException)
                {
                }
            }
        }
        return found.Values;
    }

    /// <summary>
    /// An assembly without a name counts as framework, so it is always skipped.
    /// </summary>
    private static bool IsFramework(AssemblyName name) =>
        name.Name is null or "mscorlib" or "netstandard" or "System"
        || name.Name.StartsWith("System.") || name.Name.StartsWith("Microsoft.");
}
