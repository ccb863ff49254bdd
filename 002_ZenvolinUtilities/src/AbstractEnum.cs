/*
 * Specializes the enumeration base for string underlying values; TEnum must be the deriving class
 * itself.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.Utilities;

public abstract class AbstractEnum<TEnum>
	: AbstractEnumBase<TEnum, string>
	where TEnum : AbstractEnum<TEnum>
{
	protected AbstractEnum() : base() { }
}
