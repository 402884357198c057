/*
 * Gathers per-frame status for the cruiser the local player is riding or standing on, turns it
 * into short display strings, and keeps a warranty state in step between host and clients. Update
 * picks the vehicle, smooths its speed, converts units and watches the terminal for a warranty
 * ticket. The Get methods read CurrentVehicle, so they show whichever vehicle the last Update
 * chose. TickWarrantySync runs the network side: the host derives a state of 0 (none), 1 (active)
 * or 2 (used), broadcasts it whenever it changes and answers requests, while a client asks for it
 * every 3 seconds until a value arrives. All of this state is static and shared by both paths.
 */
using System.Reflection;
using GameNetcodeStuff;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace CruiserStatus
{
    public static class CruiserInfoSystem
    {
        /// <summary>
        /// Null when the player is neither seated in nor standing on a live cruiser; every Get
        /// method then returns its empty text.
        /// </summary>
        public static VehicleController CurrentVehicle { get; private set; }
        /// <summary>
        /// Already converted to the configured unit; SpeedUnit names that unit.
        /// </summary>
        public static float DisplayedSpeed { get; private set; }
        public static string SpeedUnit { get; private set; } = "km/h";

        /// <summary>
        /// Smoothed speed in km/h before unit conversion. It is reset to 0 whenever the chosen
        /// vehicle changes, so smoothing never blends the speeds of two vehicles.
        /// </summary>
        private static float speedValue;
        /// <summary>
        /// Cached terminal. Unity's null check treats a destroyed object as null, so after a scene
        /// change the terminal is searched for again.
        /// </summary>
        private static Terminal terminal;
        /// <summary>
        /// Set once the terminal has been seen holding a ticket. No method here sets it back to
        /// false, so a ticket that later disappears reads as used (state 2).
        /// </summary>
        private static bool warrantyTicketObserved;
        /// <summary>
        /// Manager whose handlers are currently registered; when the singleton changes, everything
        /// is reset and registered again.
        /// </summary>
        private static NetworkManager warrantyNetworkManager;
        private static bool warrantyMessageHandlersRegistered;
        /// <summary>
        /// Unscaled time before which a client will not send another request; 0 means the first
        /// request goes out at once.
        /// </summary>
        private static float nextWarrantyRequestTime;
        /// <summary>
        /// Last state received from the host, or -1 when none has arrived yet; on the host it
        /// mirrors the local state.
        /// </summary>
        private static int syncedWarrantyState = -1;
        /// <summary>
        /// Last state the host broadcast; starting at -1 makes the host's first tick always
        /// broadcast.
        /// </summary>
        private static int lastHostWarrantyState = -1;

        /// <summary>
        /// Both peers must register under these exact names. The state message carries one byte and
        /// the request message carries none.
        /// </summary>
        private const string WarrantyStateMessage =
            "lanvarix.cruiserstatus.warranty.state";

        private const string WarrantyRequestMessage =
            "lanvarix.cruiserstatus.warranty.request";

        /// <summary>
        /// Looked up once, including non-public fields. It stays null if the field does not exist,
        /// and turbo then reads as 0.
        /// </summary>
        private static readonly FieldInfo TurboBoostsField =
            typeof(
                VehicleController
            ).GetField(
                "turboBoosts",
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic
            );

        /// <summary>
        /// Meant to run once per frame with the local player. It chooses the vehicle, updates the
        /// smoothed speed, converts units and refreshes the terminal and ticket flag. For example,
        /// a smoothed 50 km/h shows as about 31.07 when miles per hour is configured.
        /// </summary>
        public static void Update(
            PlayerControllerB localPlayer
        )
        {
            VehicleController vehicle =
                FindCurrentCruiser(localPlayer);

            if (vehicle != CurrentVehicle)
            {
                CurrentVehicle = vehicle;
                speedValue = 0f;
            }

            if (CurrentVehicle == null)
            {
                DisplayedSpeed = 0f;
            }
            else
            {
                UpdateSpeed(CurrentVehicle);
            }

            // If the config entry has not been bound yet, km/h is used.
            bool useMph =
                CruiserStatusConfig.UseMph != null &&
                CruiserStatusConfig.UseMph.Value;

            DisplayedSpeed =
                speedValue *
                (useMph ? 0.6213712f : 1f);

            SpeedUnit = useMph ? "mph" : "km/h";

            if (terminal == null)
            {
                terminal =
                    Object.FindObjectOfType<Terminal>();
            }

            // The ticket flag is latched on every frame the ticket is present, so the later change
            // to USED is caught even when no warranty text is being read.
            if (terminal != null
                && terminal.hasWarrantyTicket)
            {
                warrantyTicketObserved = true;
            }
        }

        /// <summary>
        /// Called every frame from the HUD update before the enabled check, so a host keeps serving
        /// warranty state even when the dashboard is turned off.
        /// </summary>
        public static void TickWarrantySync()
        {
            if (terminal == null)
                terminal = Object.FindObjectOfType<Terminal>();

            UpdateWarrantySynchronization();
        }

        /// <summary>
        /// Works in two passes. The first returns the first active vehicle that lists this player
        /// as driver or passenger, or that flags the local player as seated. Failing that, a
        /// downward ray from just above the player returns a vehicle the player stands on.
        /// Destroyed vehicles are skipped in both passes, and a null player or an empty scene gives
        /// null.
        /// </summary>
        private static VehicleController FindCurrentCruiser(
            PlayerControllerB player
        )
        {
            if (player == null)
            {
                return null;
            }

            // FindObjectsOfType returns only active objects, so the second pass checks its hits
            // against this list to reject vehicles on inactive objects.
            VehicleController[] vehicles =
                Object.FindObjectsOfType<
                    VehicleController
                >();

            if (vehicles == null || vehicles.Length == 0)
            {
                return null;
            }

            foreach (VehicleController candidate in vehicles)
            {
                if (candidate == null ||
                    candidate.carDestroyed)
                {
                    continue;
                }

                if (candidate.localPlayerInControl ||
                    candidate.localPlayerInPassengerSeat ||
                    candidate.currentDriver == player ||
                    candidate.currentPassenger == player)
                {
                    return candidate;
                }
            }

            // The ray starts 0.25 above the player's position and reaches 3 units down, so it
            // finds surfaces down to about 2.75 below the feet.
            Vector3 origin =
                player.transform.position +
                (Vector3.up * 0.25f);

            // The mask ~4 clears bit 2, so colliders on layer 2 are not hit, and triggers are
            // ignored. RaycastAll returns hits in no set order, so the first matching vehicle in
            // the array wins, not necessarily the nearest.
            RaycastHit[] hits =
                Physics.RaycastAll(
                    origin,
                    Vector3.down,
                    3f,
                    ~4,
                    QueryTriggerInteraction.Ignore
                );

            if (hits == null)
            {
                return null;
            }

            foreach (RaycastHit hit in hits)
            {
                Collider hitCollider = hit.collider;

                if (hitCollider == null)
                {
                    continue;
                }

                // The player's own colliders lie on the ray, so they are skipped.
                if (hitCollider.GetComponentInParent<
                        PlayerControllerB
                    >() == player)
                {
                    continue;
                }

                VehicleController candidate =
                    hitCollider.GetComponentInParent<
                        VehicleController
                    >();

                if (candidate == null ||
                    candidate.carDestroyed)
                {
                    continue;
                }

                for (int index = 0; index < vehicles.Length; index++)
                {
                    if (vehicles[index] == candidate)
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the rigidbody's speed, doubles it, and moves speedValue 35% of the way toward it
        /// on each call. Starting from 0 with a raw value of 20, successive calls give 7, then
        /// 11.55, then about 14.5. An attached, destroyed or body-less vehicle drops straight to 0
        /// with no easing.
        /// </summary>
        private static void UpdateSpeed(
            VehicleController vehicle
        )
        {
            if (vehicle == null ||
                vehicle.carDestroyed ||
                vehicle.magnetedToShip ||
                vehicle.mainRigidbody == null)
            {
                speedValue = 0f;
                return;
            }

            Vector3 velocity =
                vehicle.mainRigidbody.velocity;

            float currentSpeed =
                velocity.magnitude * 2f;

            // A NaN fed into the Lerp would stay in speedValue on every later call, so invalid
            // values become 0 first.
            if (float.IsNaN(currentSpeed) ||
                float.IsInfinity(currentSpeed) ||
                currentSpeed < 0f)
            {
                currentSpeed = 0f;
            }

            speedValue = Mathf.Lerp(
                speedValue,
                currentSpeed,
                0.35f
            );
        }

        public static string GetIgnition()
        {
            if (CurrentVehicle != null &&
                CurrentVehicle.ignitionStarted)
                return "ON";

            return "OFF";
        }

        public static string GetAttached()
        {
            if (CurrentVehicle != null &&
                CurrentVehicle.magnetedToShip)
                return "YES";

            return "NO";
        }

        /// <summary>
        /// Negative hit points show as 0: a carHP of -3 with a baseCarHP of 30 gives "0 / 30".
        /// </summary>
        public static string GetHealth()
        {
            if (CurrentVehicle == null)
                return "0 / 0";

            return
                Mathf.Max(0, CurrentVehicle.carHP) +
                " / " +
                Mathf.Max(0, CurrentVehicle.baseCarHP);
        }

        /// <summary>
        /// The raw boost count is clamped to 0..5, so a reading of 7 shows "5 / 5" and a failed
        /// read shows "0 / 5".
        /// </summary>
        public static string GetTurbo()
        {
            int boosts =
                Mathf.Clamp(
                    ReadTurboBoosts(CurrentVehicle),
                    0,
                    5
                );
            return boosts + " / 5";
        }

        /// <summary>
        /// No vehicle, or any gear other than Park, Reverse and Drive, reads as UNKNOWN.
        /// </summary>
        public static string GetGear()
        {
            if (CurrentVehicle == null)
                return "UNKNOWN";

            switch (CurrentVehicle.gear)
            {
                case CarGearShift.Park: return "P";
                case CarGearShift.Reverse: return "R";
                case CarGearShift.Drive: return "D";
            }

            return "UNKNOWN";
        }

        /// <summary>
        /// For each seat, the seated player's name is used if that player is controlled and alive.
        /// Otherwise the local player's name is used when the vehicle flags the local player in
        /// that seat, and otherwise a NO text. An empty username falls back to DRIVER or PASSENGER,
        /// giving for example "DRIVER / NO PASSENGER".
        /// </summary>
        public static string GetSeat()
        {
            if (CurrentVehicle == null)
                return "NO DRIVER / NO PASSENGER";

            PlayerControllerB localPlayer =
                GameNetworkManager.Instance?.localPlayerController;

            string driver;
            string passenger;

            if (IsOccupied(CurrentVehicle.currentDriver))
            {
                driver = SafePlayerName(
                    CurrentVehicle.currentDriver,
                    "DRIVER"
                );
            }
            else if (
                CurrentVehicle.localPlayerInControl &&
                localPlayer != null
            )
            {
                driver = SafePlayerName(
                    localPlayer,
                    "DRIVER"
                );
            }
            else
            {
                driver = "NO DRIVER";
            }

            if (IsOccupied(CurrentVehicle.currentPassenger))
            {
                passenger = SafePlayerName(
                    CurrentVehicle.currentPassenger,
                    "PASSENGER"
                );
            }
            else if (
                CurrentVehicle.localPlayerInPassengerSeat &&
                localPlayer != null
            )
            {
                passenger = SafePlayerName(
                    localPlayer,
                    "PASSENGER"
                );
            }
            else
            {
                passenger = "NO PASSENGER";
            }

            return
                driver +
                " / " +
                passenger;
        }

        /// <summary>
        /// OCCUPIED when any live, controlled player who is not seated stands on the current
        /// vehicle.
        /// </summary>
        public static string GetCargo()
        {
            if (HasCargoRider(CurrentVehicle, StartOfRound.Instance))
                return "OCCUPIED";

            return "NO RIDER";
        }

        public static string GetRear()
        {
            if (CurrentVehicle != null &&
                CurrentVehicle.backDoorOpen)
                return "OPEN";

            return "CLOSED";
        }

        /// <summary>
        /// The host's state is shown only on a listening peer that is not the server and has
        /// already received a value. The host, an offline game and a client still waiting all show
        /// the locally derived state.
        /// </summary>
        public static string GetWarranty()
        {
            NetworkManager networkManager =
                NetworkManager.Singleton;

            if (networkManager != null &&
                networkManager.IsListening &&
                !networkManager.IsServer &&
                syncedWarrantyState >= 0)
            {
                return WarrantyStateToText(
                    syncedWarrantyState
                );
            }

            return WarrantyStateToText(
                GetLocalWarrantyState()
            );
        }

        /// <summary>
        /// Returns 1 while the terminal holds a ticket, 2 once a ticket has been seen and is gone,
        /// and 0 otherwise; it also latches the observed flag.
        /// </summary>
        private static int GetLocalWarrantyState()
        {
            if (terminal != null &&
                terminal.hasWarrantyTicket)
            {
                warrantyTicketObserved = true;
                return 1;
            }

            return warrantyTicketObserved ? 2 : 0;
        }

        /// <summary>
        /// Any other value, including -1, reads as NONE.
        /// </summary>
        private static string WarrantyStateToText(int state)
        {
            switch (state)
            {
                case 1:
                    return "ACTIVE";

                case 2:
                    return "USED";
            }

            return "NONE";
        }

        /// <summary>
        /// With no listening manager, all sync state is reset. A new manager instance is reset and
        /// then registered. The host recomputes its state every tick but broadcasts only on a
        /// change. A client still without a value sends a request at most every 3 seconds of
        /// unscaled time, and only once connected.
        /// </summary>
        private static void UpdateWarrantySynchronization()
        {
            NetworkManager networkManager =
                NetworkManager.Singleton;

            if (networkManager == null || !networkManager.IsListening)
            {
                ResetWarrantyNetworkState();
                return;
            }

            if (warrantyNetworkManager != networkManager)
            {
                ResetWarrantyNetworkState();
                warrantyNetworkManager = networkManager;
            }

            RegisterWarrantyMessageHandlers(networkManager);

            if (networkManager.IsServer)
            {
                int state = GetLocalWarrantyState();
                syncedWarrantyState = state;

                if (state != lastHostWarrantyState)
                {
                    lastHostWarrantyState = state;
                    SendWarrantyStateToAll(
                        networkManager,
                        state
                    );
                }
            }
            else if (syncedWarrantyState < 0 &&
                     Time.unscaledTime >=
                         nextWarrantyRequestTime)
            {
                // Returning before setting the timer leaves the request due, so it goes out on the
                // first tick after the connection completes.
                if (!networkManager.IsConnectedClient)
                    return;

                nextWarrantyRequestTime =
                    Time.unscaledTime + 3f;

                SendWarrantyRequest(networkManager);
            }
        }

        /// <summary>
        /// Registers at most once per manager. The state handler goes on every peer. The request
        /// handler and connect callback are added only if this peer is the server at the moment of
        /// registration.
        /// </summary>
        private static void RegisterWarrantyMessageHandlers(
            NetworkManager networkManager
        )
        {
            if (warrantyMessageHandlersRegistered ||
                networkManager == null ||
                networkManager.CustomMessagingManager ==
                    null)
            {
                return;
            }

            networkManager.CustomMessagingManager
                .RegisterNamedMessageHandler(
                    WarrantyStateMessage,
                    OnWarrantyStateMessage
                );

            if (networkManager.IsServer)
            {
                networkManager.CustomMessagingManager
                    .RegisterNamedMessageHandler(
                        WarrantyRequestMessage,
                        OnWarrantyRequestMessage
                    );

                networkManager.OnClientConnectedCallback +=
                    OnWarrantyClientConnected;
            }

            warrantyMessageHandlersRegistered = true;
        }

        /// <summary>
        /// Accepted only on clients, and only from the server. Bytes above 2 are dropped and the
        /// previous value is kept.
        /// </summary>
        private static void OnWarrantyStateMessage(
            ulong senderClientId,
            FastBufferReader reader
        )
        {
            NetworkManager networkManager =
                NetworkManager.Singleton;

            if (networkManager == null ||
                networkManager.IsServer ||
                senderClientId != NetworkManager.ServerClientId)
            {
                return;
            }

            // ReadValueSafe checks that a byte is available before reading it.
            reader.ReadValueSafe(out byte state);

            if (state > 2)
                return;

            syncedWarrantyState = state;
        }

        /// <summary>
        /// Replies only to the sender with the host's current state and refreshes the host's own
        /// synced copy.
        /// </summary>
        private static void OnWarrantyRequestMessage(
            ulong senderClientId,
            FastBufferReader reader
        )
        {
            NetworkManager networkManager =
                NetworkManager.Singleton;

            if (networkManager == null ||
                !networkManager.IsServer)
            {
                return;
            }

            int state = GetLocalWarrantyState();
            syncedWarrantyState = state;

            SendWarrantyState(
                networkManager,
                senderClientId,
                state
            );
        }

        /// <summary>
        /// Pushes the current state to each newly connected client so it need not wait for its own
        /// request. The server's own client id is skipped.
        /// </summary>
        private static void OnWarrantyClientConnected(
            ulong clientId
        )
        {
            NetworkManager networkManager =
                NetworkManager.Singleton;

            if (networkManager == null ||
                !networkManager.IsServer)
            {
                return;
            }

            if (clientId == NetworkManager.ServerClientId)
            {
                return;
            }

            SendWarrantyState(
                networkManager,
                clientId,
                GetLocalWarrantyState()
            );
        }

        /// <summary>
        /// The request has no payload; the message name alone asks the server for the state.
        /// </summary>
        private static void SendWarrantyRequest(
            NetworkManager networkManager
        )
        {
            if (networkManager == null ||
                networkManager.CustomMessagingManager ==
                    null)
            {
                return;
            }

            using (FastBufferWriter writer =
                new FastBufferWriter(
                    sizeof(byte),
                    Allocator.Temp
                ))
            {
                networkManager.CustomMessagingManager
                    .SendNamedMessage(
                        WarrantyRequestMessage,
                        NetworkManager.ServerClientId,
                        writer,
                        NetworkDelivery.ReliableSequenced
                    );
            }
        }

        /// <summary>
        /// Sends to every client in ordered, reliable delivery, so a later state cannot overtake an
        /// earlier one.
        /// </summary>
        private static void SendWarrantyStateToAll(
            NetworkManager networkManager,
            int state
        )
        {
            if (networkManager == null ||
                networkManager.CustomMessagingManager ==
                    null)
            {
                return;
            }

            // Clamping before the byte cast keeps the value inside 0..2; for example, -1 sends 0
            // instead of wrapping to 255.
            byte value = (byte)Mathf.Clamp(state, 0, 2);

            using (FastBufferWriter writer =
                new FastBufferWriter(
                    sizeof(byte),
                    Allocator.Temp
                ))
            {
                writer.WriteValueSafe(value);

                networkManager.CustomMessagingManager
                    .SendNamedMessageToAll(
                        WarrantyStateMessage,
                        writer,
                        NetworkDelivery.ReliableSequenced
                    );
            }
        }

        /// <summary>
        /// Same one-byte encoding and delivery as the broadcast, sent to one client.
        /// </summary>
        private static void SendWarrantyState(
            NetworkManager networkManager,
            ulong clientId,
            int state
        )
        {
            if (networkManager == null ||
                networkManager.CustomMessagingManager ==
                    null)
            {
                return;
            }

            byte value = (byte)Mathf.Clamp(state, 0, 2);

            using (FastBufferWriter writer =
                new FastBufferWriter(
                    sizeof(byte),
                    Allocator.Temp
                ))
            {
                writer.WriteValueSafe(value);

                networkManager.CustomMessagingManager
                    .SendNamedMessage(
                        WarrantyStateMessage,
                        clientId,
                        writer,
                        NetworkDelivery.ReliableSequenced
                    );
            }
        }

        /// <summary>
        /// Removes handlers only if they were registered on the remembered manager. It then returns
        /// every sync field to its starting value, so the next session begins with an immediate
        /// client request or an initial host broadcast. The ticket flag is left unchanged.
        /// </summary>
        private static void ResetWarrantyNetworkState()
        {
            if (warrantyNetworkManager != null &&
                warrantyMessageHandlersRegistered)
            {
                try
                {
                    if (warrantyNetworkManager.CustomMessagingManager
                        != null)
                    {
                        warrantyNetworkManager.CustomMessagingManager
                            .UnregisterNamedMessageHandler(
                                WarrantyStateMessage
                            );

                        // Not gated on IsServer: a host that has shut down has already cleared it,
                        // and removing what a client never registered does nothing.
                        warrantyNetworkManager.CustomMessagingManager
                            .UnregisterNamedMessageHandler(
                                WarrantyRequestMessage
                            );
                    }

                    warrantyNetworkManager.OnClientConnectedCallback -=
                        OnWarrantyClientConnected;
                }
                catch
                {
                    // Network handlers can already be gone during disconnect.
                }
            }

            warrantyNetworkManager = null;
            warrantyMessageHandlersRegistered = false;
            nextWarrantyRequestTime = 0f;
            syncedWarrantyState = -1;
            lastHostWarrantyState = -1;
        }

        /// <summary>
        /// Returns 0 when there is no vehicle, the field is missing, the value is not an int, or
        /// the read throws.
        /// </summary>
        private static int ReadTurboBoosts(
            VehicleController vehicle
        )
        {
            if (vehicle == null || TurboBoostsField == null)
            {
                return 0;
            }

            try
            {
                object value =
                    TurboBoostsField.GetValue(vehicle);

                if (value is int turboBoosts)
                {
                    return turboBoosts;
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// A seat counts as occupied only by a player who is controlled and not dead; the seat
        /// texts and the cargo check both use this.
        /// </summary>
        private static bool IsOccupied(
            PlayerControllerB player
        )
        {
            return player != null &&
                   player.isPlayerControlled &&
                   !player.isPlayerDead;
        }

        private static string SafePlayerName(
            PlayerControllerB player,
            string fallback)
        {
            if (player == null ||
                string.IsNullOrEmpty(
                    player.playerUsername
                ))
            {
                return fallback;
            }

            return player.playerUsername;
        }

        /// <summary>
        /// The seat check covers both the vehicle's seat fields and the local player's seat flags,
        /// so a seated local player is never counted as cargo.
        /// </summary>
        private static bool HasCargoRider(
            VehicleController vehicle,
            StartOfRound round
        )
        {
            if (vehicle == null ||
                round == null ||
                round.allPlayerScripts == null)
            {
                return false;
            }

            PlayerControllerB localPlayer =
                GameNetworkManager.Instance?.localPlayerController;

            foreach (PlayerControllerB player in
                     round.allPlayerScripts)
            {
                if (!IsOccupied(player))
                {
                    continue;
                }

                bool seated =
                    player == vehicle.currentDriver ||
                    (
                        player == localPlayer &&
                        vehicle.localPlayerInControl
                    ) ||
                    player == vehicle.currentPassenger ||
                    (
                        player == localPlayer &&
                        vehicle.localPlayerInPassengerSeat
                    );

                if (seated)
                {
                    continue;
                }

                if (StandingOn(
                        player,
                        vehicle
                    ))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts the same downward ray as the vehicle search, but matches only the given vehicle,
        /// so hit order does not matter here.
        /// </summary>
        private static bool StandingOn(
            PlayerControllerB player,
            VehicleController vehicle
        )
        {
            if (player == null ||
                vehicle == null ||
                vehicle.carDestroyed)
            {
                return false;
            }

            Vector3 origin =
                player.transform.position +
                (Vector3.up * 0.25f);

            RaycastHit[] hits =
                Physics.RaycastAll(
                    origin,
                    Vector3.down,
                    3f,
                    ~4,
                    QueryTriggerInteraction.Ignore
                );

            if (hits == null)
            {
                return false;
            }

            foreach (RaycastHit hit in hits)
            {
                Collider hitCollider = hit.collider;

                if (hitCollider == null)
                {
                    continue;
                }

                if (hitCollider
                        .GetComponentInParent<
                            PlayerControllerB
                        >() == player)
                {
                    continue;
                }

                VehicleController candidate =
                    hitCollider.GetComponentInParent<
                        VehicleController
                    >();

                if (candidate == vehicle)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
