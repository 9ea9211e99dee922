// Stand-in for Mirror's NetworkIdentity and NetworkBehaviour: the spawn state of a networked object, read by its scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [field: NonSerialized] public uint netId { get; internal set; }
        [field: NonSerialized] public bool isServer { get; internal set; }
        [field: NonSerialized] public bool isClient { get; internal set; }
        [field: NonSerialized] public NetworkConnectionToClient connectionToClient { get; internal set; }
        [NonSerialized] internal bool sceneObject;

        public bool isLocalPlayer => ReferenceEquals(NetworkClient.localPlayer, this);
        /// <summary>
        /// Owned here means the local connection owns the object on the server, while Mirror sets
        /// isOwned on the client from the spawn message.
        /// </summary>
        public bool isOwned => isClient && connectionToClient != null && connectionToClient == NetworkServer.localConnection;
        /// <summary>
        /// Unlike Mirror's interest management, every ready connection observes every server object
        /// here, and each read builds a new dictionary.
        /// </summary>
        public Dictionary<int, NetworkConnectionToClient> observers =>
            isServer ? NetworkServer.connections.Values.Where(c => c.isReady).ToDictionary(c => c.connectionId) : new Dictionary<int, NetworkConnectionToClient>();

        internal bool Spawned => netId != 0 && NetworkServer.spawned.TryGetValue(netId, out var s) && ReferenceEquals(s, this);

        // Calls a life-cycle callback on every NetworkBehaviour of this object; one that throws does not stop the others.
        internal void Each(Action<NetworkBehaviour> call)
        {
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true))
                if (ReferenceEquals(b.netIdentity, this))
                    try { call(b); } catch (Exception e) { Debug.LogException(e); }
        }

        internal void StartClient()
        {
            isClient = true;
            Each(b => b.OnStartClient());
            if (isLocalPlayer) Each(b => b.OnStartLocalPlayer());
        }

        void OnDestroy()
        {
            if (Spawned) NetworkServer.Unspawn(this);
            if (isLocalPlayer) NetworkClient.localPlayer = null;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>(true);
        public uint netId => netIdentity?.netId ?? 0;
        public bool isServer => netIdentity?.isServer ?? false;
        public bool isClient => netIdentity?.isClient ?? false;
        public bool isServerOnly => isServer && !isClient;
        public bool isLocalPlayer => netIdentity?.isLocalPlayer ?? false;
        public bool isOwned => netIdentity?.isOwned ?? false;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual bool Weaved() => true;
    }
}
