using UnityEngine;

/// <summary>
/// Lets one gamepad face-button press act once per frame. Several handlers (panel navigation, the
/// hammer cursor, hint bars, the stats panels) may all see the same wasPressedThisFrame; the first
/// to call TryConsume for that button gets true and every later caller in the same frame gets
/// false. The guard resets by itself on the next frame.
/// </summary>
public static class UINavInputGuard
{
    private static int southConsumedFrame = -1;
    private static int eastConsumedFrame = -1;
    private static int westConsumedFrame = -1;
    private static int northConsumedFrame = -1;

    /// <summary>South (A / Cross) was already taken this frame.</summary>
    public static bool IsSouthConsumed => southConsumedFrame == Time.frameCount;

    /// <summary>East (B / Circle) was already taken this frame.</summary>
    public static bool IsEastConsumed => eastConsumedFrame == Time.frameCount;

    /// <summary>West (X / Square) was already taken this frame.</summary>
    public static bool IsWestConsumed => westConsumedFrame == Time.frameCount;

    /// <summary>North (Y / Triangle) was already taken this frame.</summary>
    public static bool IsNorthConsumed => northConsumedFrame == Time.frameCount;

    /// <summary>
    /// True for the first caller this frame, which then owns the South press. Callers check the
    /// button itself before asking.
    /// </summary>
    public static bool TryConsumeSouth()
    {
        return TryConsume(ref southConsumedFrame);
    }

    public static bool TryConsumeEast()
    {
        return TryConsume(ref eastConsumedFrame);
    }

    public static bool TryConsumeWest()
    {
        return TryConsume(ref westConsumedFrame);
    }

    public static bool TryConsumeNorth()
    {
        return TryConsume(ref northConsumedFrame);
    }

    private static bool TryConsume(ref int consumedFrame)
    {
        int frame = Time.frameCount;
        if (consumedFrame == frame)
        {
            return false;
        }
        consumedFrame = frame;
        return true;
    }
}
