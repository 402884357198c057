/*
 * BepInEx entry point that publishes the logger and config file statically, binds settings,
 * applies every Harmony patch in this assembly and creates the persistent host.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

[BepInPlugin(pluginGuid, pluginName, pluginVersion)]
public class CruiserStatusPlugin : BaseUnityPlugin
{
    private const string pluginGuid = "lanvarix.cruiserstatus";
    private const string pluginName = "CruiserStatus";
    private const string pluginVersion = "1.0.0";

    internal static ManualLogSource Log;
    internal static ConfigFile ConfigFile;

    private Harmony harmony;

    private void Awake()
    {
        Log = Logger;
        ConfigFile = Config;

        Log.LogInfo(pluginName + " loaded.");

        // Settings are bound before PatchAll, so the HUD Update patch finds DashboardKey and
        // ResetPositionKey already set when it reads them.
        CruiserStatusConfig.Init(Config);

        harmony = new Harmony(pluginGuid);
        harmony.PatchAll();

        CruiserStatusHost.Create();
    }
}
