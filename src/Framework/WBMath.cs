using System;

public static class WBMath
{
    /// <summary>
    /// Maps value from [inMin, inMax] onto [outMin, outMax], without clamping.
    /// </summary>
    public static float Lerp(float value, float inMin, float inMax, float outMin, float outMax)
    {
        return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
    }

    public static float Clamp(float value, float min, float max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static int Round(float value)
    {
        return (int)Math.Round(value);
    }
}
