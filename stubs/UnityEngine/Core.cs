// Stand-in for Unity's Time, Input, Debug and Application, not the engine: only what the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This value is fixed at 0.02 and read-only in this stub, whereas Unity lets scripts set
        /// Time.fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;
        public static float time { get; private set; }
        /// <summary>
        /// This advances by each stepped dt, not by wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            time = 0f;
            realtimeSinceStartup = 0f;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftControl, Mouse0
    }

    /// <summary>Keys and the pointer as the host feeds them for the current frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition => EngineHost.mousePosition;
        public static bool GetKey(KeyCode key) => EngineHost.keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineHost.keysDown.Contains(key);
        /// <summary>
        /// Only the left button (0) is reported here; Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && EngineHost.mouseDown;

        /// <summary>"Horizontal" from A/D and the left/right arrows, "Vertical" from S/W and the down/up arrows.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical": return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        static float Axis(KeyCode neg, KeyCode negAlt, KeyCode pos, KeyCode posAlt)
        {
            float v = 0f;
            if (GetKey(pos) || GetKey(posAlt)) v += 1f;
            if (GetKey(neg) || GetKey(negAlt)) v -= 1f;
            return v;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Writes to the console and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        /// <summary>
        /// The context object is ignored here, while Unity uses it to link the message to that
        /// object.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        static void Write(object message, LogType type)
        {
            string text = message is Exception ex ? $"{ex.GetType().Name}: {ex.Message}" : message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Raise(text, message is Exception e ? e.StackTrace ?? "" : "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Where the game keeps its files; the host may point it elsewhere.</summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GallebexRpg");

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
