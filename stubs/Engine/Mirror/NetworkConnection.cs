// Stand-in for Mirror's connections: the server's end of a client's in-process link (no socket).
namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public bool isAuthenticated;
        public bool isReady;
        public NetworkIdentity identity { get; internal set; }

        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }
        public abstract void Disconnect();
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) : base(connectionId) { }
        public override void Disconnect() => NetworkServer.Disconnected(this);
    }
}
