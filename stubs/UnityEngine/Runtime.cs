// Stand-in for Unity's runtime services: Time, Input, Cursor, Application, Debug, Camera, LineRenderer,
// Material, Shader, WaitForSeconds and the inspector attributes. Nothing is drawn: cameras, materials and
// lines only hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static int steps;

        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// Fixed at one step here, while Unity measures each frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time => steps * fixedDeltaTime;
        public static float timeSinceLevelLoad => time;
        /// <summary>
        /// Stored but ignored, unlike Unity, where time and deltaTime follow it.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode { A, D, S, W, UpArrow, DownArrow, RightArrow }

    // The host presses keys and moves axes.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key); else keys.Remove(key);
        }

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        // The host sets it: the folder that holds the project's assets.
        public static string dataPath { get; set; } = "Assets";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class Camera : Behaviour { }

    public class LineRenderer : Component
    {
        readonly List<Vector3> points = new List<Vector3>();

        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }

        public int positionCount
        {
            get => points.Count;
            set
            {
                while (points.Count < value) points.Add(Vector3.zero);
                if (points.Count > value) points.RemoveRange(value, points.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Shader
    {
        public string name;

        /// <summary>
        /// Always a new Shader in this stub; Unity gives null for a name it does not know.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material
    {
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
