using System.Numerics;

namespace Zenvolin.Utilities;

public static class VectorUtility
{
    /// <summary>
    /// The unit vector at the angle, measured clockwise from +Y: (sin θ, cos θ).
    /// </summary>
    public static Vector2 FromAngle(float angle) => new(MathF.Sin(angle), MathF.Cos(angle));

    public static Vector2 Normalize(this Vector2 v) => Vector2.Normalize(v);

    /// <summary>
    /// Replaces NaN components, such as those of a normalized zero vector, with 0.
    /// </summary>
    public static Vector2 CoalesceNaN(this Vector2 v) => new(float.IsNaN(v.X) ? 0 : v.X, float.IsNaN(v.Y) ? 0 : v.Y);
}
