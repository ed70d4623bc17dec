// Stand-in for the Unity engine: meshes, materials, particles, sound, settings kept in a file, the log,
// time, input and the inspector attributes. Text and sound print in place of a display and a sound card.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;

        /// <summary>
        /// Unity's material getter gives this renderer its own copy of the shared material on first
        /// use, so changes leave other renderers alone; this stub returns and changes the shared
        /// one.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string propertyName, Color value) => colors[propertyName] = value;

        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color value) ? value : Color.white;
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
    }

    public class Camera : Behaviour
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Prints the clip and where it plays, in place of a sound card.</summary>
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("[sound] " + clip.name + " at " + transform.position);
    }

    /// <summary>Settings kept in a file beside the program, so that they outlast it.</summary>
    public static class PlayerPrefs
    {
        private static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, float> values;

        private static Dictionary<string, float> Values()
        {
            if (values == null)
            {
                values = new Dictionary<string, float>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] parts = line.Split('=', 2);
                        if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                            values[parts[0]] = value;
                    }
            }
            return values;
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Values().TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetFloat(string key, float value)
        {
            Values()[key] = value;
            // Every change is written to the file at once here, whereas Unity keeps changes in
            // memory until PlayerPrefs.Save is called or the application quits.
            Save();
        }

        public static void DeleteAll()
        {
            Values().Clear();
            Save();
        }

        private static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(pair.Key + "=" + pair.Value.ToString("R", CultureInfo.InvariantCulture));
            File.WriteAllLines(path, lines);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>True in the frame of a tap, for the first button.</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && PlayerLoop.tap;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
