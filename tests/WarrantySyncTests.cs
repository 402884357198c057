/*
 * Two xUnit tests drive the warranty-sync plug-in through an in-process host and clients. Each
 * test registers a state handler on a fresh client manager before that client connects, advances
 * game frames or the engine clock, and then checks the recorded state bytes or the terminal row.
 * The manager given SetSingleton is the plug-in's side: the host in the first test and the client
 * in the second.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace CruiserStatus.Tests
{
    /// <summary>
    /// The warranty state crossing from host to clients, with the plug-in on one manager of this
    /// process and the test playing the other end on another.
    /// </summary>
    public class WarrantySyncTests
    {
        private const string StateMessage = "lanvarix.cruiserstatus.warranty.state";
        private const string RequestMessage = "lanvarix.cruiserstatus.warranty.request";

        /// <summary>
        /// The writer is sized exactly to the payload and gets one value per byte, so an empty
        /// payload, as in a request, sends a message with no body.
        /// </summary>
        private static void Send(NetworkManager sender, string name, ulong clientId, params byte[] payload)
        {
            using (FastBufferWriter writer = new FastBufferWriter(payload.Length, Allocator.Temp))
            {
                foreach (byte value in payload)
                {
                    writer.WriteValueSafe(value);
                }

                sender.CustomMessagingManager.SendNamedMessage(name, clientId, writer, NetworkDelivery.ReliableSequenced);
            }
        }

        private static List<byte> Receive(NetworkManager client)
        {
            List<byte> received = new List<byte>();

            // This runs before StartClient, so a state sent on connect is not missed; each message
            // adds one byte to the list.
            client.CustomMessagingManager.RegisterNamedMessageHandler(
                StateMessage,
                (sender, reader) =>
                {
                    reader.ReadValueSafe(out byte state);
                    received.Add(state);
                });

            return received;
        }

        [Fact]
        public void HostSendsEachChangeToClientsAndTheCurrentStateOnConnectAndRequest()
        {
            Game game = new Game();
            game.Terminal.hasWarrantyTicket = true;
            NetworkManager host = new NetworkManager();
            host.SetSingleton();
            host.StartHost();
            NetworkManager early = new NetworkManager();
            List<byte> earlyReceived = Receive(early);
            early.StartClient(host);

            game.Frames(2);
            game.Terminal.hasWarrantyTicket = false;
            game.Frames(2);

            // The early client gets 1 while the ticket is held and then 2 once it is cleared, one
            // message per change.
            Assert.Equal(new byte[] { 1, 2 }, earlyReceived);

            NetworkManager late = new NetworkManager();
            List<byte> lateReceived = Receive(late);
            late.StartClient(host);
            Send(late, RequestMessage, NetworkManager.ServerClientId);

            // The late client gets 2 on connect and 2 again for its request, while the early list
            // stays unchanged, so the answer goes only to the requester.
            Assert.Equal(new byte[] { 2, 2 }, lateReceived);
            Assert.Equal(new byte[] { 1, 2 }, earlyReceived);
            host.Shutdown();
            game.Frames();
            host.StartHost();
            game.Frames();
            NetworkManager next = new NetworkManager();
            List<byte> nextReceived = Receive(next);
            next.StartClient(host);

            // After a restart, a new client gets the current state exactly once.
            Assert.Equal(new byte[] { 2 }, nextReceived);
            host.Shutdown();
        }

        [Fact]
        public void ClientAsksEveryThreeSecondsUntilTheHostsStateArrivesAndDropsBadStates()
        {
            Game game = new Game();
            game.Seat();
            NetworkManager host = new NetworkManager();
            host.StartHost();
            int requests = 0;
            host.CustomMessagingManager.RegisterNamedMessageHandler(RequestMessage, (sender, reader) => requests++);
            NetworkManager client = new NetworkManager();
            client.SetSingleton();
            client.StartClient(host);
            NetworkManager otherClient = new NetworkManager();
            otherClient.StartClient(host);

            game.Frames();
            EngineLoop.Frame(2.9f);

            // At 2.9 seconds only the connect-time request has gone out, and the row stays NONE
            // until a state arrives.
            Assert.Equal(1, requests);
            Assert.Equal("NONE", game.Row("Warranty"));

            // Passing the three-second mark sends the second request, and after the host's answer,
            // five more seconds send none.
            EngineLoop.Frame(0.2f);
            Send(host, StateMessage, client.LocalClientId, 2);
            EngineLoop.Frame(5f);

            Assert.Equal(2, requests);
            Assert.Equal("USED", game.Row("Warranty"));

            // A state from a non-host sender and the unknown value 3 are both dropped, and the
            // client's own ticket is ignored while the host's state holds.
            Send(otherClient, StateMessage, client.LocalClientId, 1);
            Send(host, StateMessage, client.LocalClientId, 3);
            game.Terminal.hasWarrantyTicket = true;
            game.Frames();

            Assert.Equal("USED", game.Row("Warranty"));

            client.Shutdown();
            game.Frames();

            // Once the client shuts down, the row falls back to the local terminal.
            Assert.Equal("ACTIVE", game.Row("Warranty"));
            host.Shutdown();
        }
    }
}
