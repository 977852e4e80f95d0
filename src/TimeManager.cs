using System;

// The in-game clock: a fraction of a day (0 midnight, 0.5 noon). In real time it follows the
// computer's clock; otherwise it runs with the real clock shifted by an offset.
public static class TimeManager
{
    // Hours the clock moves per second while FlowTime is held.
    public const float FlowHoursPerSecond = 1f;

    static bool realTime = true;
    static double offset;

    static int nowFrame = -1;
    static double now;

    public static bool RealTime
    {
        get { return realTime; }
        set { realTime = value; }
    }

    public static float Time
    {
        get
        {
            if (realTime)
            {
                return (float)Now;
            }
            return (float)Wrap(Now + offset);
        }
        set
        {
            // The offset is kept while in real time, so leaving real time shows this time again.
            offset = Wrap(value) - Now;
        }
    }

    public static TimeSpan TimeSpan
    {
        get { return TimeSpan.FromDays(Time); }
    }

    // Moves the shifted clock forward (direction 1) or back (-1) for this frame. Turning the
    // clock takes it out of real time, starting from the time it showed.
    public static void FlowTime(float direction)
    {
        if (realTime)
        {
            offset = 0;
            realTime = false;
        }
        offset = Wrap(offset + direction * FlowHoursPerSecond / 24.0 * UnityEngine.Time.unscaledDeltaTime);
    }

    // The real time of day, read once a frame so that a value read and written back in the same
    // frame does not move the clock.
    static double Now
    {
        get
        {
            if (nowFrame != UnityEngine.Time.frameCount)
            {
                nowFrame = UnityEngine.Time.frameCount;
                now = DateTime.Now.TimeOfDay.TotalDays;
            }
            return now;
        }
    }

    static double Wrap(double days)
    {
        days %= 1.0;
        return days < 0 ? days + 1.0 : days;
    }
}
