// Stand-in for UnityEngine's Input and KeyCode (the engine is not rebuilt): keys, mouse and touches are what the host presses through PressKey, SetMouse and SetTouches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        // Frame on which each key went down and up; a key pressed by the host is held for one frame.
        static readonly Dictionary<KeyCode, int> Down = new Dictionary<KeyCode, int>(), Up = new Dictionary<KeyCode, int>();
        static Vector3 _mouse, _mouseBefore;
        static int _mouseFrame;
        static Touch[] _touches = new Touch[0];

        /// <summary>The host presses a key: it is down during the next frame and up on the one after (the Android back button is Escape).</summary>
        public static void PressKey(KeyCode key)
        {
            Down[key] = Time.frameCount + 1;
            Up[key] = Time.frameCount + 2;
        }

        public static bool GetKeyDown(KeyCode key) { return Down.TryGetValue(key, out var f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return Up.TryGetValue(key, out var f) && f == Time.frameCount; }
        public static bool GetKey(KeyCode key) { return Down.TryGetValue(key, out var d) && d <= Time.frameCount && Up[key] > Time.frameCount; }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition { get { return _mouseFrame <= Time.frameCount ? _mouse : _mouseBefore; } }

        public static int touchCount { get { return _touches.Length; } }
        public static bool touchSupported { get { return true; } }

        /// <summary>"Mouse X"/"Mouse Y": the pointer's move during this frame, in the engine's default sensitivity of 0.1 per pixel.</summary>
        public static float GetAxis(string axisName)
        {
            var delta = _mouseFrame == Time.frameCount ? _mouse - _mouseBefore : Vector3.zero;
            switch (axisName)
            {
                case "Mouse X": return delta.x * 0.1f;
                case "Mouse Y": return delta.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
    }
}
