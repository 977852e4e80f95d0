using System.Collections.Generic;
using UnityEngine;

namespace EmuVR.InputManager
{
    // Hold timer per button, kept by one owner: a short press ends as Canceled, a long one as Triggered.
    // The timer runs for the seconds given when it is started (StartTimer or BeginAndStartTimer).
    public class LongPressControl
    {
        class Timer
        {
            public bool running;
            public float start;
            public float duration;
        }

        readonly MonoBehaviour owner;
        readonly Dictionary<Button, Timer> timers = new Dictionary<Button, Timer>();

        public LongPressControl(MonoBehaviour owner)
        {
            this.owner = owner;
        }

        public bool GetLongPress(Button button, LongPressMode mode, float seconds = 1f)
        {
            Timer timer;
            if (!timers.TryGetValue(button, out timer))
            {
                timer = new Timer();
                timers[button] = timer;
            }

            bool held = InputManager.GetButton(button);
            bool released = InputManager.GetButtonUp(button);
            // A release the owner did not see (it stopped asking, e.g. while deselected) drops the timer.
            if (timer.running && !held && !released)
                timer.running = false;

            switch (mode)
            {
                case LongPressMode.Begin:
                    return InputManager.GetButtonDown(button);
                case LongPressMode.StartTimer:
                    StartTimer(timer, seconds);
                    return true;
                case LongPressMode.BeginAndStartTimer:
                    if (!InputManager.GetButtonDown(button))
                        return false;
                    StartTimer(timer, seconds);
                    return true;
                case LongPressMode.Triggered:
                    if (!timer.running || !held || Time.unscaledTime - timer.start < timer.duration)
                        return false;
                    timer.running = false;
                    return true;
                case LongPressMode.Canceled:
                    if (!timer.running || !released)
                        return false;
                    timer.running = false;
                    return true;
            }
            return false;
        }

        static void StartTimer(Timer timer, float seconds)
        {
            timer.running = true;
            timer.start = Time.unscaledTime;
            timer.duration = seconds;
        }
    }
}
