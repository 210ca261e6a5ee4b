// Stand-in for the Unity engine: time in frames of 1/60 s, mouse and keyboard input set by the host,
// a 1920×1080 screen, logging to standard output, Resources, audio (silent) and the small settings classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameLength = 1f / 60f;
        internal static double now;

        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Every frame counts as exactly 1/60 s scaled by timeScale in this stub. Unity measures
        /// the real time the last frame took.
        /// </summary>
        public static float deltaTime => FrameLength * timeScale;
        public static float time => (float)now;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        Backspace = 8,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    // 鼠标和键盘由宿主（UnityStandIn.Host）设置；没有触屏
    public static class Input
    {
        internal static Vector3 mouse;
        internal static bool held;
        internal static bool wasHeld;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition => mouse;
        public static int touchCount => 0;
        internal static bool mouseUp => !held && wasHeld;

        /// <summary>
        /// Any button other than 0 (the left button) always reads as not pressed in this stub.
        /// Unity also reports the right (1) and middle (2) buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index), "there is no touch screen");
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);
    }

    public class Font : Object { }

    public class AudioClip : Object { }

    // 没有声音：只接受调用
    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public static class Resources
    {
        // 在输出目录的 Resources/ 下按路径找文件（扩展名不限），没有就返回 null
        public static T Load<T>(string path) where T : Object, new()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Path.GetFileName(path);
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, file + ".*").Length == 0) return null;
            return new T { name = file };
        }

        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Find<T>(true).ToArray();
    }
}
