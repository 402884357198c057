/*
 * Holds dashboard visibility as the combination of a user toggle and whether the player is on a
 * cruiser. Hide forces it off without changing either input, so the next SetCruiserState call
 * recomputes it and can show it again.
 */
namespace CruiserStatus
{
    public static class CruiserStatusState
    {
        /// <summary>
        /// Starts true on every launch; this toggle is not stored in the config.
        /// </summary>
        public static bool DashboardEnabled = true;
        public static bool IsOnCruiser;
        public static bool IsVisible;

        public static void ToggleDashboard()
        {
            DashboardEnabled = !DashboardEnabled;

            UpdateVisibility();
        }

        public static void SetCruiserState(bool onCruiser)
        {
            IsOnCruiser = onCruiser;

            UpdateVisibility();
        }

        public static void UpdateVisibility()
        {
            bool shouldShow =
                DashboardEnabled &&
                IsOnCruiser;

            if (IsVisible == shouldShow)
            {
                return;
            }

            IsVisible = shouldShow;
        }

        public static void Hide()
        {
            IsVisible = false;
        }
    }
}
