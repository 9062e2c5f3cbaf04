// Stand-in for the Unity engine's modules that the scripts call: 2D physics queries, rendering and
// UI data, input, camera mapping, PlayerPrefs, Application, Resources, screenshots, animation,
// audio, logging, scene loading and the script attributes. Plain data where Unity would draw or play.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 force;
        /// <summary>
        /// The force is only summed and nothing moves the body, whereas Unity's physics step would
        /// accelerate it.
        /// </summary>
        public void AddForce(Vector2 added) { force = force + added; }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class LayerMask
    {
        static readonly string[] layers = { "Default", "", "", "", "", "", "", "", "Solid" };
        /// <summary>
        /// Only Default (bit 0) and Solid (bit 8) have names here. Bits are summed, so a repeated
        /// name adds its bit twice. An unknown name shifts by -1 and sets the sign bit, whereas
        /// Unity's GetMask skips unknown names.
        /// </summary>
        public static int GetMask(params string[] layerNames) { return layerNames.Sum(n => 1 << Array.IndexOf(layers, n)); }
    }

    public static class Physics2D
    {
        /// <summary>
        /// The nearest enabled box collider on a layer in the mask that the segment touches; a start
        /// inside a box hits it at distance 0.
        /// </summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var nearest = new RaycastHit2D();
            float nearestT = float.MaxValue;
            // Only box colliders are tested, and rotation is ignored. A box is its size times the
            // absolute scale, centred on its transform.
            foreach (var box in Engine.Objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).Select(g => g.GetComponent<BoxCollider2D>()))
            {
                if (box == null || !box.enabled)
                    continue;
                Vector2 centre = box.transform.position;
                var half = new Vector2(box.size.x * Math.Abs(box.transform.localScale.x) / 2, box.size.y * Math.Abs(box.transform.localScale.y) / 2);
                if (Enters(start, end, centre - half, centre + half, out float t) && t < nearestT)
                {
                    nearestT = t;
                    nearest = new RaycastHit2D { collider = box, distance = t * (end - start).magnitude };
                }
            }
            return nearest;
        }

        static bool Enters(Vector2 a, Vector2 b, Vector2 min, Vector2 max, out float t)
        {
            float enter = 0f, exit = 1f;
            float[] from = { a.x, a.y }, along = { b.x - a.x, b.y - a.y }, low = { min.x, min.y }, high = { max.x, max.y };
            for (int i = 0; i < 2; i++)
            {
                if (along[i] == 0)
                {
                    if (from[i] < low[i] || from[i] > high[i])
                        enter = 2f;
                    continue;
                }
                float t0 = (low[i] - from[i]) / along[i], t1 = (high[i] - from[i]) / along[i];
                enter = Math.Max(enter, Math.Min(t0, t1));
                exit = Math.Min(exit, Math.Max(t0, t1));
            }
            t = enter;
            return enter <= exit;
        }
    }

    /// <summary>An orthographic mapping for a 1080 x 1920 screen around the camera's position.</summary>
    public class Camera : Behaviour
    {
        const float Width = 1080f, Height = 1920f;
        public Color backgroundColor;
        public float orthographicSize = 6f;

        /// <summary>
        /// Any camera in the scene counts, not only one tagged MainCamera as Unity requires.
        /// </summary>
        public static Camera main { get { return (Camera)Engine.FindComponent(typeof(Camera)); } }

        float PixelsPerUnit { get { return Height / (2 * orthographicSize); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3((position.x - eye.x) * PixelsPerUnit + Width / 2, (position.y - eye.y) * PixelsPerUnit + Height / 2, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3((position.x - Width / 2) / PixelsPerUnit + eye.x, (position.y - Height / 2) / PixelsPerUnit + eye.y, position.z);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>What the host sets for the frame.</summary>
    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];
        public static Vector3 mousePosition { get; set; }
        public static bool mouseButtonHeld { get; set; }
        /// <summary>
        /// Only button 0 can read true; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseButtonHeld; }
    }

    /// <summary>Integer values, kept in a file under persistentDataPath, written on Save and when the app pauses or quits.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;
        static string file;

        static Dictionary<string, int> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (values == null || path != file)
                {
                    file = path;
                    values = File.Exists(path)
                        ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        internal static void Reload() { values = null; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key) { return Values.TryGetValue(key, out int value) ? value : 0; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void Save() { File.WriteAllLines(file ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), Values.Select(p => p.Key + "=" + p.Value)); }
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, IPhonePlayer }

    public static class Application
    {
        /// <summary>The folder named by the setting PERSISTENT_DATA_PATH, else PersistentData in the current directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "PersistentData" : path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
        }
    }

    public static class Resources
    {
        /// <summary>What the host registered under that path; for a component type, that component of the prefab.</summary>
        public static T Load<T>(string path) where T : Object { return Engine.Load<T>(path); }
    }

    public static class ScreenCapture
    {
        /// <summary>No renderer here: the screenshot is a blank 1 x 1 PNG.</summary>
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename),
                Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="));
        }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    /// <summary>Keeps the last trigger and state; the clip is the one the scene set.</summary>
    public class Animator : Behaviour
    {
        public AnimationClip clip;
        public string lastTrigger, state;

        public void SetTrigger(string name) { lastTrigger = name; }
        public void Play(string stateName) { state = stateName; }
        /// <summary>
        /// The layer index is ignored and the scene-set clip, possibly null, is returned whatever
        /// state is playing. Unity returns the clips of the layer's current state.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new[] { new AnimatorClipInfo { clip = clip } }; }
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize = 14;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Behaviour { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame when a script asks during one, as Unity does.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex); }
    }
}
