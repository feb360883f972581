/*
 * A point or direction in the engine's frame (X forward, Y right, Z up), and the unit axes of a
 * camera rotation. A rotation travels in Vector3D as (Pitch, Yaw, Roll) in degrees.
 */
namespace EvdaVo.GlassHelper.Core;

public readonly record struct Vector3D(double X, double Y, double Z)
{
    public bool IsFinite => double.IsFinite(X) && double.IsFinite(Y) && double.IsFinite(Z);
    public static Vector3D operator -(Vector3D a, Vector3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public double Dot(Vector3D other) => X * other.X + Y * other.Y + Z * other.Z;
}

public readonly record struct Rotation3D(Vector3D Forward, Vector3D Right, Vector3D Up)
{
    public static Rotation3D FromEuler(Vector3D rotation)
    {
        double radians = Math.PI / 180;
        double sp = Math.Sin(rotation.X * radians), cp = Math.Cos(rotation.X * radians);
        double sy = Math.Sin(rotation.Y * radians), cy = Math.Cos(rotation.Y * radians);
        double sr = Math.Sin(rotation.Z * radians), cr = Math.Cos(rotation.Z * radians);
        return new Rotation3D(
            new Vector3D(cp * cy, cp * sy, sp),
            new Vector3D(sr * sp * cy - cr * sy, sr * sp * sy + cr * cy, -sr * cp),
            new Vector3D(-(cr * sp * cy + sr * sy), cy * sr - cr * sp * sy, cr * cp));
    }
}

/// <summary>
/// net48 has no double.IsFinite, so it is added here as a static extension.
/// </summary>
internal static class DoubleExtensions
{
    extension(double)
    {
        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
