// Stand-in for Unity Netcode for GameObjects and Unity.Collections: managers in one process, a
// host and the clients connected to it, that hand named messages to each other's handlers. There
// is no transport: a send is delivered at once, and the host's part starts and stops the managers.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp
    }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery
    {
        ReliableSequenced
    }

    public class NetworkManager
    {
        public const ulong ServerClientId = 0;

        internal readonly List<NetworkManager> clients = new List<NetworkManager>();
        internal NetworkManager server;
        private ulong nextClientId = 1;

        public NetworkManager()
        {
            CustomMessagingManager = new CustomMessagingManager(this);
        }

        public static NetworkManager Singleton { get; private set; }

        public ulong LocalClientId { get; private set; }

        public bool IsListening { get; private set; }

        public bool IsServer { get; private set; }

        public bool IsConnectedClient { get; private set; }

        public CustomMessagingManager CustomMessagingManager { get; }

        public event Action<ulong> OnClientConnectedCallback;

        /// <summary>
        /// Makes this the manager that the plug-in in this process sees.
        /// </summary>
        public void SetSingleton()
        {
            Singleton = this;
        }

        public void StartHost()
        {
            IsListening = true;
            IsServer = true;
            IsConnectedClient = true;
            LocalClientId = ServerClientId;
            OnClientConnectedCallback?.Invoke(ServerClientId);
        }

        /// <summary>
        /// Connects to a host in this process: the client takes the host's next id, and the host's
        /// OnClientConnectedCallback fires with it.
        /// </summary>
        public void StartClient(NetworkManager host)
        {
            IsListening = true;
            IsServer = false;
            IsConnectedClient = true;
            LocalClientId = host.nextClientId++;
            server = host;
            host.clients.Add(this);
            host.OnClientConnectedCallback?.Invoke(LocalClientId);
        }

        /// <summary>
        /// Stops this manager; a stopped host disconnects its clients.
        /// </summary>
        public void Shutdown()
        {
            server?.clients.Remove(this);
            server = null;

            foreach (NetworkManager client in clients)
            {
                client.server = null;
                client.IsConnectedClient = false;
            }

            clients.Clear();
            IsListening = false;
            IsServer = false;
            IsConnectedClient = false;
        }
    }

    public class CustomMessagingManager
    {
        private readonly NetworkManager owner;
        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers =
            new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager owner)
        {
            this.owner = owner;
        }

        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
        {
            handlers[name] = callback;
        }

        public void UnregisterNamedMessageHandler(string name)
        {
            handlers.Remove(name);
        }

        /// <summary>
        /// Delivers to the manager with that id in this manager's session: the host is 0.
        /// </summary>
        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery)
        {
            NetworkManager session = owner.IsServer ? owner : owner.server;

            if (session == null)
            {
                return;
            }

            Deliver(
                clientId == NetworkManager.ServerClientId
                    ? session
                    : session.clients.Find(client => client.LocalClientId == clientId),
                name,
                messageStream);
        }

        /// <summary>
        /// Delivers to every client connected to this host.
        /// </summary>
        public void SendNamedMessageToAll(string name, FastBufferWriter messageStream, NetworkDelivery networkDelivery)
        {
            foreach (NetworkManager client in owner.clients.ToArray())
            {
                Deliver(client, name, messageStream);
            }
        }

        private void Deliver(NetworkManager target, string name, FastBufferWriter messageStream)
        {
            if (target != null &&
                target.IsListening &&
                target.CustomMessagingManager.handlers.TryGetValue(name, out HandleNamedMessageDelegate handler))
            {
                handler(owner.LocalClientId, new FastBufferReader(messageStream.ToArray()));
            }
        }
    }

    public struct FastBufferWriter : IDisposable
    {
        private readonly List<byte> bytes;

        public FastBufferWriter(int size, Unity.Collections.Allocator allocator)
        {
            bytes = new List<byte>(size);
        }

        public void WriteValueSafe(byte value)
        {
            bytes.Add(value);
        }

        public byte[] ToArray()
        {
            return bytes.ToArray();
        }

        public void Dispose()
        {
        }
    }

    public struct FastBufferReader
    {
        private readonly byte[] bytes;
        private int position;

        internal FastBufferReader(byte[] bytes)
        {
            this.bytes = bytes;
            position = 0;
        }

        public void ReadValueSafe(out byte value)
        {
            value = bytes[position++];
        }
    }
}
