namespace Zenvolin.Utilities.Formatting;

/// <summary>
/// Parts of a type's name that <see cref="FormattingExtensions.GetDisplay"/> writes.
/// </summary>
[Flags]
public enum TypeDisplayOptions
{
    None = 0,
    Namespace = 1,
    /// <summary>
    /// Names of the types a nested type is declared in, e.g. <c>Outer.Inner</c>.
    /// </summary>
    EnclosingTypes = 2,
    Name = 4,
    /// <summary>
    /// C# keywords for built-in types, e.g. <c>int</c> instead of <c>Int32</c>.
    /// </summary>
    TypeKeywords = 8,
    GenericArguments = 16,
    AssemblyName = 32,
}
