// Stand-in for KlakSpout's plugin classes PluginEntry and Util (Spout texture-sharing plugin, Windows-only native code, not available here): a receiver finds only the senders the driver shares (StandIn.Engine.SpoutSenders), so no picture arrives unless a test shares one.
using System;
using System.Collections.Generic;
using StandIn;

namespace Klak.Spout
{
    public static partial class PluginEntry
    {
        public enum Event { Update, Dispose }

        // The open receivers, with the sender name each one reads.
        internal static readonly Dictionary<IntPtr, string> receivers = new Dictionary<IntPtr, string>();
        static int lastReceiver;

        public static IntPtr CreateReceiver(string name)
        {
            if (name == null || !Engine.SpoutSenders.ContainsKey(name)) return IntPtr.Zero;
            var ptr = new IntPtr(++lastReceiver);
            receivers[ptr] = name;
            return ptr;
        }
        public static bool CheckValid(IntPtr ptr) => receivers.TryGetValue(ptr, out string name) && Engine.SpoutSenders.ContainsKey(name);
        public static IntPtr GetTexturePointer(IntPtr ptr) => CheckValid(ptr) ? ptr : IntPtr.Zero;
        public static int GetTextureWidth(IntPtr ptr) => CheckValid(ptr) ? Engine.SpoutSenders[receivers[ptr]].width : 0;
        public static int GetTextureHeight(IntPtr ptr) => CheckValid(ptr) ? Engine.SpoutSenders[receivers[ptr]].height : 0;
    }

    public static partial class Util
    {
        public static void IssuePluginEvent(PluginEntry.Event pluginEvent, IntPtr ptr)
        {
            if (pluginEvent == PluginEntry.Event.Dispose) PluginEntry.receivers.Remove(ptr);
        }
    }
}
