// Stand-in for the Unity IMGUI calls that DashboardGUI makes. Nothing is rendered: each box and
// label is recorded in GUI.Drawn for the frame, so the host's part can print or check what was drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"(x:{x:0.0}, y:{y:0.0}, width:{width:0.0}, height:{height:0.0})");
        }
    }

    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        Repaint
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; internal set; }

        public Vector2 mousePosition { get; internal set; }

        /// <summary>
        /// 0 is the left mouse button; the stand-in only sends that one.
        /// </summary>
        public int button { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
        }

        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();

        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>
        /// What this frame's OnGUI calls drew: "Box" or "Label", its screen rect, text and font size.
        /// </summary>
        public static readonly List<(string kind, Rect rect, string text, int fontSize)> Drawn =
            new List<(string kind, Rect rect, string text, int fontSize)>();

        public static GUISkin skin { get; } = new GUISkin();

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(("Box", position, text, style.fontSize));
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(("Label", position, text, style.fontSize));
        }
    }
}
