/// <summary>
/// Holds the dashboard's visibility flags; the dashboard is visible only when the user has it
/// enabled and the local player is on a cruiser. ToggleDashboard and SetCruiserState recompute
/// visibility, while Hide forces it off until the next recompute, which the HUD Update patch
/// triggers every frame through SetCruiserState.
/// </summary>
public static class CruiserStatusState
{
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
        bool visible = DashboardEnabled && IsOnCruiser;

        if (IsVisible == visible)
            return;

        IsVisible = visible;
    }

    public static void Hide()
    {
        IsVisible = false;
    }
}
