/*
 * Declares the BepInEx config entries for the dashboard and wraps position changes so each write
 * is saved at once. Init must run before GetPosition, SetPosition or ResetPosition, which read the
 * entries without null checks. Save only reaches the file once CruiserStatusPlugin has set
 * ConfigFile.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

public static class CruiserStatusConfig
{
    /// <summary>
    /// Kept equal to the Position X and Y defaults bound in Init, so a reset matches a fresh
    /// config.
    /// </summary>
    public static readonly Vector2 DefaultPosition = new Vector2(700f, 0f);

    public static ConfigEntry<Key> DashboardKey;
    public static ConfigEntry<Key> ResetPositionKey;
    public static ConfigEntry<float> PositionX;
    public static ConfigEntry<float> PositionY;
    public static ConfigEntry<float> DashboardScale;
    public static ConfigEntry<bool> Enabled;
    public static ConfigEntry<bool> UseMph;

    public static void Init(ConfigFile config)
    {
        Enabled = config.Bind("General", "Enabled", true, "Enable or disable CruiserStatus entirely.");
        DashboardKey = config.Bind("Controls", "Dashboard Key", Key.F5, "Key used to toggle the Cruiser Status Dashboard.");
        ResetPositionKey = config.Bind("Controls", "Reset Position Key", Key.F6, "Key used to reset the dashboard position.");
        // AcceptableValueRange makes BepInEx clamp out-of-range values, so a stored 1000 is read
        // as 850.
        PositionX = config.Bind("Position", "Position X", 700f, new ConfigDescription("Dashboard anchored X position.", new AcceptableValueRange<float>(-850f, 850f)));
        PositionY = config.Bind("Position", "Position Y", 0f, new ConfigDescription("Dashboard anchored Y position.", new AcceptableValueRange<float>(-448f, 448f)));
        DashboardScale = config.Bind("General", "Dashboard Scale", 1f, new ConfigDescription("Overall dashboard UI scale.", new AcceptableValueRange<float>(0.5f, 2f)));
        UseMph = config.Bind("General", "Use MPH", false, "Display speed in miles per hour instead of km/h.");
    }

    public static Vector2 GetPosition()
    {
        return new Vector2(PositionX.Value, PositionY.Value);
    }

    public static void SetPosition(Vector2 position)
    {
        PositionX.Value = position.x;
        PositionY.Value = position.y;
        Save();
    }

    public static void ResetPosition()
    {
        PositionX.Value = DefaultPosition.x;
        PositionY.Value = DefaultPosition.y;
        Save();
    }

    /// <summary>
    /// Failures are logged, not rethrown, so a write error never propagates into SetPosition or
    /// ResetPosition callers.
    /// </summary>
    public static void Save()
    {
        if (CruiserStatusPlugin.ConfigFile == null)
            return;

        try
        {
            CruiserStatusPlugin.ConfigFile.Save();
        }
        catch (Exception ex)
        {
            CruiserStatusPlugin.Log?.LogError("[Config] ConfigFile.Save() failed: " + ex);
        }
    }
}
