/*
 * Harmony postfixes on HUDManager that drive the dashboard each frame. After Update, they read the
 * toggle and reset keys, refresh CruiserInfoSystem for the local player and set whether the
 * dashboard shows; a disabled config or any missing prerequisite hides it. After Start, the
 * dashboard is hidden and the host is checked.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

[HarmonyPatch(typeof(HUDManager), "Update")]
public static class CruiserStatusHUDUpdatePatch
{
    static void Postfix()
    {
        // Keys are processed after this check, so the toggle key does nothing while the mod is
        // disabled.
        if (CruiserStatusConfig.Enabled != null && !CruiserStatusConfig.Enabled.Value)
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

        PlayerControllerB localPlayer = GameNetworkManager.Instance.localPlayerController;

        if (localPlayer == null)
        {
            CruiserStatusState.Hide();
            return;
        }

        CruiserInfoSystem.Update(localPlayer);

        bool onCruiser = CruiserInfoSystem.CurrentVehicle != null;
        CruiserStatusState.SetCruiserState(onCruiser);

        // Runs every frame so a host or GUI destroyed elsewhere is rebuilt.
        CruiserStatusHost.EnsureExists();
    }

    private static void ProcessDashboardKey()
    {
        if (Keyboard.current == null)
            return;

        Key key = CruiserStatusConfig.DashboardKey.Value;

        if (key == Key.None)
            return;

        ButtonControl keyControl = null;

        try
        {
            // Indexing the keyboard with a key it cannot map throws, so the key check is abandoned
            // for that frame.
            keyControl = Keyboard.current[key];
        }
        catch
        {
            return;
        }

        if (keyControl == null)
            return;

        // wasPressedThisFrame is true only on the frame of the press, so holding the key toggles
        // the dashboard once.
        if (!keyControl.wasPressedThisFrame)
            return;

        CruiserStatusHost.EnsureExists();
        CruiserStatusState.ToggleDashboard();

        if (CruiserStatusState.DashboardEnabled)
            ShowTip("Cruiser", "Dashboard ON.");
        else
            ShowTip("Cruiser", "Dashboard OFF.");
    }

    private static void ProcessResetPositionKey()
    {
        if (Keyboard.current == null)
            return;

        Key key = CruiserStatusConfig.ResetPositionKey.Value;

        if (key == Key.None)
            return;

        ButtonControl keyControl = null;

        try
        {
            keyControl = Keyboard.current[key];
        }
        catch
        {
            return;
        }

        if (keyControl == null || !keyControl.wasPressedThisFrame)
            return;

        // The position is written and saved to the config file immediately.
        CruiserStatusConfig.ResetPosition();
        ShowTip("Cruiser", "Dashboard position reset.");
    }

    private static void ShowTip(string title, string message)
    {
        if (HUDManager.Instance == null)
            return;

        HUDManager.Instance.DisplayTip(title, message, false, false, "LC_Tip1");
    }
}

[HarmonyPatch(typeof(HUDManager), "Start")]
public static class CruiserStatusHUDStartPatch
{
    static void Postfix()
    {
        CruiserStatusState.Hide();
        CruiserStatusHost.EnsureExists();
    }
}
