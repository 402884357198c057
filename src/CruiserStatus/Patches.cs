/*
 * Drives the plugin from the HUD's Update and Start methods. Each frame, the update postfix first
 * ticks warranty sync. If the plugin is enabled, it then handles the toggle and reset keys,
 * updates the cruiser info for the local player, sets visibility from whether a vehicle was found,
 * and makes sure the host exists. Any missing piece along the way hides the dashboard. The start
 * postfix hides the dashboard and makes sure the host exists.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace CruiserStatus
{
    [HarmonyPatch(
        typeof(HUDManager),
        "Update"
    )]
    public static class CruiserStatusHUDUpdatePatch
    {
        private static void Postfix()
        {
            // Runs before the enabled check so warranty sync continues while the plugin is
            // disabled.
            CruiserInfoSystem.TickWarrantySync();

            if (CruiserStatusConfig
                    .CruiserStatusEnabled != null &&
                !CruiserStatusConfig
                    .CruiserStatusEnabled.Value)
            {
                CruiserStatusState.Hide();
                return;
            }

            ProcessDashboardKey();
            ProcessResetPositionKey();

            if (GameNetworkManager.Instance == null)
            {
                CruiserStatusState.Hide();
                return;
            }

            PlayerControllerB localPlayer =
                GameNetworkManager.Instance.localPlayerController;

            if (localPlayer == null)
            {
                CruiserStatusState.Hide();
                return;
            }

            // Must run before reading CurrentVehicle, which it sets for this frame.
            CruiserInfoSystem.Update(localPlayer);

            bool onCruiser =
                CruiserInfoSystem.CurrentVehicle != null;

            CruiserStatusState.SetCruiserState(
                onCruiser
            );

            CruiserStatusHost.EnsureExists();
        }

        /// <summary>
        /// Toggles on the frame the configured key goes down. Key.None disables the binding, and a
        /// key the keyboard indexer rejects or returns null for counts as not pressed.
        /// </summary>
        private static void ProcessDashboardKey()
        {
            if (Keyboard.current == null)
            {
                return;
            }

            Key key =
                CruiserStatusConfig.DashboardKey.Value;

            if (key == Key.None)
            {
                return;
            }

            ButtonControl keyControl;

            try
            {
                keyControl =
                    Keyboard.current[key];
            }
            catch
            {
                return;
            }

            if (keyControl == null)
            {
                return;
            }

            if (!keyControl.wasPressedThisFrame)
            {
                return;
            }

            CruiserStatusHost.EnsureExists();
            CruiserStatusState.ToggleDashboard();

            if (CruiserStatusState.DashboardEnabled)
            {
                ShowTip(
                    "Cruiser",
                    "Dashboard ON."
                );
            }
            else
            {
                ShowTip(
                    "Cruiser",
                    "Dashboard OFF."
                );
            }
        }

        /// <summary>
        /// Same key handling as the toggle, but it resets and saves the position.
        /// </summary>
        private static void ProcessResetPositionKey()
        {
            if (Keyboard.current == null)
            {
                return;
            }

            Key key =
                CruiserStatusConfig.ResetPositionKey.Value;

            if (key == Key.None)
            {
                return;
            }

            ButtonControl keyControl;

            try
            {
                keyControl =
                    Keyboard.current[key];
            }
            catch
            {
                return;
            }

            if (keyControl == null ||
                !keyControl.wasPressedThisFrame)
            {
                return;
            }

            CruiserStatusConfig.ResetPosition();

            ShowTip(
                "Cruiser",
                "Dashboard position reset."
            );
        }

        /// <summary>
        /// Shows no tip when the HUD is gone.
        /// </summary>
        private static void ShowTip(
            string title,
            string message
        )
        {
            if (HUDManager.Instance == null)
            {
                return;
            }

            HUDManager.Instance.DisplayTip(
                title,
                message,
                false,
                false,
                "LC_Tip1"
            );
        }
    }
}

namespace CruiserStatus
{
    [HarmonyPatch(
        typeof(HUDManager),
        "Start"
    )]
    public static class CruiserStatusHUDStartPatch
    {
        private static void Postfix()
        {
            CruiserStatusState.Hide();
            CruiserStatusHost.EnsureExists();
        }
    }
}
