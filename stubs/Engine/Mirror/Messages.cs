// Stand-in for Mirror's attributes, messages, SyncDictionary and NetworkWriter/NetworkReader; with no weaver the attributes only mark the code.
using System;
using System.Collections.Generic;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    public interface NetworkMessage { }

    // Server and client share one dictionary in this process, so nothing needs syncing.
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }

    // Nothing reads a writer's bytes back, so they are not kept.
    public class NetworkWriter
    {
        public void WriteShort(short value) { }
    }

    // Nothing makes a reader from bytes, so a reader is empty: reading from it fails as Mirror's does past the end.
    public class NetworkReader
    {
        public short ReadShort() => throw new System.IO.EndOfStreamException("ReadShort out of range at 0");
    }
}
