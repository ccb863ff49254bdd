/*
 * Maps menu control values (bool, float, Vector2) onto float expression parameters and reads them
 * back. The WriteAsync overloads turn a control's parameter names into addresses and write through
 * the helper. TryRead fills whichever ref slot fits the control type. Controls that lack the
 * needed names are skipped and do not throw.
 */
using System.Numerics;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;
namespace Zenvolin.VRC.OSCLink.Razor.Services;

public static class ExpressionsParameterHelperExtensions {
    public static async Task WriteAsync(this ExpressionsParameterHelper helper, bool value, MenuControl control, CancellationToken cancellationToken = default) {
	    // True sends the control's own Value and false sends 0; a toggle with Value 3 writes 3 or
	    // 0. Nothing is written when Parameter or Value is null.
	    if (control is { Parameter: { } name, Value: { } i }) {
		    await helper.WriteAsync(name.ParameterToAddress(), value ? i : 0f, cancellationToken);
		}
	}

	public static async Task WriteAsync(this ExpressionsParameterHelper helper, float value, MenuControl control, CancellationToken cancellationToken = default) {
	    // Only the first sub-parameter receives the value; with no sub-parameters nothing is
	    // written.
	    if (control?.SubParameters?.ElementAtOrDefault(0) is { } name) {
	        await helper.WriteAsync(name.ParameterToAddress(), value, cancellationToken);
	    }
    }

    public static async Task WriteAsync(this ExpressionsParameterHelper helper, Vector2 value, MenuControl? control, CancellationToken cancellationToken = default) {
	    // A four-axis puppet splits each axis into two non-negative halves. For example, (0.5,
	    // -0.3) writes 0.3, 0, 0 and 0.5 to indexes 0 to 3. Other types write X and Y to the first
	    // two names.
	    if (control == null || control.SubParameters == null) return;

	    (float, string)[] v = control.Type == MenuControlType.FourAxisPuppet ? [
		    (MathF.Max(-value.Y, 0f), control.SubParameters.ElementAtOrDefault(0)),
		    (MathF.Max( value.Y, 0f), control.SubParameters.ElementAtOrDefault(1)),
		    (MathF.Max(-value.X, 0f), control.SubParameters.ElementAtOrDefault(2)),
		    (MathF.Max( value.X, 0f), control.SubParameters.ElementAtOrDefault(3))
	    ] : [
		    (value.X, control.SubParameters.ElementAtOrDefault(0)),
		    (value.Y, control.SubParameters.ElementAtOrDefault(1))
	    ];

	    foreach ((float sub, var subName) in v) {
		    // Names missing from a short list are skipped, so only the present ones are written,
		    // in order.
		    if (subName == null) continue;
		    await helper.WriteAsync(subName.ParameterToAddress(), sub, cancellationToken);
	    }
    }

    /// <summary>
    /// Only the ref that matches the control type is assigned, and only when true is returned; the
    /// other refs keep the caller's values.
    /// </summary>
    public static bool TryRead(this ExpressionsParameterHelper helper	, MenuControl control, ref bool boolValue, ref float floatValue, ref Vector2 vector2Value) {
	    switch (control.Type) {
		    // Button & Toggle
		    case MenuControlType.Button:
		    case MenuControlType.Toggle: {
			    if (control.Value == null) return false;
			    if (control.Parameter == null) return false;
			    if (helper.ReadFloat(control.Parameter.ParameterToAddress()) is not { } i) return false;
			    // Matching uses a 0.01 tolerance: reading 1.005 for Value 1 gives true, and
			    // reading 0 gives false.
			    boolValue = MathF.Abs(i - control.Value.Value) <= 0.01f;
			    return true;
		    }

		    // Range
		    case MenuControlType.Slider: {
			    string? subName = control.SubParameters?.ElementAtOrDefault(0); if (subName == null) return false;
			    if (helper.ReadFloat(subName.ParameterToAddress()) is not { } i) return false;
			    floatValue = i;
			    return true;
		    }

		    // Vector2
		    case MenuControlType.TwoAxisPuppet: {
			    string? subNameX = control.SubParameters?.ElementAtOrDefault(0);
			    string? subNameY = control.SubParameters?.ElementAtOrDefault(1);
			    if (subNameX == null && subNameY == null) return false;
			    float? i = subNameX != null ? helper.ReadFloat(subNameX.ParameterToAddress()) : null;
			    float? j = subNameY != null ? helper.ReadFloat(subNameY.ParameterToAddress()) : null;
			    if (i == null && j == null) return false;
			    // An axis that cannot be read keeps the caller's previous component. With previous
			    // (0.2, 0.7) and only X read as 0.4, the result is (0.4, 0.7).
			    vector2Value = new(i ?? vector2Value.X, j ?? vector2Value.Y);
			    return true;
		    }

		    // These types are never read back, so false leaves every ref untouched.
		    case MenuControlType.FourAxisPuppet:
		    case MenuControlType.RadialPuppet:
			    return false;

		    case MenuControlType.SubMenu:
		    default: return false;
	    }
    }
}
