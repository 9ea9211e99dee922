// Stand-in for Mirror's connections: in-process ends of the link between the server and a client (no socket).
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
        public readonly string address = "localhost";

        public NetworkConnectionToClient(int connectionId) : base(connectionId) { }
        public override void Disconnect() => NetworkServer.Disconnected(this);
    }

    public class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(0) { }
        public override void Disconnect() => NetworkClient.Disconnect();
    }
}
