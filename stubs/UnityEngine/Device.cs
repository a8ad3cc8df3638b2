// Stand-in for the Unity engine: device, platform, input, logging, attributes and scenes (played as in the Windows editor).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// This stub always reports WindowsEditor, whatever machine it runs on, unlike Unity, which
        /// reports the real platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsEditor;
        public static int targetFrameRate = -1;
        /// <summary>Where PlayerPrefs are kept: a folder "save" under the current directory unless the host sets it.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "save");
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            // This stub ends the process, while Unity ignores Quit when running in the editor,
            // which is the platform reported here.
            Environment.Exit(0);
        }
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get; set; } = 4096;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1080 by 1920 in this stub, unlike Unity, which reports the real
        /// screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("Vibrate");
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
    }

    public enum KeyCode { Escape = 27, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>
    /// Set by the host between frames: held buttons and keys stay down; GetMouseButtonDown/Up and
    /// GetKeyDown/Up are true in the next frame only. There are no touches (played as in the editor).
    /// </summary>
    public static class Input
    {
        static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
        const int Mouse = 100000;

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];

        public static void SetMouseButton(int button, bool isDown) => Set(Mouse + button, isDown);
        public static void SetKey(KeyCode key, bool isDown) => Set((int)key, isDown);
        static void Set(int code, bool isDown)
        {
            if (isDown ? held.Add(code) : held.Remove(code)) (isDown ? down : up).Add(code);
        }

        public static bool GetMouseButton(int button) => held.Contains(Mouse + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(Mouse + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(Mouse + button);
        public static bool GetKeyDown(KeyCode key) => down.Contains((int)key);
        public static bool GetKeyUp(KeyCode key) => up.Contains((int)key);

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene { }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void Loaded()
        {
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
                try { h(default, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
        }
    }
}

// Named by a using only.
namespace UnityEngine.Networking
{
}
