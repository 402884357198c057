using UnityEngine;

namespace CruiserStatus
{
    /// <summary>
    /// Moves the dashboard with the left mouse button. The position follows the mouse while the
    /// button is held and is saved once on release, because every SetPosition writes the config
    /// file.
    /// </summary>
    public static class DashboardDragController
    {
        private static bool dragging;
        private static Vector2 grabMouse;
        private static Vector2 grabPosition;
        private static Vector2 dragPosition;

        /// <summary>
        /// The live position during a drag, otherwise the saved one.
        /// </summary>
        public static Vector2 CurrentPosition =>
            dragging
                ? dragPosition
                : CruiserStatusConfig.GetPosition();

        public static void HandleEvent(
            Event current,
            Rect dashboard
        )
        {
            switch (current.type)
            {
                case EventType.MouseDown:
                    if (current.button == 0 &&
                        dashboard.Contains(current.mousePosition))
                    {
                        dragging = true;
                        grabMouse = current.mousePosition;
                        grabPosition = CruiserStatusConfig.GetPosition();
                        dragPosition = grabPosition;
                    }

                    break;

                case EventType.MouseDrag:
                    if (dragging)
                    {
                        // Screen y grows downward, the dashboard's y upward.
                        Vector2 moved = current.mousePosition - grabMouse;

                        dragPosition =
                            grabPosition +
                            new Vector2(moved.x, -moved.y);
                    }

                    break;

                case EventType.MouseUp:
                    if (dragging)
                    {
                        dragging = false;

                        CruiserStatusConfig.SetPosition(dragPosition);
                    }

                    break;
            }
        }

        /// <summary>
        /// Drops a drag in progress without saving, so the saved position stands.
        /// </summary>
        public static void CancelDrag()
        {
            dragging = false;
        }
    }
}
