/*
 * Unit-like marker value. Any DBNull converts implicitly to None.Value.
 */
#nullable enable
namespace Zenvolin.VRC.OSCLink.Razor.Services.Modals;

public readonly struct None
{
    public static implicit operator None(DBNull value) => Value;

    public static readonly None Value = new();
}
