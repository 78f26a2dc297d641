// Stand-in for the Unity engine and TextMesh Pro, not their code: UI, sound, saving, time, logging and pointer events.
using System.Globalization;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class AudioClip : Object { public float length; }
    public class Camera : Component { }
    public class Canvas : Component { public int sortingOrder; }

    /// <summary>
    /// Three channels with no alpha here, unlike Unity's Color.
    /// </summary>
    public record struct Color(float r, float g, float b)
    {
        public static Color red => new(1, 0, 0);
        public static Color green => new(0, 1, 0);
        public static Color blue => new(0, 0, 1);
    }

    // Plays nothing aloud: logs the clip, and is playing until the clip's length has passed in game time.
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        float end;
        public bool isPlaying => Time.time < end;

        public void Play()
        {
            end = Time.time + clip.length;
            Debug.Log("playing " + clip.name);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static bool quitRequested { get; internal set; }  // stand-in only: the host stops after this frame
        public static void Quit() => quitRequested = true;
    }

    public static class Random
    {
        static readonly System.Random rng = new();
        public static int Range(int minInclusive, int maxExclusive) => rng.Next(minInclusive, maxExclusive);
    }

    // Kept in a file: the one that CATS_PLAYERPREFS names, else playerprefs.txt in the working folder.
    public static class PlayerPrefs
    {
        static string file => Environment.GetEnvironmentVariable("CATS_PLAYERPREFS") ?? "playerprefs.txt";

        static Dictionary<string, string> Read() => File.Exists(file)
            ? File.ReadLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new();

        static void Write(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }

        public static int GetInt(string key, int defaultValue = 0) => Read().TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) =>
            Read().TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Read().GetValueOrDefault(key, defaultValue);
        public static void SetInt(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Write(key, value);
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        /// <summary>
        /// Starts all zero, which is black, whereas a Unity Image starts white.
        /// </summary>
        public Color color;
        public bool raycastTarget = true;
    }

    /// <summary>
    /// Arranges nothing here; Unity's grid places its children in rows and columns.
    /// </summary>
    public class GridLayoutGroup : Component { public int constraintCount; }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component { public string text; }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Made with no arguments here, while Unity's constructor takes an EventSystem.
    /// </summary>
    public class PointerEventData
    {
        public enum InputButton { Left, Right }
        public Vector2 position;
        public InputButton button;
        public GameObject pointerDrag;
        public Camera pressEventCamera;
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
