using System.Globalization;
using UnityEngine;

namespace CruiserStatus
{
    /// <summary>
    /// Draws the status box on the host object. Its centre sits at the screen's centre plus the
    /// configured position, with y pointing up; at scale 1 the box is 220 by 184, so the bound
    /// position ranges keep it on a 1920x1080 screen.
    /// </summary>
    public class DashboardGUI : MonoBehaviour
    {
        private const float Width = 220f;
        private const float Padding = 6f;
        private const float TitleHeight = 22f;
        private const float RowHeight = 15f;
        private const int TitleFontSize = 14;
        private const int RowFontSize = 12;

        private GUIStyle boxStyle;
        private GUIStyle rowStyle;

        private void OnGUI()
        {
            if (!CruiserStatusState.IsVisible)
            {
                return;
            }

            // The skin can only be read inside OnGUI, so the styles are copied on first draw.
            if (boxStyle == null)
            {
                boxStyle = new GUIStyle(GUI.skin.box);
                rowStyle = new GUIStyle(GUI.skin.label);
            }

            string[] rows =
            {
                "Speed: " +
                CruiserInfoSystem.DisplayedSpeed.ToString(
                    "0.0",
                    CultureInfo.InvariantCulture
                ) +
                " " +
                CruiserInfoSystem.SpeedUnit,
                "Ignition: " + CruiserInfoSystem.GetIgnition(),
                "Attached: " + CruiserInfoSystem.GetAttached(),
                "Health: " + CruiserInfoSystem.GetHealth(),
                "Turbo: " + CruiserInfoSystem.GetTurbo(),
                "Gear: " + CruiserInfoSystem.GetGear(),
                "Seat: " + CruiserInfoSystem.GetSeat(),
                "Cargo: " + CruiserInfoSystem.GetCargo(),
                "Rear: " + CruiserInfoSystem.GetRear(),
                "Warranty: " + CruiserInfoSystem.GetWarranty()
            };

            // Read every frame, so a changed scale applies on the next draw.
            float scale = CruiserStatusConfig.DashboardScale.Value;
            float width = Width * scale;
            float height =
                (Padding * 2f + TitleHeight + RowHeight * rows.Length) *
                scale;

            // The event is handled against the box where it stands before it moves this frame.
            DashboardDragController.HandleEvent(
                Event.current,
                BoxAt(
                    DashboardDragController.CurrentPosition,
                    width,
                    height
                )
            );

            Rect box = BoxAt(
                DashboardDragController.CurrentPosition,
                width,
                height
            );

            boxStyle.fontSize = Mathf.RoundToInt(TitleFontSize * scale);
            rowStyle.fontSize = Mathf.RoundToInt(RowFontSize * scale);

            GUI.Box(box, "Cruiser Status", boxStyle);

            for (int index = 0; index < rows.Length; index++)
            {
                GUI.Label(
                    new Rect(
                        box.x + Padding * scale,
                        box.y + (Padding + TitleHeight + RowHeight * index) * scale,
                        width - Padding * 2f * scale,
                        RowHeight * scale
                    ),
                    rows[index],
                    rowStyle
                );
            }
        }

        /// <summary>
        /// GUI coordinates count down from the top left, so the position's y is subtracted.
        /// </summary>
        private static Rect BoxAt(
            Vector2 position,
            float width,
            float height
        )
        {
            return new Rect(
                Screen.width / 2f + position.x - width / 2f,
                Screen.height / 2f - position.y - height / 2f,
                width,
                height
            );
        }
    }
}
