using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CruiserStatus.Tests
{
    /// <summary>
    /// A fresh game start for each test: the last test's objects are destroyed, its patches removed
    /// and the plug-in's static fields set back as a new process has them; then the plug-in is
    /// loaded as BepInEx loads it, over a config file holding savedConfig, into a scene with a HUD,
    /// a terminal, the local player at (20, 0, 0) and one vehicle at the origin that nobody rides.
    /// </summary>
    internal sealed class Game
    {
        /// <summary>
        /// The plug-in's writable static fields as they stand before its first load.
        /// </summary>
        private static readonly (FieldInfo field, object value)[] FreshStatics =
            typeof(CruiserStatusPlugin).Assembly.GetTypes()
                .SelectMany(type =>
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    return type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                })
                .Where(field => !field.IsInitOnly && !field.IsLiteral)
                .Select(field => (field, field.GetValue(null)))
                .ToArray();

        public readonly StringWriter Log = new StringWriter();
        public readonly string ConfigPath;
        public PlayerControllerB Player;
        public VehicleController Cruiser;
        public Terminal Terminal;

        public Game(string savedConfig = "")
        {
            EngineLoop.DestroyAll();
            new Harmony("tests").UnpatchAll("lanvarix.cruiserstatus");

            foreach ((FieldInfo field, object value) in FreshStatics)
            {
                field.SetValue(null, value);
            }

            HUDManager.Tips.Clear();
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            ConfigPath = Path.Combine(Paths.ConfigPath, "lanvarix.cruiserstatus.cfg");
            File.WriteAllText(ConfigPath, savedConfig);
            Console.SetOut(Log);

            Chainloader.Load<CruiserStatusPlugin>();
            BuildScene();
        }

        public string Saved => File.ReadAllText(ConfigPath);

        public Rect Box => GUI.Drawn.Single(item => item.kind == "Box").rect;

        /// <summary>
        /// The value drawn in the named row this frame, or null when the dashboard is not drawn.
        /// </summary>
        public string Row(string name)
        {
            return GUI.Drawn
                .Where(item => item.text.StartsWith(name + ": "))
                .Select(item => item.text.Substring(name.Length + 2))
                .SingleOrDefault();
        }

        public void BuildScene()
        {
            new GameObject("HUD").AddComponent<HUDManager>();
            Terminal = new GameObject("Terminal").AddComponent<Terminal>();
            Player = AddPlayer("Local", new Vector3(20f, 0f, 0f));
            new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Player;
            new GameObject("StartOfRound").AddComponent<StartOfRound>().allPlayerScripts = new[] { Player };

            Cruiser = new GameObject("Cruiser").AddComponent<VehicleController>();
            Cruiser.gameObject.AddComponent<BoxCollider>().size = new Vector3(3f, 2f, 6f);
            Cruiser.mainRigidbody = Cruiser.gameObject.AddComponent<Rigidbody>();
            Cruiser.baseCarHP = 30;
            Cruiser.carHP = 30;
        }

        /// <summary>
        /// A living, controlled player, counted in StartOfRound's players.
        /// </summary>
        public PlayerControllerB AddPlayer(string username, Vector3 feet)
        {
            PlayerControllerB player = new GameObject(username).AddComponent<PlayerControllerB>();
            player.playerUsername = username;
            player.isPlayerControlled = true;
            player.transform.position = feet;

            StartOfRound round = StartOfRound.Instance;

            if (round != null)
            {
                round.allPlayerScripts = round.allPlayerScripts.Append(player).ToArray();
            }

            return player;
        }

        public void Seat()
        {
            Cruiser.localPlayerInControl = true;
            Cruiser.currentDriver = Player;
        }

        /// <summary>
        /// Puts the player's feet on the vehicle's roof, one metre above its centre.
        /// </summary>
        public static void StandOn(PlayerControllerB player)
        {
            player.transform.position = new Vector3(0f, 1f, 0f);
        }

        /// <summary>
        /// The game keeps the count private, so it is set the way the plug-in reads it.
        /// </summary>
        public void SetTurboBoosts(int boosts)
        {
            typeof(VehicleController)
                .GetField("turboBoosts", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(Cruiser, boosts);
        }

        public void Frames(int count = 1)
        {
            for (int frame = 0; frame < count; frame++)
            {
                EngineLoop.Frame();
            }
        }

        public void Press(Key key)
        {
            Keyboard.current.Press(key);
            Frames();
        }
    }
}
