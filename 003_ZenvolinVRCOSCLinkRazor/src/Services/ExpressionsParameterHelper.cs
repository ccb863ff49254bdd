/*
 * Reads and writes avatar parameters held in the session state of a StateHubClient, converting
 * between bool, float and int and the single OSC type tag the stored property carries. Each write
 * looks up the property, converts the argument to the property's tag ('T', 'f' or 'i'), and sends
 * an update marked for writing. Each read converts the first stored value back. A property that is
 * missing, or whose tag is not exactly one character, counts as absent: reads give null and writes
 * send nothing. The extension class maps menu controls (toggle, button, radial, two-axis and
 * four-axis puppets) onto these reads and writes through their parameter and sub-parameter names.
 */
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;
using Zenvolin.Utilities;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Numerics;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

[Scoped]
public class ExpressionsParameterHelper
{
	/// <summary>
	/// No state is cached here; every read and write goes through the client's current Session, and
	/// none is possible while Session is null.
	/// </summary>
	private readonly StateHubClient _stateClient;

	public ExpressionsParameterHelper(StateHubClient stateClient)
	{
		_stateClient = stateClient;
	}

	public async Task WriteAsync(string address, bool value, CancellationToken cancellationToken = default)
	{
		var property = GetProperty(address);
		// The conversion follows the stored property's tag, not the argument type, so writing 2.7f
		// to an 'i' property sends 2 and writing it to a 'T' property sends true.
		var v = ToObject(property, value);
		await WriteAsync(address, property, v, cancellationToken);
	}
	public async Task WriteAsync(string address, float value, CancellationToken cancellationToken = default)
	{
		var property = GetProperty(address);
		var v = ToObject(property, value);
		await WriteAsync(address, property, v, cancellationToken);
	}
	public async Task WriteAsync(string address, int value, CancellationToken cancellationToken = default)
	{
		var property = GetProperty(address);
		var v = ToObject(property, value);
		await WriteAsync(address, property, v, cancellationToken);
	}
	private async Task WriteAsync(
			string address,
			StatePropertyModel? property,
			object? value,
			CancellationToken cancellationToken = default
	)
	{
		// A null property (unknown address or vector tag) or an unsupported tag ends here without
		// sending anything.
		if (property == null || value == null)
			return;

		await _stateClient.UpdateStateProperty(new StatePropertyUpdateModel
			{
				Path = address,
				OscType = property.OscType,
				Value = [value],
				Write = true,
			}
		);
	}

	public bool? ReadBool(string address) => ToBool(GetProperty(address));
	public float? ReadFloat(string address) => ToFloat(GetProperty(address));
	public int? ReadInt(string address) => ToInt(GetProperty(address));

	public string GetPropertyName(string address) => address.RemovePrefix("/avatar/parameters/");

	/// <summary>
	/// This checks the raw dictionary, so it also returns true for multi-character tags that
	/// GetProperty rejects, and false when there is no session.
	/// </summary>
	public bool PropertyExists(string address) => _stateClient.Session?.State.Properties.ContainsKey(address) ?? false;

	private StatePropertyModel? GetProperty(string address)
	{
		var property = _stateClient.Session?.State.Properties.GetValueOrDefault(address);
		if (property == null) return null;
		if (property.OscType.Length != 1) return null; // Don't know how to deal with vectors yet
		return property;
	}

	#region Conversions

	private static object? ToObject(StatePropertyModel? property, bool value)
	{
		return property?.OscType.FirstOrDefault() switch
		{
			'T' => value,
			'f' => value ? 1f : 0f,
			'i' => value ? 1 : 0,
			_ => null
		};
	}
	private static object? ToObject(StatePropertyModel? property, float value)
	{
		// A 'T' property becomes true only for values strictly above zero. An 'i' property
		// truncates toward zero, so -0.9 becomes 0.
		return property?.OscType.FirstOrDefault() switch
		{
			'T' => value > 0,
			'f' => value,
			'i' => (int)value,
			_ => null
		};
	}
	private static object? ToObject(StatePropertyModel? property, int value)
	{
		return property?.OscType.FirstOrDefault() switch
		{
			'T' => value > 0,
			'f' => (float)value,
			'i' => value,
			_ => null
		};
	}

	private static bool? ToBool(StatePropertyModel? property)
	{
		// Only the first stored value is read. Any numeric value above zero counts as true, so -1
		// reads as false.
		return property?.Value?.FirstOrDefault() switch
		{
			bool i => i,
			float i => i > 0,
			double i => i > 0,
			int i => i > 0,
			long i => i > 0,
			_ => null
		};
	}
	private static float? ToFloat(StatePropertyModel? property)
	{
		return property?.Value?.FirstOrDefault() switch
		{
			bool i => i ? 1f : 0f,
			float i => i,
			double i => (float)i,
			int i => i,
			long i => i,
			_ => null
		};
	}
	private static int? ToInt(StatePropertyModel? property)
	{
		// The float and double casts truncate, so 0.99 reads as 0.
		return property?.Value?.FirstOrDefault() switch
		{
			bool i => i ? 1 : 0,
			float i => (int)i,
			double i => (int)i,
			int i => i,
			long i => (int)i,
			_ => null
		};
	}
	#endregion
}

