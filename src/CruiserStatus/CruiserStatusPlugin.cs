/*
 * Entry point: stores the logger and config file in statics, binds settings, applies every Harmony
 * patch in the assembly and creates the persistent host. The statics are set first because config
 * saving and host logging read them.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace CruiserStatus
{
    [BepInPlugin("lanvarix.cruiserstatus", "CruiserStatus", "1.0.1")]
    public class CruiserStatusPlugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        internal static BepInEx.Configuration.ConfigFile ConfigFile;

        private Harmony harmony;

        private void Awake()
        {
            Log = Logger;
            ConfigFile = Config;

            Log.LogInfo("CruiserStatus loaded.");

            CruiserStatusConfig.Init(Config);

            harmony = new Harmony("lanvarix.cruiserstatus");
            harmony.PatchAll();

            CruiserStatusHost.Create();
        }
    }
}
