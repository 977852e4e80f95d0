using System;
using UnityEngine;

// Focus and cursor of the game's own window. Nothing native is called here: the window is taken as
// active while the application has focus, and the cursor is left where it is.
public static class WindowManager
{
    public static void ActivateWindow()
    {
    }

    public static bool IsActive()
    {
        return Application.isFocused;
    }

    public static void RecenterCursor()
    {
    }

    public static bool IsCapsLockOn()
    {
        if (!OperatingSystem.IsWindows())
            return false;
        try
        {
            return Console.CapsLock;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
