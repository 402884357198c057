/*
 * Binds the plugin's BepInEx settings for enabling, keys, dashboard position, scale and speed
 * unit, and wraps reading, writing and saving the position. Init must run before any entry is
 * read, because the entries stay null until bound and GetPosition, SetPosition and ResetPosition
 * use them directly. Every position change is written to disk immediately through Save.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CruiserStatus
{
    public static class CruiserStatusConfig
    {
        /// <summary>
        /// Used both as the bound default and as the target of ResetPosition.
        /// </summary>
        public static readonly Vector2 DefaultPosition =
            new Vector2(700f, 0f);

        public static ConfigEntry<Key> DashboardKey;
        public static ConfigEntry<Key> ResetPositionKey;

        public static ConfigEntry<float> PositionX;
        public static ConfigEntry<float> PositionY;
        public static ConfigEntry<float> DashboardScale;
        public static ConfigEntry<bool> CruiserStatusEnabled;
        public static ConfigEntry<bool> UseMph;

        public static void Init(ConfigFile config)
        {
            CruiserStatusEnabled =
                config.Bind(
                    "General",
                    "CruiserStatus Enabled",
                    true,
                    "Enable or disable CruiserStatus entirely."
                );

            DashboardKey =
                config.Bind(
                    "Controls",
                    "Dashboard Key",
                    Key.F5,
                    "Key used to toggle the Cruiser Status Dashboard."
                );

            ResetPositionKey =
                config.Bind(
                    "Controls",
                    "Reset Position Key",
                    Key.F6,
                    "Key used to reset the dashboard position."
                );

            // The acceptable range makes BepInEx clamp stored values, so a position of 900 is kept
            // as 850.
            PositionX =
                config.Bind(
                    "Position",
                    "Position X",
                    DefaultPosition.x,
                    new ConfigDescription(
                        "Dashboard anchored X position.",
                        new AcceptableValueRange<float>(
                            -850f,
                            850f
                        )
                    )
                );

            PositionY =
                config.Bind(
                    "Position",
                    "Position Y",
                    DefaultPosition.y,
                    new ConfigDescription(
                        "Dashboard anchored Y position.",
                        new AcceptableValueRange<float>(
                            -448f,
                            448f
                        )
                    )
                );

            // Limited to 0.5..2 by the same clamping.
            DashboardScale =
                config.Bind(
                    "General",
                    "Dashboard Scale",
                    1f,
                    new ConfigDescription(
                        "Overall dashboard UI scale.",
                        new AcceptableValueRange<float>(
                            0.5f,
                            2f
                        )
                    )
                );

            UseMph =
                config.Bind(
                    "General",
                    "Use MPH",
                    false,
                    "Display speed in miles per hour instead of km/h."
                );
        }

        public static Vector2 GetPosition()
        {
            return new Vector2(
                PositionX.Value,
                PositionY.Value
            );
        }

        /// <summary>
        /// Saves on every call, so a caller that moves the dashboard continuously writes the file
        /// each time.
        /// </summary>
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
        /// Does nothing before the plugin has stored its config file. A failed save is logged
        /// rather than thrown, so callers in the frame loop keep running.
        /// </summary>
        public static void Save()
        {
            if (CruiserStatusPlugin.ConfigFile == null)
            {
                return;
            }

            try
            {
                CruiserStatusPlugin.ConfigFile.Save();
            }
            catch (System.Exception exception)
            {
                CruiserStatusPlugin.Log?.LogError(
                    "[Config] ConfigFile.Save() failed: " +
                    exception
                );
            }
        }
    }
}
