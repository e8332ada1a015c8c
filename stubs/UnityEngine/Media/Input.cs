// Stand-in for UnityEngine's Input and KeyCode: keys, mouse and the Input Manager's named buttons and axes, driven by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numeric values; the members the game names and those the host binds buttons to.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        class Axis { public KeyCode negative, positive; public int mouseAxis = -1; }

        // The Input Manager's table (project settings: kept across EngineLoop.Reset).
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>();
        static readonly Dictionary<string, Axis> axes = new Dictionary<string, Axis>();

        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();     // pressed by the host, not yet released
        static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();   // pressed since the last frame started
        static HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();        // down during this frame
        static HashSet<KeyCode> downKeys = new HashSet<KeyCode>();
        static Vector3 pendingMouse, frameMouse;
        static float pendingScroll, frameScroll;

        public static Vector3 mousePosition { get; private set; }

        static Input()
        {
            EngineLoop.onFrameStart += FrameStart;
            EngineLoop.onReset += () =>
            {
                held.Clear(); tapped.Clear(); frameKeys.Clear(); downKeys.Clear();
                pendingMouse = frameMouse = mousePosition = Vector3.zero;
                pendingScroll = frameScroll = 0f;
            };
        }

        static void FrameStart()
        {
            var now = new HashSet<KeyCode>(held);
            now.UnionWith(tapped);
            tapped.Clear();
            downKeys = new HashSet<KeyCode>(now);
            downKeys.ExceptWith(frameKeys);
            frameKeys = now;
            frameMouse = pendingMouse;
            frameScroll = pendingScroll;
            pendingMouse = Vector3.zero;
            pendingScroll = 0f;
            mousePosition += frameMouse;
        }

        // ---- Stand-in only: the host drives input. A key (or KeyCode.Mouse0..2) pressed and released
        // before the next frame still counts as held and down for that one frame.
        public static void PressKey(KeyCode key) { held.Add(key); tapped.Add(key); }
        public static void ReleaseKey(KeyCode key) { held.Remove(key); }
        /// <summary>Moves the mouse by a delta (pixels) during the next frame: "Mouse X"/"Mouse Y" read it.</summary>
        public static void MoveMouse(float dx, float dy) { pendingMouse.x += dx; pendingMouse.y += dy; }
        public static void ScrollMouse(float amount) => pendingScroll += amount;
        /// <summary>Defines a named button as one or more keys.</summary>
        public static void DefineButton(string name, params KeyCode[] keys) => buttons[name] = keys;
        /// <summary>Defines a named axis from a negative and a positive key.</summary>
        public static void DefineAxis(string name, KeyCode negative, KeyCode positive) => axes[name] = new Axis { negative = negative, positive = positive };
        /// <summary>Defines a named axis on the mouse: 0 = X, 1 = Y, 2 = scroll wheel.</summary>
        public static void DefineMouseAxis(string name, int mouseAxis) => axes[name] = new Axis { mouseAxis = mouseAxis };

        // ---- Unity's API
        public static bool GetKey(KeyCode key) => frameKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downKeys.Contains(key);
        public static bool anyKeyDown => downKeys.Count > 0;

        public static bool GetButton(string name) => Any(name, frameKeys);
        public static bool GetButtonDown(string name) => Any(name, downKeys);

        static bool Any(string name, HashSet<KeyCode> set)
        {
            if (!buttons.TryGetValue(name, out var keys))
                throw new ArgumentException("Input Button " + name + " is not setup.");
            foreach (var k in keys)
                if (set.Contains(k)) return true;
            return false;
        }

        // No smoothing: GetAxis gives the raw value.
        public static float GetAxis(string name) => GetAxisRaw(name);

        public static float GetAxisRaw(string name)
        {
            if (!axes.TryGetValue(name, out var axis))
                throw new ArgumentException("Input Axis " + name + " is not setup.");
            switch (axis.mouseAxis)
            {
                case 0: return frameMouse.x;
                case 1: return frameMouse.y;
                case 2: return frameScroll;
            }
            float v = 0f;
            if (frameKeys.Contains(axis.positive)) v += 1f;
            if (frameKeys.Contains(axis.negative)) v -= 1f;
            return v;
        }
    }
}
