/*
 * Plays the game's part around the CruiserStatus plug-in: it points the config folder at the
 * program's own directory and loads the plug-in. It then builds a HUD, a terminal holding a
 * warranty ticket, and a named local player registered with GameNetworkManager and StartOfRound.
 * That player drives a running, slightly damaged vehicle. After ten frames it prints every box and
 * label the last OnGUI pass drew, then presses the dashboard key and reports how many items the
 * following frame draws.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using CruiserStatus;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CruiserStatusExample
{
    /// <summary>
    /// The host's part, as BepInEx inside the game would do it: loads the plug-in, builds a scene
    /// with a HUD, a local player and a vehicle, and runs the game's frames.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // This must come before Load, because the BaseUnityPlugin constructor reads
            // Paths.ConfigPath to place the plug-in's config file.
            Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
            Chainloader.Load<CruiserStatusPlugin>();

            new GameObject("HUD").AddComponent<HUDManager>();
            new GameObject("Terminal").AddComponent<Terminal>().hasWarrantyTicket = true;

            PlayerControllerB player =
                new GameObject("Player").AddComponent<PlayerControllerB>();
            player.playerUsername = "Rider";
            player.isPlayerControlled = true;

            new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>()
                .localPlayerController = player;
            new GameObject("StartOfRound").AddComponent<StartOfRound>()
                .allPlayerScripts = new[] { player };

            VehicleController cruiser =
                new GameObject("Cruiser").AddComponent<VehicleController>();
            cruiser.mainRigidbody = cruiser.gameObject.AddComponent<Rigidbody>();
            // Speed (12, 0, 16) has a magnitude of 20 m/s, which is 72 km/h.
            cruiser.mainRigidbody.velocity = new Vector3(12f, 0f, 16f);
            cruiser.ignitionStarted = true;
            cruiser.carHP = 27;
            cruiser.baseCarHP = 30;
            cruiser.gear = CarGearShift.Drive;
            cruiser.localPlayerInControl = true;
            cruiser.currentDriver = player;

            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.Frame();
            }

            // GUI.Drawn holds only what the most recent frame drew, because each frame clears it
            // before OnGUI runs.
            foreach ((string kind, Rect rect, string text, int _) in GUI.Drawn)
            {
                Console.WriteLine(kind == "Box" ? "[" + text + "] at " + rect : "  " + text);
            }

            // F5 is the default Dashboard Key that the plug-in writes to its config.
            Keyboard.current.Press(Key.F5);
            EngineLoop.Frame();
            Console.WriteLine("Drawn after the dashboard key: " + GUI.Drawn.Count + " items.");
        }
    }
}
