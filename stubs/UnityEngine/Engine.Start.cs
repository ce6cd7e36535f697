// Stand-in for the Unity pieces the room start-up and view-mode code set: Canvas, URP camera data, the screen's
// sleep timeout, the fixed time step, Application.runInBackground, LogType, SystemInfo's device, a Transform's
// right, Instantiate under a parent; plain state.
using System;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copy = Instantiate(original);
            var go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            go?.transform.SetParent(parent, false);
            return copy;
        }
    }

    public partial class Transform { public Vector3 right => rotation * Vector3.right; }

    public partial struct Vector3 { public static Vector3 Normalize(Vector3 v) => v.normalized; }

    public partial class RectTransform { public Vector2 anchorMin { get; set; } public Vector2 anchorMax { get; set; } }

    public static partial class SystemInfo
    {
        /// <summary>
        /// Device model and graphics device name are fixed strings, where Unity reports the actual
        /// hardware.
        /// </summary>
        public static string deviceModel => "PC";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string graphicsDeviceName => "Null Device";
        public static DeviceType deviceType => DeviceType.Desktop;
    }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public partial class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static partial class Screen
    {
        static Screen() { Engine.AddResetHook(() => sleepTimeout = SleepTimeout.SystemSetting); }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static partial class Time
    {
        static Time() { Engine.AddResetHook(() => fixedDeltaTime = 0.02f); }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Application
    {
        public static bool runInBackground { get; set; }
        /// <summary>
        /// isEditor is always false, where Unity gives true in the Editor; productName is fixed,
        /// not read from the player settings.
        /// </summary>
        public static bool isEditor => false;
        public static string productName => "HotFix_Project";
    }
}

namespace UnityEngine.Rendering.Universal
{
    public partial class UniversalAdditionalCameraData : Component
    {
        public bool renderPostProcessing { get; set; }
    }
}
