using System;

// The in-game clock: a fraction of a day (0 midnight, 0.5 noon). In real time it follows the
// computer's clock; otherwise it runs with the real clock shifted by an offset. The choice is kept in
// settings.ini (use_system_clock, and time: the shifted clock's reading), read at start (no stored
// time: real time) and written when it changes, except while a saved room is loaded at start (the
// room's clock wins then, as for the season).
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
        set
        {
            if (realTime != value)
            {
                realTime = value;
                Store();
            }
        }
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
            // The settings menu sets back the time it shows each frame: that is no change.
            if (value == (float)Wrap(Now + offset))
            {
                return;
            }
            // The offset is kept while in real time, so leaving real time shows this time again.
            offset = Wrap(value) - Now;
            Store();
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

    [UnityEngine.RuntimeInitializeOnLoadMethod]
    static void Load()
    {
        float time = Settings.Time;
        realTime = time < 0 || Settings.UseSystemClock;
        if (time >= 0)
        {
            offset = time - Now;
        }
    }

    // Writes the choice; the clock's owner calls it once turning stops, not every frame of the turn.
    public static void Store()
    {
        if (!LevelSerializer.WillLoadLevel())
        {
            Settings.UseSystemClock = realTime;
            Settings.Time = (float)Wrap(Now + offset);
        }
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
