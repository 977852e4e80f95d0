// Stand-in for Mirror's NetworkWriter and NetworkReader (networking package, not available here): the values of the types that src sends in commands, RPCs and SyncVars, and the stand-in's own messages, as bytes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Mirror
{
    // The stand-in's messages, by their first byte: the client's to the server, then the server's to the clients.
    internal enum MessageType : byte { Ready = 1, AddPlayer, Command, OwnerState, NotReady, Scene, SpawnStarted, Spawn, SpawnFinished, Destroy, SyncVars, Rpc }

    public class NetworkWriter
    {
        static readonly Dictionary<Type, (Action<BinaryWriter, object> write, Func<BinaryReader, object> read)> codecs = new Dictionary<Type, (Action<BinaryWriter, object>, Func<BinaryReader, object>)>
        {
            [typeof(bool)] = ((w, v) => w.Write((bool)v), r => r.ReadBoolean()),
            [typeof(byte)] = ((w, v) => w.Write((byte)v), r => r.ReadByte()),
            [typeof(int)] = ((w, v) => w.Write((int)v), r => r.ReadInt32()),
            [typeof(uint)] = ((w, v) => w.Write((uint)v), r => r.ReadUInt32()),
            [typeof(ulong)] = ((w, v) => w.Write((ulong)v), r => r.ReadUInt64()),
            [typeof(float)] = ((w, v) => w.Write((float)v), r => r.ReadSingle()),
            [typeof(string)] = ((w, v) => { w.Write(v != null); if (v != null) w.Write((string)v); }, r => r.ReadBoolean() ? r.ReadString() : null),
            [typeof(Guid)] = ((w, v) => w.Write(((Guid)v).ToByteArray()), r => new Guid(r.ReadBytes(16))),
            [typeof(Vector3)] = ((w, v) => { var x = (Vector3)v; w.Write(x.x); w.Write(x.y); w.Write(x.z); }, r => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle())),
            [typeof(Quaternion)] = ((w, v) => { var x = (Quaternion)v; w.Write(x.x); w.Write(x.y); w.Write(x.z); w.Write(x.w); }, r => new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle())),
            [typeof(Color)] = ((w, v) => { var x = (Color)v; w.Write(x.r); w.Write(x.g); w.Write(x.b); w.Write(x.a); }, r => new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle())),
            // Network objects travel as their netId; one that is not spawned arrives as null.
            [typeof(NetworkIdentity)] = ((w, v) => w.Write(NetIdOf((NetworkIdentity)v)), r => Spawned(r.ReadUInt32())),
            [typeof(GameObject)] = ((w, v) => w.Write(v is GameObject g && g != null ? NetIdOf(g.GetComponent<NetworkIdentity>()) : 0u), r => Spawned(r.ReadUInt32())?.gameObject),
        };

        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter() { writer = new BinaryWriter(stream); }
        internal NetworkWriter(MessageType type) : this() { writer.Write((byte)type); }
        // A copy of a received message, to pass on.
        internal NetworkWriter(ArraySegment<byte> message) : this() { writer.Write(message.Array, message.Offset, message.Count); }

        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(stream.GetBuffer(), 0, (int)stream.Length);

        public void Write<T>(T value) => Write(value, typeof(T));

        /// <summary>
        /// A type with no entry in codecs, and not an enum, throws ArgumentException here, while
        /// Mirror writes many more types, such as Vector2 and arrays, through its own writer
        /// extensions.
        /// </summary>
        public void Write(object value, Type type)
        {
            // Every enum goes as eight bytes from Convert.ToInt64 and is read back the same way in
            // Read, whereas Mirror writes an enum as its underlying type, so a byte enum takes one
            // byte there.
            if (type.IsEnum) writer.Write(Convert.ToInt64(value));
            else if (codecs.TryGetValue(type, out var codec)) codec.write(writer, value);
            else throw new ArgumentException("The Mirror stand-in does not send values of type " + type);
        }

        static uint NetIdOf(NetworkIdentity identity) => identity != null ? identity.netId : 0u;

        static NetworkIdentity Spawned(uint netId) => netId != 0 && NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity found) && found != null ? found : null;

        internal static object Read(BinaryReader reader, Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt64());
            if (codecs.TryGetValue(type, out var codec)) return codec.read(reader);
            throw new ArgumentException("The Mirror stand-in does not read values of type " + type);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(ArraySegment<byte> segment) { reader = new BinaryReader(new MemoryStream(segment.Array, segment.Offset, segment.Count)); }

        public T Read<T>() => (T)Read(typeof(T));
        public object Read(Type type) => NetworkWriter.Read(reader, type);
    }
}
