/*
 * Tracks the cruiser the local player is seated in or standing on, and turns its state into short
 * display strings. Update is called once per HUD frame. It picks the current vehicle, restarts the
 * speed smoothing when that vehicle changes, converts the smoothed speed to the configured unit,
 * and caches the terminal to watch the warranty ticket. The Get methods read the cached
 * CurrentVehicle, terminal and flag, so they reflect the last Update call. Seat and cargo text
 * also read GameNetworkManager and StartOfRound directly.
 */
using System;
using System.Reflection;
using GameNetcodeStuff;
using UnityEngine;

public static class CruiserInfoSystem
{
    /// <summary>
    /// Null when the local player is neither seated in nor standing on a live cruiser; every Get
    /// method checks for this.
    /// </summary>
    public static VehicleController CurrentVehicle { get; private set; }
    /// <summary>
    /// Already converted to SpeedUnit, and zero when there is no current vehicle.
    /// </summary>
    public static float DisplayedSpeed { get; private set; }
    public static string SpeedUnit { get; private set; } = "km/h";

    /// <summary>
    /// Smoothed speed in the base unit, carried between frames by UpdateSpeed. It is cleared on a
    /// vehicle change so a new cruiser does not inherit the old reading.
    /// </summary>
    private static float speedValue;
    private static Terminal terminal;
    /// <summary>
    /// Stays true once the terminal has shown a ticket, and nothing here clears it; this is how
    /// GetWarranty tells USED from NONE.
    /// </summary>
    private static bool warrantyTicketObserved;
    /// <summary>
    /// Read by reflection, so if the field is missing this is null and ReadTurboBoosts returns 0
    /// instead of throwing.
    /// </summary>
    private static readonly FieldInfo TurboBoostsField = typeof(VehicleController).GetField(
        "turboBoosts",
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
    );

    public static void Update(PlayerControllerB localPlayer)
    {
        VehicleController vehicle = FindCurrentCruiser(localPlayer);

        // Comparing before assigning lets a switch between cruisers, or to no cruiser, restart the
        // smoothing at zero.
        if (vehicle != CurrentVehicle)
        {
            CurrentVehicle = vehicle;
            speedValue = 0f;
        }

        if (CurrentVehicle == null)
        {
            DisplayedSpeed = 0f;
            return;
        }

        UpdateSpeed(CurrentVehicle);

        // UseMph is null before CruiserStatusConfig.Init has run, and km/h is used then. 0.6213712
        // converts km to miles, so a smoothed 50 becomes about 31.07 mph.
        bool useMph = CruiserStatusConfig.UseMph != null && CruiserStatusConfig.UseMph.Value;
        DisplayedSpeed = speedValue * (useMph ? 0.6213712f : 1f);
        SpeedUnit = useMph ? "mph" : "km/h";

        // FindObjectOfType scans the scene, so the result is cached and only looked up again while
        // none has been found.
        if (terminal == null)
            terminal = UnityEngine.Object.FindObjectOfType<Terminal>();

        if (terminal != null && terminal.hasWarrantyTicket)
            warrantyTicketObserved = true;
    }

