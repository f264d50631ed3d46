// Stand-in for Unity's Input, KeyCode, Cursor, Application, Time, Screen and GUI, and for the frame loop that
// real Unity keeps inside the player (Engine, which the stand-in alone has): each frame runs FixedUpdate,
// Update, LateUpdate and OnGUI on every active behaviour in execution order, advances Time, then forgets that
// frame's key presses and mouse motion. Engine's Press, MoveMouse and SetAxes are how the host gives input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Insert = 277,
        Home = 278,
        F7 = 288,
        LeftControl = 306
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public static class Engine
    {
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        private static Vector2 mouseMotion;
        private static Vector2 axes;

        internal static Vector3 MousePosition { get; private set; } = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);

        public static void Press(KeyCode key)
        {
            Pressed.Add(key);
        }

        public static void MoveMouse(float deltaX, float deltaY)
        {
            mouseMotion = new Vector2(mouseMotion.x + deltaX, mouseMotion.y + deltaY);
            MousePosition = MousePosition + new Vector3(deltaX, deltaY, 0f);
        }

        public static void SetAxes(float horizontal, float vertical)
        {
            axes = new Vector2(horizontal, vertical);
        }

        public static void Frame()
        {
            MonoBehaviour[] behaviours = Object.Live.OfType<MonoBehaviour>().OrderBy(item => item.Order).ToArray();
            // FixedUpdate runs exactly once per frame here, whereas Unity may run it zero or
            // several times in a frame.
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate", "OnGUI" })
            {
                if (message == "OnGUI")
                    GUI.Drawn.Clear();
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (behaviour != null && behaviour.gameObject.activeInHierarchy)
                        behaviour.Send(message);
                }
            }

            Time.unscaledTime += 1f / 60f;
            Pressed.Clear();
            mouseMotion = new Vector2(0f, 0f);
        }

        internal static bool IsPressed(KeyCode key) => Pressed.Contains(key);

        internal static float Axis(string axisName) => axisName switch
        {
            "Mouse X" => mouseMotion.x,
            "Mouse Y" => mouseMotion.y,
            "Horizontal" => axes.x,
            "Vertical" => axes.y,
            _ => throw new ArgumentException("Input Axis " + axisName + " is not setup.")
        };
    }

    public static class Input
    {
        public static Vector3 mousePosition => Engine.MousePosition;

        public static bool GetKeyDown(KeyCode key) => Engine.IsPressed(key);

        /// <summary>
        /// GetKey is true only in the frame a key is pressed here, the same as GetKeyDown. In
        /// Unity, GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.IsPressed(key);

        public static float GetAxisRaw(string axisName) => Engine.Axis(axisName);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static bool isFocused { get; set; } = true;
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;

        public static float unscaledTime { get; internal set; }

        /// <summary>
        /// deltaTime is always a sixtieth of a second times timeScale here, while Unity measures
        /// the real length of each frame.
        /// </summary>
        public static float deltaTime => timeScale / 60f;
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class GUI
    {
        public static readonly List<string> Drawn = new List<string>();

        public static void Label(Rect position, string text)
        {
            Drawn.Add(text);
        }
    }
}
