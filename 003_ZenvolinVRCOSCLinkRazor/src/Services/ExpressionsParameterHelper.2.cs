using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

/// <summary>
/// Provides methods for accessing avatar parameters.
/// </summary>
[Scoped]
public class ExpressionsParameterHelper
{
	/// <summary>
	/// Every read and write goes through the session held by this client, so nothing is found until
	/// a session exists.
	/// </summary>
	private readonly StateHubClient stateClient;

	/// <summary>
	/// Initializes a new instance of the <see cref="ExpressionsParameterHelper"/> class.
	/// </summary>
	public ExpressionsParameterHelper(StateHubClient stateClient)
	{
		this.stateClient = stateClient;
	}

	/// <summary>
	/// Sets the value of the property to the specified boolean value.
	/// </summary>
	/// <param name="address">The address of the property to set.</param>
	/// <param name="value">The boolean value to set the property to.</param>
	/// <param name="cancellationToken">An optional cancellation token.</param>
	public async Task WriteAsync(string address, bool value, CancellationToken cancellationToken = default)
	{
		StatePropertyModel? property = GetProperty(address);

		object? valueAsObject = ToObject(property, value);

		await this.WriteAsync(address, property, valueAsObject, cancellationToken);
	}

	/// <summary>
	/// Sets the value of the property to the specified float value.
	/// </summary>
	/// <param name="address">The address of the property to set.</param>
	/// <param name="value">The float value to set the property to.</param>
	/// <param name="cancellationToken">An optional cancellation token.</param>
	public async Task WriteAsync(string address, float value, CancellationToken cancellationToken = default)
	{
		StatePropertyModel? property = GetProperty(address);

		object? valueAsObject = ToObject(property, value);

		await this.WriteAsync(address, property, valueAsObject, cancellationToken);
	}

	/// <summary>
	/// Sets the value of the property to the specified integer value.
	/// </summary>
	/// <param name="address">The address of the property to set.</param>
	/// <param name="value">The integer value to set the property to.</param>
	/// <param name="cancellationToken">An optional cancellation token.</param>
	public async Task WriteAsync(string address, int value, CancellationToken cancellationToken = default)
	{
		StatePropertyModel? property = GetProperty(address);

		object? valueAsObject = ToObject(property, value);

		await this.WriteAsync(address, property, valueAsObject, cancellationToken);
	}

	private async Task WriteAsync(string address, StatePropertyModel? property, object? value, CancellationToken cancellationToken = default)
	{
		// Writes to a missing address, a multi-tag property, or a tag other than 'T', 'f' or 'i'
		// are dropped silently rather than throwing.
		if (property == null || value == null)
			return;

		await this.stateClient.UpdateStateProperty(new()
		{
			Path = address,
			OscType = property.OscType,
			Value = [value],
			Write = true,
		});
	}

	/// <summary>
	/// Reads the value of the specified address and converts it to a nullable boolean.
	/// </summary>
	public bool? ReadBool(string address)
	{
		return ToBool(this.GetProperty(address));
	}

	/// <summary>
	/// Reads the value of the specified address and converts it to a nullable float.
	/// </summary>
	public float? ReadFloat(string address)
	{
		return ToFloat(this.GetProperty(address));
	}

	/// <summary>
	/// Reads the value of the specified address and converts it to a nullable int.
	/// </summary>
	public int? ReadInt(string address)
	{
		return ToInt(this.GetProperty(address));
	}


	/// <summary>
	/// Returns the name of the property associated with the provided address.
	/// </summary>
	public string GetPropertyName(string address) => address.RemovePrefix("/avatar/parameters/");

	/// <summary>
	/// Checks if a property exists.
	/// </summary>
	public bool PropertyExists(string address)
	{
		// Returns false while there is no session. Unlike the read and write methods, this check
		// ignores how many tags the OscType holds.
		return this.stateClient.Session?.State.Properties.ContainsKey(address) ?? false;
	}

	/// <summary>
	/// Retrieves a state property using <paramref name="address"/> as key and validates if it exists.
	/// </summary>
	private StatePropertyModel? GetProperty(string address)
	{
		StatePropertyModel? property = this.stateClient.Session?.State.Properties.GetValueOrDefault(address);
		if (property == null)
			return null;
		// A property whose OscType holds more or fewer than one tag is treated as absent, so reads
		// return null and writes are skipped; the converters below switch on that single tag.
		if (property.OscType.Length != 1)
			return null;
		return property;
	}

	private static object? ToObject(StatePropertyModel? property, bool value)
	{
		return property?.OscType.FirstOrDefault() switch
		{
			// Bool
			'T' => value,
			// Float
			'f' => value ? 1.0f : 0.0f,
			// Int
			'i' => value ? 1 : 0,
			_ => null,
		};
	}

	private static object? ToObject(StatePropertyModel? property, float value)
	{
		// Only values above zero map to true, so a negative float writes false. A float-to-int
		// cast truncates toward zero: 2.9f becomes 2 and -0.5f becomes 0.
		return property?.OscType.FirstOrDefault() switch
		{
			// Bool
			'T' => value > 0f,
			// Float
			'f' => value,
			// Int
			'i' => (int)value,
			_ => null,
		};
	}

	private static object? ToObject(StatePropertyModel? property, int value)
	{
		return property?.OscType.FirstOrDefault() switch
		{
			// Bool
			'T' => value > 0,
			// Float
			'f' => (float)value,
			// Int
			'i' => value,
			_ => null,
		};
	}

	private static bool? ToBool(StatePropertyModel? property)
	{
		object? value = property?.Value?.FirstOrDefault();
		// Only the first element of Value is read; an empty or null array yields null, just like a
		// missing property.
		return value switch
		{
			bool v => v,
			float v => v > 0f,
			double v => v > 0.0,
			int v => v > 0,
			long v => v > 0L,
			// null*
			// Addresses defined in the VRC wiki as 'Output' can be read as null.
			_ => null,
		};
	}

	private static float? ToFloat(StatePropertyModel? property)
	{
		object? value = property?.Value?.FirstOrDefault();
		return value switch
		{
			bool v => v ? 1f : 0f,
			float v => v,
			double v => (float)v,
			int v => (float)v,
			long v => (float)v,
			// null*
			// Addresses defined in the VRC wiki as 'Output' can be read as null.
			_ => null,
		};
	}

	private static int? ToInt(StatePropertyModel? property)
	{
		object? value = property?.Value?.FirstOrDefault();
		return value switch
		{
			bool v => v ? 1 : 0,
			float v => (int)v,
			double v => (int)v,
			int v => v,
			long v => (int)v,
			// null*
			// Addresses defined in the VRC wiki as 'Output' can be read as null.
			_ => null,
		};
	}
}
