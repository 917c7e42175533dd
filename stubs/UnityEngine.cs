// Stand-in for the engine (Unity): only the members that the two parts and the host start call.
// It renders nothing: GUI records what is drawn so that a run can print it, and PlayerLoop sends the
// messages that the engine sends each frame (Start, Update, LateUpdate, OnGUI; Awake on AddComponent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static T[] FindObjectsOfType<T>() => GameObject.s_all.SelectMany(go => go.m_components).OfType<T>().ToArray();

        /// <summary>Takes a game object out of the scene.</summary>
        public static void Destroy(GameObject gameObject) => GameObject.s_all.Remove(gameObject);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new();
        internal readonly List<Component> m_components = new();
        public readonly Transform transform = new();

        public GameObject(string name)
        {
            this.name = name;
            s_all.Add(this);
        }

        /// <summary>Creates the component and sends it Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            m_components.Add(component);
            PlayerLoop.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<(float time, string method)> m_invokes = new();
        internal bool m_started;

        /// <summary>Calls the method of that name on this behaviour once time seconds have passed.</summary>
        public void Invoke(string methodName, float time) => m_invokes.Add((Time.time + time, methodName));
    }

    /// <summary>The engine's frame loop; the host start calls Frame once a frame.</summary>
    public static class PlayerLoop
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.m_started))
            {
                behaviour.m_started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                foreach (var due in behaviour.m_invokes.Where(i => i.time <= Time.time).ToList())
                {
                    behaviour.m_invokes.Remove(due);
                    if (!Send(behaviour, due.method))
                    {
                        Debug.LogError($"Trying to Invoke method: {behaviour.GetType().Name}.{due.method} couldn't be called.");
                    }
                }
                Send(behaviour, "Update");
            }
            behaviours.ForEach(b => Send(b, "LateUpdate"));
            GUI.drawn.Clear();
            behaviours.ForEach(b => Send(b, "OnGUI"));
            GUI.clicks.Clear();
            Input.keysDown.Clear();
        }

        internal static bool Send(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(message, AnyInstance, Type.EmptyTypes);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
            return method != null;
        }
    }

    public static class Time
    {
        public static float time;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>The data folder; the host start sets it.</summary>
        public static string persistentDataPath;

        public static void Quit() => Debug.Log("Application.Quit");
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);

        public static void LogError(object message) => System.Console.WriteLine("Error: " + message);
    }

    public enum KeyCode { Insert }

    public static class Input
    {
        /// <summary>Keys pressed this frame; the host start sets them and the frame loop clears them.</summary>
        public static readonly HashSet<KeyCode> keysDown = new();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a)
    {
        public static readonly Color white = new(1f, 1f, 1f, 1f);
        public static readonly Color green = new(0f, 1f, 0f, 1f);
        public static readonly Color red = new(1f, 0f, 0f, 1f);
        public static readonly Color black = new(0f, 0f, 0f, 1f);
    }

    /// <summary>Looks along +z from its position, with a 60 degree vertical field of view.</summary>
    public class Camera : Behaviour
    {
        public static Camera main;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float depth = position.z - eye.z;
            float scale = Screen.height / 2f / MathF.Tan(MathF.PI / 6f) / depth;
            return new Vector3(Screen.width / 2f + (position.x - eye.x) * scale, Screen.height / 2f + (position.y - eye.y) * scale, depth);
        }
    }

    public class Texture2D : Object
    {
    }

    /// <summary>
    /// A bundle here is a text file that lists its asset names, one a line. The art is missing, so each
    /// listed name loads as a blank placeholder texture of that name.
    /// </summary>
    public class AssetBundle : Object
    {
        private string[] m_assetNames;

        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle
        {
            m_assetNames = Encoding.UTF8.GetString(binary).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        };

        public Object LoadAsset(string name) => m_assetNames.Contains(name) ? new Texture2D { name = name } : null;
    }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleCenter }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new();
        public GUIStyleState hover = new();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new();
        public GUIStyle box = new();
        public GUIStyle button = new();
    }

    /// <summary>One call that GUI drew: its kind, its text (a texture's name), where, and its colour.</summary>
    public record Drawn(string kind, string text, Rect rect, Color color);

    /// <summary>
    /// Records every call in drawn, which the frame loop empties before OnGUI. A click that the host start
    /// queues in clicks, by a control's text, is taken by the Button or Toggle with that text this frame.
    /// </summary>
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new();
        public static Color backgroundColor = Color.white;
        public static readonly List<Drawn> drawn = new();
        public static readonly HashSet<string> clicks = new();

        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(new Drawn("Label", text, position, style.normal.textColor));

        public static void DrawTexture(Rect position, Texture2D image) => drawn.Add(new Drawn("Texture", image.name, position, Color.white));

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            drawn.Add(new Drawn("Button", text, position, style.normal.textColor));
            return clicks.Remove(text);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            drawn.Add(new Drawn(value ? "Toggle on" : "Toggle off", text, position, skin.label.normal.textColor));
            return clicks.Remove(text) != value;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            drawn.Add(new Drawn("Window", text, clientRect, backgroundColor));
            func(id);
            return clientRect;
        }
    }
}
