// Stand-in for KlakSpout's plugin classes PluginEntry and Util (Spout texture-sharing plugin, Windows-only native code, not available here): a receiver finds the pictures the driver shares (StandIn.Engine.SpoutSenders) and those that other programs share while they run, such as the emulator's stand-in (stubs/Emulator): a file per sender in the spout-senders folder under the temporary folder, named by the sender's name in lower case, that starts with a line "<process id> <width> <height>" and goes on with the picture's RGBA bytes; each Update event copies the picture into the texture made over the receiver's pointer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using StandIn;

namespace Klak.Spout
{
    public static partial class PluginEntry
    {
        public enum Event { Update, Dispose }

        // The open receivers, with the sender name each one reads.
        internal static readonly Dictionary<IntPtr, string> receivers = new Dictionary<IntPtr, string>();
        static int lastReceiver;
        static readonly string senders = Path.Combine(Path.GetTempPath(), "spout-senders");

        // The picture's size of the sender of this name (null: none shares under it); names match
        // ignoring case.
        static (int width, int height)? Sender(string name)
        {
            if (name == null) return null;
            if (Engine.SpoutSenders.TryGetValue(name, out UnityEngine.Texture2D shared)) return (shared.width, shared.height);
            string file = Path.Combine(senders, name.ToLowerInvariant());
            if (!File.Exists(file)) return null;
            try
            {
                int[] head = File.ReadLines(file).First().Split(' ').Select(int.Parse).ToArray();
                using (Process process = Process.GetProcessById(head[0])) if (!process.HasExited) return (head[1], head[2]);
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is FormatException || e is InvalidOperationException) { }
            return null;
        }

        public static IntPtr CreateReceiver(string name)
        {
            if (Sender(name) == null) return IntPtr.Zero;
            var ptr = new IntPtr(++lastReceiver);
            receivers[ptr] = name;
            return ptr;
        }
        static (int width, int height)? Received(IntPtr ptr) => receivers.TryGetValue(ptr, out string name) ? Sender(name) : null;
        public static bool CheckValid(IntPtr ptr) => Received(ptr) != null;
        public static IntPtr GetTexturePointer(IntPtr ptr) => CheckValid(ptr) ? ptr : IntPtr.Zero;
        public static int GetTextureWidth(IntPtr ptr) => Received(ptr)?.width ?? 0;
        public static int GetTextureHeight(IntPtr ptr) => Received(ptr)?.height ?? 0;

        // Copies the sender's picture into the texture made over the receiver's pointer.
        internal static void Update(IntPtr ptr)
        {
            if (!receivers.TryGetValue(ptr, out string name) || !UnityEngine.Texture2D.external.TryGetValue(ptr, out UnityEngine.Texture2D texture)) return;
            UnityEngine.Color[] pixels = Engine.SpoutSenders.TryGetValue(name, out UnityEngine.Texture2D shared) ? shared.GetPixels(0) : FilePixels(name, ptr);
            if (pixels != null && pixels.Length >= texture.width * texture.height) texture.SetPixels(pixels, 0);
        }
        // When each receiver's sender file was written, as last copied: a picture is read again only once it changes.
        internal static readonly Dictionary<IntPtr, DateTime> copied = new Dictionary<IntPtr, DateTime>();
        static UnityEngine.Color[] FilePixels(string name, IntPtr ptr)
        {
            string file = Path.Combine(senders, name.ToLowerInvariant());
            byte[] data;
            try
            {
                DateTime written = File.GetLastWriteTimeUtc(file);
                if (copied.TryGetValue(ptr, out DateTime last) && last == written) return null;
                data = File.ReadAllBytes(file);
                copied[ptr] = written;
            }
            catch (IOException) { return null; }
            int start = Array.IndexOf(data, (byte)'\n') + 1;
            var pixels = new UnityEngine.Color[(data.Length - start) / 4];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new UnityEngine.Color32(data[start + 4 * i], data[start + 4 * i + 1], data[start + 4 * i + 2], data[start + 4 * i + 3]);
            return pixels;
        }
    }

    public static partial class Util
    {
        public static void IssuePluginEvent(PluginEntry.Event pluginEvent, IntPtr ptr)
        {
            if (pluginEvent == PluginEntry.Event.Update) PluginEntry.Update(ptr);
            else if (PluginEntry.receivers.Remove(ptr)) { UnityEngine.Texture2D.external.Remove(ptr); PluginEntry.copied.Remove(ptr); }
        }
    }
}
