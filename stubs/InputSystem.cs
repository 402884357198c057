// Stand-in for the Unity Input System's keyboard: the keys that the config, the example and the
// tests use, and Press, the host's part, which makes a key read as pressed in the next frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
        F5 = 98,
        F6 = 99,

        /// <summary>
        /// Not a physical key: the keyboard has no control for it, and indexing it throws.
        /// </summary>
        IMESelected = 111
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, Controls.ButtonControl> controls =
            new Dictionary<Key, Controls.ButtonControl>
            {
                { Key.F5, new Controls.ButtonControl() },
                { Key.F6, new Controls.ButtonControl() }
            };

        public static Keyboard current { get; set; } = new Keyboard();

        public Controls.ButtonControl this[Key key]
        {
            get
            {
                if (!controls.TryGetValue(key, out Controls.ButtonControl control))
                {
                    throw new ArgumentOutOfRangeException(nameof(key), key, "No control for this key.");
                }

                return control;
            }
        }

        public void Press(Key key)
        {
            this[key].pressedFrame = Time.frameCount + 1;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal int pressedFrame = -1;

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
    }
}
