// Stand-in for KlakSpout's plugin classes PluginEntry and Util (Spout texture-sharing plugin, Windows-only native code, not available here): no sender is ever found, so no picture arrives.
using System;

namespace Klak.Spout
{
    public static partial class PluginEntry
    {
        public enum Event { Update, Dispose }

        public static IntPtr CreateReceiver(string name) => IntPtr.Zero;
        public static bool CheckValid(IntPtr ptr) => false;
        public static IntPtr GetTexturePointer(IntPtr ptr) => IntPtr.Zero;
        public static int GetTextureWidth(IntPtr ptr) => 0;
        public static int GetTextureHeight(IntPtr ptr) => 0;
    }

    public static partial class Util
    {
        public static void IssuePluginEvent(PluginEntry.Event pluginEvent, IntPtr ptr) { }
    }
}