    /// <summary>
    /// Seat checks run first across every vehicle. Only if none matches is a 3-unit downward ray
    /// cast from just above the player's feet, to find a cruiser being stood on. Destroyed cars are
    /// skipped on both paths.
    /// </summary>
    private static VehicleController FindCurrentCruiser(PlayerControllerB player)
    {
        if (player == null)
            return null;

        VehicleController[] vehicles = UnityEngine.Object.FindObjectsOfType<VehicleController>();

        if (vehicles == null || vehicles.Length == 0)
            return null;

        foreach (VehicleController vehicle in vehicles)
        {
            if (vehicle == null || vehicle.carDestroyed)
                continue;

            // The local-seat flags cover the local player when currentDriver or currentPassenger
            // does not point to it.
            if (
                vehicle.localPlayerInControl ||
                vehicle.localPlayerInPassengerSeat ||
                vehicle.currentDriver == player ||
                vehicle.currentPassenger == player
            )
                return vehicle;
        }

        Vector3 rayOrigin = player.transform.position + Vector3.up * 0.25f;

        RaycastHit[] hits = Physics.RaycastAll(
            rayOrigin,
            Vector3.down,
            3.0f,
            -5,
            QueryTriggerInteraction.Ignore
        );

        if (hits == null)
            return null;

        foreach (RaycastHit hit in hits)
        {
            Collider collider = hit.collider;

            if (collider == null)
                continue;

            // The ray starts inside the player's own collider, so hits on the player are skipped.
            if (collider.GetComponentInParent<PlayerControllerB>() == player)
                continue;

            VehicleController vehicle = collider.GetComponentInParent<VehicleController>();

            if (vehicle == null || vehicle.carDestroyed)
                continue;

            // The hit vehicle must also be one of the scene vehicles found above before it is
            // returned.
            for (int i = 0; i < vehicles.Length; i++)
            {
                if (vehicles[i] == vehicle)
                    return vehicle;
            }
        }

        return null;
    }

    /// <summary>
    /// Speed stays at zero while the cruiser is attached to the ship, destroyed, or without a
    /// rigidbody.
    /// </summary>
    private static void UpdateSpeed(VehicleController vehicle)
    {
        if (vehicle == null || vehicle.carDestroyed || vehicle.magnetedToShip || vehicle.mainRigidbody == null)
        {
            speedValue = 0f;
            return;
        }

        Vector3 velocityVector = vehicle.mainRigidbody.velocity;
        // The raw rigidbody speed is scaled by 2 before smoothing.
        float speed = velocityVector.magnitude * 2f;

        if (float.IsNaN(speed) || float.IsInfinity(speed) || speed < 0f)
            speed = 0f;

        // Each call moves 35% of the way toward the new reading: from 0 toward 10 gives 3.5, then
        // 5.775, which damps frame-to-frame jitter.
        speedValue = Mathf.Lerp(speedValue, speed, 0.35f);
    }

    public static string GetIgnition()
    {
        return CurrentVehicle != null && CurrentVehicle.ignitionStarted ? "ON" : "OFF";
    }

    public static string GetAttached()
    {
        return CurrentVehicle != null && CurrentVehicle.magnetedToShip ? "YES" : "NO";
    }

    public static string GetHealth()
    {
        if (CurrentVehicle == null)
            return "0 / 0";

        // Negative hit points are shown as 0.
        int hp = Mathf.Max(0, CurrentVehicle.carHP);
        int maxHp = Mathf.Max(0, CurrentVehicle.baseCarHP);

        return hp + " / " + maxHp;
    }

    public static string GetTurbo()
    {
        int turbo = ReadTurboBoosts(CurrentVehicle);
        // Shown against a fixed maximum of 5, so a read of 7 shows "5 / 5" and a failed read shows
        // "0 / 5".
        return Mathf.Clamp(turbo, 0, 5) + " / 5";
    }

    public static string GetGear()
    {
        if (CurrentVehicle == null)
            return "UNKNOWN";

        switch (CurrentVehicle.gear)
        {
            case CarGearShift.Park:
                return "P";

            case CarGearShift.Reverse:
                return "R";

            case CarGearShift.Drive:
                return "D";

            default:
                return "UNKNOWN";
        }
    }

    /// <summary>
    /// A seat counts as taken by a living, player-controlled currentDriver or currentPassenger.
    /// Otherwise the local-seat flag names the local player. Names fall back to DRIVER or PASSENGER
    /// when empty.
    /// </summary>
    public static string GetSeat()
    {
        if (CurrentVehicle == null)
            return "NO DRIVER / NO PASSENGER";

        PlayerControllerB localPlayer =
            GameNetworkManager.Instance != null ?
            GameNetworkManager.Instance.localPlayerController :
            null;

        string driver =
            IsOccupied(CurrentVehicle.currentDriver) ?
            SafePlayerName(CurrentVehicle.currentDriver, "DRIVER") :
            (CurrentVehicle.localPlayerInControl && localPlayer != null ? SafePlayerName(localPlayer, "DRIVER") : "NO DRIVER");

        string passenger =
            IsOccupied(CurrentVehicle.currentPassenger) ?
            SafePlayerName(CurrentVehicle.currentPassenger, "PASSENGER") :
            (CurrentVehicle.localPlayerInPassengerSeat && localPlayer != null ? SafePlayerName(localPlayer, "PASSENGER") : "NO PASSENGER");

        return driver + " / " + passenger;
    }

