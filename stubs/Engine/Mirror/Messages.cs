// Stand-in for Mirror's attributes, messages, SyncDictionary and NetworkWriter/NetworkReader; with no weaver the attributes only mark the code.
using System;
using System.Collections.Generic;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { public bool includeOwner = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    public interface NetworkMessage { }

    // Server and client share one dictionary in this process, so nothing needs syncing.
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }

    public class NetworkWriter
    {
        readonly List<byte> buffer = new List<byte>();

        public void WriteShort(short value) { buffer.Add((byte)value); buffer.Add((byte)(value >> 8)); }
        public byte[] ToArray() => buffer.ToArray();
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int position;

        public NetworkReader(byte[] bytes) { buffer = bytes; }
        public short ReadShort()
        {
            if (position + 2 > buffer.Length) throw new System.IO.EndOfStreamException("ReadShort out of range at " + position);
            short value = (short)(buffer[position] | buffer[position + 1] << 8);
            position += 2;
            return value;
        }
    }
}
