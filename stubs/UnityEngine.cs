// Stand-in for Unity's engine core (UnityEngine): game objects in a tree of transforms, components,
// the frame loop, coroutines, time and input. A plain engine: no rendering, no audio output and no
// layout. The host (example/) runs the frames with EngineLoop.RunFrame and sets the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        [NonSerialized] private readonly int id = ++nextId;
        [NonSerialized] internal bool destroyed;

        [field: NonSerialized] public virtual string name { get; set; }

        public int GetInstanceID() => id;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object's Equals(null) is false here.
        /// Unity's Object.Equals treats a destroyed object as null, just as == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        /// <summary>
        /// Copies the object with its children and components. Fields that point inside the copied
        /// tree point at the copies; UnityEvents come back without their listeners.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map, false);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component component)
                    CopyFields(component, pair.Value, typeof(Object), map);
            // worldPositionStays is ignored, since no transform here holds a position to keep.
            copy.transform.SetParent(parent, false);
            // Woken only now, so Awake sees every field copied.
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, bool active)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform, active);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Skip(1))
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map, child.gameObject.activeSelf).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(object source, object target, Type stop, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != stop; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field not marked NonSerialized is copied, private ones included.
                    // Unity's Instantiate copies only public fields and those marked
                    // SerializeField, and leaves other private fields at their initial values.
                    if (!field.IsNotSerialized)
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out Object copy) ? copy : unityObject;
                case Events.UnityEventBase unityEvent:
                    return Activator.CreateInstance(unityEvent.GetType());
                case Array array:
                    Array arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string || value is Delegate || !type.IsSerializable)
                return value;
            // A serializable class (an EffectList, say) is copied by value, as Unity does.
            object classCopy = Activator.CreateInstance(type, true);
            CopyFields(value, classCopy, typeof(object), map);
            return classCopy;
        }

        /// <summary>Destroys at once: children first, then components, each MonoBehaviour that woke
        /// getting OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            // A Transform is skipped without a word, where Unity logs an error for an attempt to
            // destroy it.
            if (obj == null || obj is Transform) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    Destroy(child.gameObject);
                foreach (Component component in go.components.Skip(1).Reverse().ToArray())
                    Destroy(component);
                go.transform.Siblings().Remove(go.transform);
                go.transform.destroyed = true;
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                    EngineLoop.Send(behaviour, "OnDestroy");
            }
            obj.destroyed = true;
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);
    }

    public sealed class GameObject : Object
    {
        /// <summary>The transform is always first.</summary>
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private bool active;

        public GameObject(string name, params Type[] components)
            : this(name, components.Contains(typeof(RectTransform)), true)
        {
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        internal GameObject(string name, bool rect, bool active)
        {
            this.name = name;
            this.active = active;
            Attach(rect ? new RectTransform() : new Transform());
            Transform.roots.Add(transform);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy =>
            !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            // No OnEnable or OnDisable is ever sent in this stub. Turning an object off just stops
            // its Update and its coroutines, while Unity calls OnDisable, and OnEnable when the
            // object is turned back on.
            if (value) EngineLoop.Wake(this);
        }

        internal Component Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) EngineLoop.behaviours.Add(behaviour);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            EngineLoop.Wake(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && (includeInactive || t.gameObject.activeInHierarchy)) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Transform : Component
    {
        /// <summary>Objects with no parent, in the order they were made: the scene's tree order.</summary>
        internal static readonly List<Transform> roots = new List<Transform>();
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent => parentTransform;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Siblings().Remove(this);
            parentTransform = newParent;
            Siblings().Add(this);
            if (gameObject.activeInHierarchy) EngineLoop.Wake(gameObject);
        }

        internal List<Transform> Siblings() => parentTransform != null ? parentTransform.children : roots;
        public int GetSiblingIndex() => Siblings().IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings();
            siblings.Remove(this);
            siblings.Insert(Math.Min(Math.Max(index, 0), siblings.Count), this);
        }
    }

    /// <summary>Keeps what is set on it. With no layout, its rect is its sizeDelta.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta, anchoredPosition, offsetMin, offsetMax;

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so changing it sends no message. In Unity, enabled is a
        /// property whose change calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            // The coroutine starts even when its object is inactive. It runs to its first yield
            // and is then dropped by RunFrame. Unity refuses to start a coroutine on an inactive
            // object and logs an error instead.
            if (EngineLoop.Step(coroutine)) EngineLoop.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int steppedFrame;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The host's side of the engine: one call runs a frame.</summary>
    public static class EngineLoop
    {
        /// <summary>Every MonoBehaviour in the order it was added.</summary>
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Start and Update of every active behaviour in the order they were added, the
        /// coroutines, then this frame's input is cleared.</summary>
        public static void RunFrame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.destroyed || !behaviour.enabled || !behaviour.awoken
                    || !behaviour.gameObject.activeInHierarchy) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                if (!behaviour.destroyed) Send(behaviour, "Update");
            }
            // A coroutine stops with its object, as in Unity.
            coroutines.RemoveAll(c => c.owner == null || !c.owner.gameObject.activeInHierarchy);
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.steppedFrame < Time.frameCount && Time.time >= coroutine.resumeAt && !Step(coroutine))
                    coroutines.Remove(coroutine);
            }
            Input.EndFrame();
        }

        /// <summary>Runs the coroutine to its next yield; false once it has ended.</summary>
        internal static bool Step(Coroutine coroutine)
        {
            coroutine.steppedFrame = Time.frameCount;
            try
            {
                if (!coroutine.routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("[Error  : Unity] " + e);
                return false;
            }
            // Only WaitForSeconds delays a coroutine. Any other yielded value, including a nested
            // IEnumerator, a Coroutine or WaitForEndOfFrame, resumes on the next frame without
            // being run or waited on. Unity, by contrast, runs a yielded IEnumerator as a nested
            // coroutine and waits for it to finish.
            coroutine.resumeAt = Time.time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
            return true;
        }

        /// <summary>Awake for every behaviour of the active part of the tree that has not woken yet.</summary>
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour.awoken || behaviour.destroyed) continue;
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            foreach (Transform child in go.transform.children.ToArray())
                Wake(child.gameObject);
        }

        /// <summary>Calls the behaviour's own method of that name, if it has one; an exception is
        /// logged and the frame goes on, as Unity does.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            try { method?.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { System.Console.WriteLine("[Error  : Unity] " + e.InnerException); }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Every frame lasts a fixed 0.02 seconds, so 50 frames make one second of Time.time. In
        /// Unity, deltaTime follows the real frame time and the time scale.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float unscaledDeltaTime => deltaTime;
    }

    /// <summary>Set by the host; a key press and the wheel last one frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static Vector2 mouseScrollDelta { get; set; }
        /// <summary>
        /// A Vector2 in this stub, while Unity's Input.mousePosition is a Vector3.
        /// </summary>
        public static Vector2 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        /// <summary>The host presses one key at a time, so a key is held only on the frame it goes down.</summary>
        public static bool GetKey(KeyCode key) => pressed.Contains(key);
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void EndFrame()
        {
            pressed.Clear();
            mouseScrollDelta = default;
        }
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host ends when it sees it.</summary>
        public static bool quitRequested { get; private set; }
        public static void Quit() => quitRequested = true;
    }

    /// <summary>
    /// With no renderer, the screen is the text it shows: each active text in tree order, each
    /// active toggle as [x] or [ ].
    /// </summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => File.WriteAllText(filename, ScreenText());

        public static string ScreenText()
        {
            StringBuilder screen = new StringBuilder();
            foreach (Transform root in Transform.roots.ToArray())
            {
                foreach (Behaviour shown in root.GetComponentsInChildren<Behaviour>())
                {
                    if (!shown.enabled) continue;
                    if (shown is TMPro.TMP_Text text && !string.IsNullOrEmpty(text.text))
                        screen.AppendLine(text.text);
                    else if (shown is UI.Toggle toggle)
                        screen.AppendLine(toggle.isOn ? "[x]" : "[ ]");
                }
            }
            return screen.ToString();
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With no layout, no rect has a place on the screen, so no point is inside one.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => false;
    }

    public class Camera : Behaviour { }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.gameObject.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public float minDistance = 1f;
        public float maxDistance = 500f;
    }

    public class Sprite : Object { }
    public class Material : Object { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static class Mathf
    {
        public static float Min(params float[] values) => values.Min();
        public static float Max(float a, float b) => Math.Max(a, b);
        /// <summary>
        /// With min above max, this returns max: Clamp(0, 5, 3) gives Max(0, 5) = 5, then Min(5, 3)
        /// = 3. Unity's Mathf.Clamp checks min first and returns 5 for the same call.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static float Abs(float f) => Math.Abs(f);
    }

    /// <summary>Unity's key codes, with Unity's numbers.</summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