    public static string GetCargo()
    {
        return HasCargoRider(CurrentVehicle, StartOfRound.Instance) ? "OCCUPIED" : "NO RIDER";
    }

    public static string GetRear()
    {
        return CurrentVehicle != null && CurrentVehicle.backDoorOpen ? "OPEN" : "CLOSED";
    }

    /// <summary>
    /// Also sets the observed flag, so calling this alone is enough to report USED later, once the
    /// ticket is gone.
    /// </summary>
    public static string GetWarranty()
    {
        if (terminal != null && terminal.hasWarrantyTicket)
        {
            warrantyTicketObserved = true;
            return "ACTIVE";
        }

        return warrantyTicketObserved ? "USED" : "NONE";
    }

    /// <summary>
    /// Any exception from the reflection read, or a non-int value, is swallowed and reported as 0.
    /// </summary>
    private static int ReadTurboBoosts(VehicleController vehicle)
    {
        if (vehicle == null || TurboBoostsField == null)
            return 0;

        try
        {
            object value = TurboBoostsField.GetValue(vehicle);

            if (value is int)
                return (int)value;
        }
        catch
        {
        }

        return 0;
    }

    private static bool IsOccupied(PlayerControllerB player)
    {
        return player != null && player.isPlayerControlled && !player.isPlayerDead;
    }

    private static string SafePlayerName(PlayerControllerB player, string fallback)
    {
        if (player == null || string.IsNullOrEmpty(player.playerUsername))
            return fallback;

        return player.playerUsername;
    }

    /// <summary>
    /// A cargo rider is any living, controlled player who is neither driver nor passenger and whose
    /// downward ray hits this vehicle. Seated players are excluded so the driver never counts as
    /// cargo.
    /// </summary>
    private static bool HasCargoRider(VehicleController vehicle, StartOfRound round)
    {
        if (vehicle == null || round == null || round.allPlayerScripts == null)
            return false;

        PlayerControllerB localPlayer =
            GameNetworkManager.Instance != null ?
            GameNetworkManager.Instance.localPlayerController :
            null;

        foreach (PlayerControllerB player in round.allPlayerScripts)
        {
            if (!IsOccupied(player))
                continue;

            bool isDriver =
                player == vehicle.currentDriver ||
                (player == localPlayer && vehicle.localPlayerInControl);

            bool isPassenger =
                player == vehicle.currentPassenger ||
                (player == localPlayer && vehicle.localPlayerInPassengerSeat);

            if (isDriver || isPassenger)
                continue;

            if (StandingOn(player, vehicle))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same ray as FindCurrentCruiser, but matches only the given vehicle and does not
    /// check the scene vehicle list.
    /// </summary>
    private static bool StandingOn(PlayerControllerB player, VehicleController vehicle)
    {
        if (player == null || vehicle == null || vehicle.carDestroyed)
            return false;

        Vector3 rayOrigin = player.transform.position + Vector3.up * 0.25f;

        RaycastHit[] hits = Physics.RaycastAll(
            rayOrigin,
            Vector3.down,
            3.0f,
            -5,
            QueryTriggerInteraction.Ignore
        );

        if (hits == null)
            return false;

        foreach (RaycastHit hit in hits)
        {
            Collider collider = hit.collider;

            if (collider == null)
                continue;

            if (collider.GetComponentInParent<PlayerControllerB>() == player)
                continue;

            VehicleController hitVehicle = collider.GetComponentInParent<VehicleController>();

            if (hitVehicle == vehicle)
                return true;
        }

        return false;
    }
}
