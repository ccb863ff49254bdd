using System.Reflection;

namespace Zenvolin.Utilities;

/// <summary>
/// Enumeration-like base: the public static fields of <typeparamref name="TEnum"/> are its members,
/// each identified by its <see cref="Value"/>.
/// </summary>
public abstract class AbstractEnumBase<TEnum, TValue>
	where TEnum : AbstractEnumBase<TEnum, TValue>
	where TValue : IComparable
{
	private static TEnum[]? _values;

	protected AbstractEnumBase() { }

	public abstract TValue Value { get; }

	/// <summary>
	/// Every member declared as a public static field of <typeparamref name="TEnum"/>.
	/// </summary>
	public static IReadOnlyList<TEnum> Values => _values ??= typeof(TEnum)
		.GetFields(BindingFlags.Public | BindingFlags.Static)
		.Where(x => x.FieldType.IsAssignableTo(typeof(TEnum)))
		.Select(x => (TEnum)x.GetValue(null)!)
		.ToArray();

	/// <summary>
	/// The member with the given value, or null when there is none.
	/// </summary>
	public static TEnum? FromValue(TValue? value)
		=> value is null ? null : Values.FirstOrDefault(x => x.Value.CompareTo(value) == 0);

	public static explicit operator AbstractEnumBase<TEnum, TValue>?(TValue? value) => FromValue(value);

	public static explicit operator TValue(AbstractEnumBase<TEnum, TValue> item) => item.Value;

	public override bool Equals(object? obj)
		=> obj is AbstractEnumBase<TEnum, TValue> other && Value.CompareTo(other.Value) == 0;

	public override int GetHashCode() => Value.GetHashCode();

	public override string ToString() => Value.ToString() ?? "";
}
