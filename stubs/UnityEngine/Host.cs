// Stand-in for the Unity engine (not Unity): Time, Input, Application, Screen, Debug and LayerMask, and Host,
// the few controls that play the engine's part: run a frame, set keys, axes and joysticks, clear the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        public static bool QuitRequested
        {
            get { return Application.ms_QuitRequested; }
        }

        public static void RunFrame(float deltaTime)
        {
            Scene.RunFrame(deltaTime);
        }

        public static void SetKey(string key, bool held)
        {
            Input.SetKey(key, held);
        }

        public static void SetAxis(string axis, float value)
        {
            Input.ms_Axes[axis] = value;
        }

        public static void SetJoystickNames(params string[] names)
        {
            Input.ms_JoystickNames = names;
        }

        // Forgets every object, input and time, as a new scene would.
        public static void Clear()
        {
            Scene.Clear();
            Input.Clear();
            Time.time = 0.0f;
            Time.deltaTime = 0.0f;
            Physics.gravity = new Vector3(0.0f, -9.81f, 0.0f);
            Application.ms_QuitRequested = false;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float time;
    }

    public static class Input
    {
        internal static Dictionary<string, float> ms_Axes = new Dictionary<string, float>();
        internal static string[] ms_JoystickNames = new string[0];
        private static HashSet<string> ms_Held = new HashSet<string>();
        private static HashSet<string> ms_Down = new HashSet<string>();
        private static HashSet<string> ms_Up = new HashSet<string>();

        internal static void SetKey(string key, bool held)
        {
            if (held && ms_Held.Add(key))
            {
                ms_Down.Add(key);
            }
            else if (!held && ms_Held.Remove(key))
            {
                ms_Up.Add(key);
            }
        }

        internal static void EndFrame()
        {
            ms_Down.Clear();
            ms_Up.Clear();
        }

        internal static void Clear()
        {
            ms_Axes.Clear();
            ms_JoystickNames = new string[0];
            ms_Held.Clear();
            EndFrame();
        }

        /// <summary>
        /// An axis that was never set gives 0 here, where Unity throws an ArgumentException for an
        /// axis missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return ms_Axes.TryGetValue(axisName, out value) ? value : 0.0f;
        }

        /// <summary>
        /// Any string counts as a key name here; Unity throws an ArgumentException for a name it
        /// does not know.
        /// </summary>
        public static bool GetKey(string name)
        {
            return ms_Held.Contains(name);
        }

        public static bool GetKeyDown(string name)
        {
            return ms_Down.Contains(name);
        }

        public static bool GetKeyUp(string name)
        {
            return ms_Up.Contains(name);
        }

        public static string[] GetJoystickNames()
        {
            return ms_JoystickNames;
        }
    }

    public static class Application
    {
        internal static bool ms_QuitRequested;

        /// <summary>
        /// Only raises the flag that Host.QuitRequested reports; nothing closes, unlike a Unity
        /// player.
        /// </summary>
        public static void Quit()
        {
            ms_QuitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static bool fullScreen;

        /// <summary>
        /// Takes effect at once here; Unity applies the change when the current frame ends.
        /// </summary>
        public static void SetResolution(int newWidth, int newHeight, bool full)
        {
            width = newWidth;
            height = newHeight;
            fullScreen = full;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }

    public static class LayerMask
    {
        private static readonly string[] ms_BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>
        /// Knows only the built-in layers, so a layer defined in a project gives -1 here.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(ms_BuiltinLayers, layerName);
        }
    }
}
