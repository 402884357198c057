// Stand-in for the game's own classes that CruiserStatus reads: plain holders of the fields it
// reads, which the host's part sets. HUDManager's private Start and Update are what the plug-in
// patches; DisplayTip records and prints each tip.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    /// <summary>
    /// Every tip shown, as "title: message".
    /// </summary>
    public static readonly List<string> Tips = new List<string>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        Tips.Add(headerText + ": " + bodyText);
        Console.WriteLine("[Tip] " + headerText + ": " + bodyText);
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;

    private void Awake()
    {
        Instance = this;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;

    public PlayerControllerB[] allPlayerScripts;

    private void Awake()
    {
        Instance = this;
    }
}

public class Terminal : MonoBehaviour
{
    public bool hasWarrantyTicket;
}

public enum CarGearShift
{
    Park,
    Reverse,
    Drive
}

public class VehicleController : MonoBehaviour
{
    public bool carDestroyed;
    public bool localPlayerInControl;
    public bool localPlayerInPassengerSeat;
    public PlayerControllerB currentDriver;
    public PlayerControllerB currentPassenger;
    public bool magnetedToShip;
    public Rigidbody mainRigidbody;
    public bool ignitionStarted;
    public int carHP;
    public int baseCarHP;
    public CarGearShift gear;
    public bool backDoorOpen;

    /// <summary>
    /// Private in the game, which is why the plug-in reads it by reflection.
    /// </summary>
#pragma warning disable CS0169
    private int turboBoosts;
#pragma warning restore CS0169
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public string playerUsername;
        public bool isPlayerControlled;
        public bool isPlayerDead;
    }
}
