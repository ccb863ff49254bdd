/*
 * Lists every type in the assemblies AssemblyScanner returns, through GetTypesSafe.
 */
namespace Zenvolin.Utilities.Reflection;

public static class TypeScanner
{
    public static IEnumerable<Type> GetAll() => AssemblyScanner.GetAllAssemblies()
        .SelectMany(x => x.GetTypesSafe());
}
