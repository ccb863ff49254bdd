/*
 * Turns types, byte counts and time spans into short display text. GetDisplay builds a type name
 * from parts picked by option flags. It recurses into declaring types and generic arguments with
 * narrowed flags, so the namespace and assembly name each appear only once. FormatDataUnit and
 * FormatDisplayShort scale a number to the largest unit it reaches.
 */
using System.Globalization;

namespace Zenvolin.Utilities.Formatting;

public static class FormattingExtensions
{
    /// <summary>
    /// Consulted only under TypeKeywords and matched by exact type, so int becomes int, but int?
    /// still goes through the Nullable`1 path below.
    /// </summary>
    private static readonly Dictionary<Type, string> Keywords = new()
    {
        [typeof(bool)] = "bool", [typeof(byte)] = "byte", [typeof(sbyte)] = "sbyte", [typeof(char)] = "char",
        [typeof(short)] = "short", [typeof(ushort)] = "ushort", [typeof(int)] = "int", [typeof(uint)] = "uint",
        [typeof(long)] = "long", [typeof(ulong)] = "ulong", [typeof(float)] = "float", [typeof(double)] = "double",
        [typeof(decimal)] = "decimal", [typeof(string)] = "string", [typeof(object)] = "object",
    };

    /// <summary>
    /// Writes the parts of the type's name chosen by <paramref name="options"/>, e.g.
    /// <c>Ns.Outer.Inner&lt;int&gt;, Assembly</c>.
    /// </summary>
    public static string GetDisplay(this Type type, TypeDisplayOptions options)
    {
        if (options.HasFlag(TypeDisplayOptions.TypeKeywords) && Keywords.TryGetValue(type, out var keyword))
            return keyword;

        // Cuts the generic arity suffix: List`1 becomes List.
        var name = type.Name.Split('`')[0];
        // A generic parameter such as T also has a declaring type, so both branches leave it out
        // and it shows as its bare name. The declaring type is written with only the Namespace and
        // EnclosingTypes flags, so the namespace comes from the outermost type and no generic
        // arguments or assembly name are repeated on the outer part.
        if (type.IsNested && !type.IsGenericParameter && options.HasFlag(TypeDisplayOptions.EnclosingTypes))
            name = $"{type.DeclaringType!.GetDisplay(options & (TypeDisplayOptions.Namespace | TypeDisplayOptions.EnclosingTypes))}.{name}";
        else if (!type.IsGenericParameter && options.HasFlag(TypeDisplayOptions.Namespace) && type.Namespace is { } ns)
            name = $"{ns}.{name}";

        // Arguments reuse the flags minus AssemblyName, so the assembly name is written once,
        // after the closing bracket, and never inside it.
        if (options.HasFlag(TypeDisplayOptions.GenericArguments) && type.IsGenericType)
            name += $"<{type.GetGenericArguments().Select(x => x.GetDisplay(options & ~TypeDisplayOptions.AssemblyName)).Join(", ")}>";

        if (options.HasFlag(TypeDisplayOptions.AssemblyName))
            name += $", {type.Assembly.GetName().Name}";
        return name;
    }

    /// <summary>
    /// A byte count in the largest fitting unit: <c>12.3 MB</c>.
    /// </summary>
    public static string FormatDataUnit(this long bytes)
    {
        // Divides by 1024 until the value is below 1024 or the unit is TB: 12,900,000 bytes
        // becomes 12,597.7 KB, then 12.3 MB. Math.Abs lets negative counts scale too, so -2048
        // gives -2 KB.
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double value = bytes;
        var unit = 0;
        while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
        {
            value /= 1024;
            unit++;
        }
        // Plain bytes print the exact integer, while other units print at most one decimal, with a
        // '.' in every culture.
        return unit == 0
            ? $"{bytes} B"
            : $"{value.ToString("0.#", CultureInfo.InvariantCulture)} {units[unit]}";
    }

    /// <summary>
    /// An elapsed time in its largest unit: <c>now</c>, <c>12s</c>, <c>3m</c>, <c>2h</c>, <c>5d</c>.
    /// </summary>
    public static string FormatDisplayShort(this TimeSpan time) => time switch
    {
        { TotalSeconds: < 1 } => "now",
        { TotalMinutes: < 1 } => $"{(int)time.TotalSeconds}s",
        { TotalHours: < 1 } => $"{(int)time.TotalMinutes}m",
        { TotalDays: < 1 } => $"{(int)time.TotalHours}h",
        _ => $"{(int)time.TotalDays}d",
    };
}
