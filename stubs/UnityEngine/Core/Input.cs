// Engine stand-in: Input. No device is read: the code that steps the loop (a test, the example) presses
// and releases keys and mouse buttons and sets axes; a key is "down" in the first frame it is held and "up"
// in the first frame after it is released, as the engine reports them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        static readonly List<KeyCode> _releaseAfterFrame = new List<KeyCode>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        static readonly Dictionary<string, KeyCode[]> _buttons = new Dictionary<string, KeyCode[]>
        {
            { "Jump", new[] { KeyCode.Space, KeyCode.JoystickButton3 } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 } },
            { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } },
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
        };

        /// <summary>Holds a key from the next frame on (down in that frame).</summary>
        public static void PressKey(KeyCode key)
        {
            if (_held.Add(key)) _down.Add(key);
        }

        /// <summary>Lets go of a key (up in the next frame).</summary>
        public static void ReleaseKey(KeyCode key)
        {
            if (_held.Remove(key)) _up.Add(key);
        }

        /// <summary>Presses a key for one frame: down in the next frame, up in the frame after.</summary>
        public static void TapKey(KeyCode key)
        {
            PressKey(key);
            _releaseAfterFrame.Add(key);
        }

        /// <summary>Sets an axis ("Mouse X", "Mouse Y", "Mouse ScrollWheel" or any named axis) until set again.</summary>
        public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }

        public static Vector2 mouseScrollDelta { get { return new Vector2(0, GetAxisRaw("Mouse ScrollWheel")); } }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static bool GetButtonDown(string buttonName) { return Any(buttonName, _down); }

        static bool Any(string buttonName, HashSet<KeyCode> set)
        {
            KeyCode[] keys;
            if (!_buttons.TryGetValue(buttonName, out keys)) return false;
            foreach (KeyCode k in keys)
                if (set.Contains(k)) return true;
            return false;
        }

        /// <summary>The default "Horizontal" and "Vertical" axes come from the arrow and WASD keys; every
        /// other axis is the value last set.</summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        internal static float GetAxisRaw(string axisName)
        {
            float v;
            _axes.TryGetValue(axisName, out v);
            if (axisName == "Horizontal") v += Keys(KeyCode.RightArrow, KeyCode.D) - Keys(KeyCode.LeftArrow, KeyCode.A);
            else if (axisName == "Vertical") v += Keys(KeyCode.UpArrow, KeyCode.W) - Keys(KeyCode.DownArrow, KeyCode.S);
            else return v;
            return System.Math.Clamp(v, -1f, 1f);
        }

        static float Keys(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1 : 0; }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            foreach (KeyCode k in _releaseAfterFrame) ReleaseKey(k);
            _releaseAfterFrame.Clear();
        }

        internal static void Reset()
        {
            _held.Clear();
            _down.Clear();
            _up.Clear();
            _releaseAfterFrame.Clear();
            _axes.Clear();
        }
    }
}
