// Stand-in for the Unity engine: Debug, Time, Input, KeyCode, Application, Screen, Camera, GUIUtility.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Time
    {
        internal static double timeExact;
        internal static double unscaledTimeExact;

        public static float timeScale { get; set; } = 1f;
        internal static int frameCount;

        public static float deltaTime { get; internal set; }
        public static float time => (float)timeExact;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        LeftArrow = 276,
        Mouse0 = 323,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => EngineHost.keysDown.Contains(key);
        public static bool anyKeyDown => EngineHost.keysDown.Count > 0;
        public static Vector3 mousePosition => EngineHost.MousePosition;
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? EngineHost.scroll : 0f;
    }

    public static class Application
    {
        public static event Func<bool> wantsToQuit;

        public static string version => EngineHost.Version;

        // From KARAOKE_DATA_PATH, else ~/.karaoke; created on access.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("KARAOKE_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".karaoke");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => EngineHost.Quit();

        /// <summary>
        /// Only prints the URL to the console; Unity hands it to the system's default application
        /// instead.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        internal static bool AskToQuit()
        {
            bool ok = true;
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    try
                    {
                        ok &= handler();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return ok;
        }

        internal static void ClearHandlers() => wantsToQuit = null;
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080 here, whatever the window; Unity reports the current screen or
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    // Canvas units are screen pixels: WorldToScreenPoint is the identity.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera c in EngineHost.FindAll(typeof(Camera), false))
                {
                    if (c.enabled && c.go.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Kept as a plain string in memory; in Unity it reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
