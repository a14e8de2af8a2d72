/*
 * Stand-in for the game's API (Vintagestory.API.MathTools): the vectors and the clamp IxviBex uses.
 */
namespace Vintagestory.API.MathTools;

/// A mutable three-component vector.
public class Vec3f
{
    public float X;
    public float Y;
    public float Z;

    public Vec3f(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}

/// A mutable four-component vector, used for colours with alpha.
public class Vec4f
{
    public float X;
    public float Y;
    public float Z;
    public float W;

    public Vec4f(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }
}

public static class GameMath
{
    /// The value held inside min..max.
    public static float Clamp(float val, float min, float max)
    {
        return val < min ? min : val > max ? max : val;
    }
}