public static class ExpressionsParameterHelperExtensions
{
	#region Bool

	public static async Task WriteAsync(this ExpressionsParameterHelper helper, bool value, MenuControl control, CancellationToken cancellationToken = default)
	{
		// The parameter receives the control's own value when true and 0 when false; for example,
		// a toggle with value 3 writes 3 or 0. Nothing is written if the control, its parameter or
		// its value is null.
		if (control?.Parameter is not { } parameter || control.Value is not { } scale)
			return;

		await helper.WriteAsync(parameter.ParameterToAddress(), value ? scale : 0, cancellationToken);
	}

	#endregion

	#region Float

	public static async Task WriteAsync(this ExpressionsParameterHelper helper, float value, MenuControl control, CancellationToken cancellationToken = default)
	{
		// Only the first sub-parameter is used; the write is skipped when it is absent.
		var parameter = control?.SubParameters?.ElementAtOrDefault(0);
		if (parameter is not null)
		{
			await helper.WriteAsync(parameter.ParameterToAddress(), value, cancellationToken);
		}
	}

	#endregion

	#region Vector2

	public static async Task WriteAsync(this ExpressionsParameterHelper helper, Vector2 value, MenuControl control, CancellationToken cancellationToken = default)
	{
		if (control?.SubParameters is not { } subParams)
			return;

		// A four-axis puppet splits each axis into two non-negative halves; for example, (0.5,
		// -0.8) writes 0.8, 0, 0 and 0.5 to sub-parameters 0 to 3. Other types write X to
		// sub-parameter 0 and Y to sub-parameter 1.
		IEnumerable<(float value, string? name)> values = control.Type == MenuControlType.FourAxisPuppet
			? [
				(MathF.Max(-value.Y, 0), subParams.ElementAtOrDefault(0)),
				(MathF.Max(value.Y, 0), subParams.ElementAtOrDefault(1)),
				(MathF.Max(-value.X, 0), subParams.ElementAtOrDefault(2)),
				(MathF.Max(value.X, 0), subParams.ElementAtOrDefault(3))
			]
			: [
				(value.X, subParams.ElementAtOrDefault(0)),
				(value.Y, subParams.ElementAtOrDefault(1))
			];
		foreach (var (val, name) in values)
		{
			// A missing sub-parameter is skipped while the others are still written.
			if (name is not null)
			{
				await helper.WriteAsync(name.ParameterToAddress(), val, cancellationToken);
			}
		}
	}

	/// <summary>
	/// Returns true only after filling the ref output for the control's type. The other outputs are
	/// left as passed in.
	/// </summary>
	public static bool TryRead(this ExpressionsParameterHelper helper, MenuControl control, ref bool boolValue, ref float floatValue, ref Vector2 vector2Value)
	{
		switch (control.Type)
		{
			// Bool-ish
			case MenuControlType.Button:
			case MenuControlType.Toggle:
				if (control.Value == null || control.Parameter == null)
					return false;
				if (helper.ReadFloat(control.Parameter.ParameterToAddress()) is not { } parameterValue)
					return false;
				// A button or toggle reads as on when the parameter is within 0.01 of the
				// control's value; for example, value 2 with a stored 1.995 gives true.
				boolValue = MathF.Abs(parameterValue - control.Value.Value) <= 0.01f;
				return true;

			// Float
			case MenuControlType.RadialPuppet:
			{
				if (control.SubParameters?.ElementAtOrDefault(0) is not { } name)
					return false;
				if (helper.ReadFloat(name.ParameterToAddress()) is not { } radialValue)
					return false;
				floatValue = radialValue;
				return true;
			}

			// Vector2
			case MenuControlType.TwoAxisPuppet:
			{
				var horizontalParameter = control.SubParameters?.ElementAtOrDefault(0);
				var verticalParameter = control.SubParameters?.ElementAtOrDefault(1);

				var x = horizontalParameter is null ? null : helper.ReadFloat(horizontalParameter.ParameterToAddress());
				var y = verticalParameter is null ? null : helper.ReadFloat(verticalParameter.ParameterToAddress());
				if (x == null && y == null)
					return false;

				// A missing axis keeps the matching component of the incoming vector2Value, so the
				// call fails only when both axes are absent.
				vector2Value = new Vector2(
					x ?? vector2Value.X,
					y ?? vector2Value.Y
				);
				return true;
			}

			// Vector4 - We need a visualisation for that kind of value
			case MenuControlType.FourAxisPuppet:
			// Unknown type, ignore
			default:
				return false;
		}
	}
	#endregion
}
