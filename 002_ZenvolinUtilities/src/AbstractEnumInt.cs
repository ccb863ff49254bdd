/*
 * Specializes the enumeration base for int underlying values; TEnum must be the deriving class
 * itself.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.Utilities;

public abstract class AbstractEnumInt<TEnum>
	: AbstractEnumBase<TEnum, int>
	where TEnum : AbstractEnumInt<TEnum>
{
	protected AbstractEnumInt() : base() { }
}
