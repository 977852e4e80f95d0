// Stand-in for Mirror's attributes and Channels (networking package, before v33; not available here): they mark the methods that the stand-in routes between server and clients (RemoteCalls) and the fields it synchronises (HostLoop).
using System;

namespace Mirror
{
    public static partial class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public partial class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class CommandAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
        public bool ignoreAuthority;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class ClientRpcAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
        public bool excludeOwner;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class TargetRpcAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
    }
}
