// Stand-in for Unity Netcode for GameObjects and Unity.Collections: the types CruiserInfoSystem
// uses for its named messages. No manager listens yet, so nothing is sent.
using System;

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

        public static NetworkManager Singleton { get; private set; }

        public bool IsListening { get; private set; }

        public bool IsServer { get; private set; }

        public bool IsConnectedClient { get; private set; }

        public CustomMessagingManager CustomMessagingManager { get; private set; }

        public event Action<ulong> OnClientConnectedCallback;
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
        {
        }

        public void UnregisterNamedMessageHandler(string name)
        {
        }

        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery)
        {
        }

        public void SendNamedMessageToAll(string name, FastBufferWriter messageStream, NetworkDelivery networkDelivery)
        {
        }
    }

    public struct FastBufferWriter : IDisposable
    {
        public FastBufferWriter(int size, Unity.Collections.Allocator allocator)
        {
        }

        public void WriteValueSafe(byte value)
        {
        }

        public void Dispose()
        {
        }
    }

    public struct FastBufferReader
    {
        public void ReadValueSafe(out byte value)
        {
            value = 0;
        }
    }
}
