// Stand-in for the Unity engine: objects, game objects and components, the transform tree, copying (Instantiate),
// destroying, the frame loop (Engine.Frame, run by the host), Time, Input (fed by the host) and the small value types.
// There is no renderer and no layout engine: sizes and positions are what was set.
using System.Collections;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool Destroyed;

        public Object()
        {
        }

        public Object(IntPtr pointer) : base(pointer)
        {
        }

        public virtual string name { get; set; } = "";

        public int GetInstanceID() => _id;

        private static bool Alive(Object o) => o is not null && !o.Destroyed;

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.DestroyLater(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow() => Destroyed = true;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Copy(original, parent);

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _active = true;

        public GameObject(string name) : this(name, null)
        {
            // A new object gets a RectTransform here, while Unity's new GameObject gets a plain
            // Transform. Every object in this stub therefore has the anchoredPosition and
            // sizeDelta that Offset and rect read.
            Attach(new RectTransform());
            Engine.Roots.Add(this);
        }

        internal GameObject(string name, object bare) => this.name = name;

        public Transform transform => (Transform)Components[0];

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && !Destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public SceneManagement.Scene scene => new(!Destroyed);

        public void SetActive(bool value)
        {
            if (_active == value)
            {
                return;
            }
            // Only becoming active is reported. Unity also calls OnDisable when an object leaves
            // the active hierarchy, but this stub calls nothing on deactivation.
            var was = activeInHierarchy;
            _active = value;
            if (!was && activeInHierarchy)
            {
                Engine.Wake(this);
            }
        }

        internal void SetActiveQuietly(bool value) => _active = value;

        internal void Attach(Component c)
        {
            c.gameObject = this;
            Components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Engine.Create(typeof(T));
            Attach(c);
            // Only OnEnable runs here. Unity also calls Awake when a component is added, and Start
            // before its first Update, and this stub never calls either.
            if (c is Behaviour { enabled: true } b && activeInHierarchy)
            {
                Engine.Call(b, "OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() where T : class => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object first, then its children depth first; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    return;
                }
                found.AddRange(go.Components.OfType<T>());
                foreach (var child in go.transform.Children.ToList())
                {
                    Walk(child.gameObject);
                }
            }
            Walk(this);
            return found.ToArray();
        }

        /// <summary>
        /// Children go first and every component is only flagged as destroyed. Unity would also
        /// call OnDisable and OnDestroy on the behaviours, which this stub never does.
        /// </summary>
        internal override void DestroyNow()
        {
            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            transform.Detach();
            foreach (var c in Components)
            {
                c.Destroyed = true;
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public Component()
        {
        }

        public Component(IntPtr pointer) : base(pointer)
        {
        }

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : class => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            gameObject.Components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public Behaviour()
        {
        }

        public Behaviour(IntPtr pointer) : base(pointer)
        {
        }

        public bool enabled
        {
            get => _enabled;
            set
            {
                var was = _enabled;
                _enabled = value;
                // Turning a behaviour off calls nothing here, unlike Unity, which calls OnDisable.
                if (!was && value && gameObject.activeInHierarchy)
                {
                    Engine.Call(this, "OnEnable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour()
        {
        }

        public MonoBehaviour(IntPtr pointer) : base(pointer)
        {
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>No layout engine: the sizes are already what was set.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new();

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// worldPositionStays is ignored and the position always stays local. Under a new parent,
        /// TransformPoint therefore shifts by that parent's anchored positions, whereas Unity given
        /// true keeps the world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var go = gameObject;
            var was = go.activeInHierarchy;
            Detach();
            _parent = p;
            if (p is null)
            {
                Engine.Roots.Add(go);
            }
            else
            {
                p.Children.Add(this);
            }
            if (!was && go.activeInHierarchy)
            {
                Engine.Wake(go);
            }
        }

        internal void Detach()
        {
            if (_parent is null)
            {
                Engine.Roots.Remove(gameObject);
            }
            else
            {
                _parent.Children.Remove(this);
            }
            _parent = null;
        }

        internal void AdoptQuietly(Transform child)
        {
            child._parent = this;
            Children.Add(child);
        }

        /// <summary>A child by name, or by a path of names; inactive children too.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t?.Children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        private List<Transform> Siblings => _parent?.Children ?? Engine.Roots.Select(r => r.transform).ToList();

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, unlike Unity, which also reorders root objects
            // within the scene.
            if (_parent is null)
            {
                return;
            }
            _parent.Children.Remove(this);
            _parent.Children.Insert(Math.Clamp(index, 0, _parent.Children.Count), this);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t is not null; t = t._parent)
            {
                if (ReferenceEquals(t, p))
                {
                    return true;
                }
            }
            return false;
        }

        private Vector3 Offset
        {
            get
            {
                var offset = Vector3.zero;
                for (var t = this; t is not null; t = t._parent)
                {
                    if (t is RectTransform rt)
                    {
                        offset = offset + new Vector3(rt.anchoredPosition.x, rt.anchoredPosition.y);
                    }
                }
                return offset;
            }
        }

        /// <summary>
        /// Only the anchored positions of this transform and its ancestors are added, leaving out
        /// the rotation, scale, pivot and anchors that Unity's TransformPoint uses. For example, a
        /// child at (5, 0) under a parent at (10, 2) maps (1, 1) to (16, 3).
        /// </summary>
        public Vector3 TransformPoint(Vector3 position) => position + Offset;

        public Vector3 InverseTransformPoint(Vector3 position) => position - Offset;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; } = Vector2.one;
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition { get; set; }

        /// <summary>The size, as the host's menu set it.</summary>
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// The rect is always centred and sized by sizeDelta alone, so a size of (200, 50) gives x
        /// -100 and y -25. Unity derives it from the anchors and pivot as well.
        /// </summary>
        public Rect rect => new(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public static class Resources
    {
        /// <summary>
        /// Only components under the scene roots are found, inactive ones included. Unity also
        /// returns assets and loaded objects outside any scene, and it accepts GameObject as T.
        /// Here GameObject finds nothing, because only components are searched.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.Roots.ToList().SelectMany(r => r.GetComponentsInChildren<T>(true)).ToArray();
    }

    /// <summary>The engine's frame loop and object bookkeeping; the host runs Frame once a frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Roots = new();
        private static readonly List<Object> Later = new();

        internal static void DestroyLater(Object obj) => Later.Add(obj);

        /// <summary>One frame: Update of every enabled behaviour of an active object, the end-of-frame destroys, then time moves on.</summary>
        public static void Frame()
        {
            foreach (var root in Roots.ToList())
            {
                Update(root);
            }
            foreach (var obj in Later.ToList())
            {
                Object.DestroyImmediate(obj);
            }
            Later.Clear();
            Input.EndFrame();
            Time.frameCount++;
            // Time advances a fixed 0.1 second per frame whatever the real time, unlike Unity's
            // clock.
            Time.unscaledTime += 0.1f;
        }

        private static void Update(GameObject go)
        {
            if (!go.activeSelf || go.Destroyed)
            {
                return;
            }
            foreach (var b in go.Components.OfType<Behaviour>().ToList())
            {
                if (b.enabled && !b.Destroyed)
                {
                    Call(b, "Update");
                }
            }
            foreach (var child in go.transform.Children.ToList())
            {
                Update(child.gameObject);
            }
        }

        /// <summary>OnEnable of every enabled behaviour of an object that has just become active, and of its active children.</summary>
        internal static void Wake(GameObject go)
        {
            foreach (var b in go.Components.OfType<Behaviour>().ToList())
            {
                if (b.enabled && !b.Destroyed && go.activeInHierarchy)
                {
                    Call(b, "OnEnable");
                }
            }
            foreach (var child in go.transform.Children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    Wake(child.gameObject);
                }
            }
        }

        /// <summary>A message such as Update, found by name whatever its access, as the engine does; its failure is logged.</summary>
        internal static void Call(Behaviour b, string message)
        {
            for (var t = b.GetType(); t is not null; t = t.BaseType)
            {
                var method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method is null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(b, null);
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine($"[Exception:Unity] {e.InnerException}");
                }
                return;
            }
        }

        /// <summary>A component; one of a plug-in's own types must be registered with Il2Cpp first.</summary>
        internal static Component Create(Type type)
        {
            if (type.GetConstructor(new[] { typeof(IntPtr) }) is not { } native || type.Assembly == typeof(Engine).Assembly)
            {
                return (Component)Activator.CreateInstance(type);
            }
            if (!ClassInjector.IsRegistered(type))
            {
                throw new InvalidOperationException($"{type.FullName} is not registered in Il2Cpp.");
            }
            return (Component)native.Invoke(new object[] { ClassInjector.NewPointer() });
        }
    }

    /// <summary>Instantiate: the whole tree with every component; references inside it point at the copies.</summary>
    internal static class Cloner
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly HashSet<Type> Identity = new() { typeof(Il2CppObjectBase), typeof(Object), typeof(Component), typeof(Transform) };

        internal static T Copy<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = Tree(source, map);
            foreach (var (from, to) in map.ToList())
            {
                if (from is Component)
                {
                    Fields(from, to, map);
                }
            }
            copy.name = source.name + "(Clone)";
            // Placed asleep, then woken where it lands, so its OnEnable runs only under an active parent.
            copy.SetActiveQuietly(false);
            copy.transform.SetParent(parent, false);
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        private static GameObject Tree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, null);
            go.SetActiveQuietly(source.activeSelf);
            map[source] = go;
            foreach (var c in source.Components)
            {
                var copy = Engine.Create(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                go.transform.AdoptQuietly(Tree(child.gameObject, map).transform);
            }
            return go;
        }

        private static void Fields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t is not null && !Identity.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                // Every instance field is copied, private and non-serialized ones too, while
                // Unity's Instantiate copies only serialized fields.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(to, Map(f.GetValue(from), map));
                }
            }
        }

        private static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null or string or ValueType or Delegate:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Events.UnityEventBase e:
                    return e.Copy(o => (Object)Map(o, map));
                case IList list:
                    var items = list is Array array ? Array.CreateInstance(value.GetType().GetElementType()!, array.Length) : (IList)Activator.CreateInstance(value.GetType());
                    for (var i = 0; i < list.Count; i++)
                    {
                        if (items is Array a)
                        {
                            a.SetValue(Map(list[i], map), i);
                        }
                        else
                        {
                            items.Add(Map(list[i], map));
                        }
                    }
                    return items;
                default:
                    var clone = CloneMethod.Invoke(value, null);
                    Fields(value, clone, map);
                    return clone;
            }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The player's keys and mouse, fed by the host before each frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new();
        private static readonly HashSet<KeyCode> Held = new();
        private static readonly HashSet<int> ButtonsUp = new();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Names of the connected gamepads, set by the host.</summary>
        public static string[] JoystickNames { get; set; } = [];

        public static bool anyKey => Held.Count > 0 || Down.Count > 0;
        public static bool anyKeyDown => Down.Count > 0;

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => ButtonsUp.Contains(button);
        public static string[] GetJoystickNames() => JoystickNames;

        /// <summary>The key goes down this frame, the others are held.</summary>
        public static void Press(KeyCode key, params KeyCode[] held)
        {
            Down.Add(key);
            Held.UnionWith(held);
        }

        /// <summary>A mouse button released this frame, as at the end of a click.</summary>
        public static void Release(int button) => ButtonsUp.Add(button);

        internal static void EndFrame()
        {
            Down.Clear();
            Held.Clear();
            ButtonsUp.Clear();
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new(1f, 1f, 1f);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);

        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Equality here is exact, unlike Unity, whose == also accepts vectors within a small
        /// tolerance.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
        public float yMin => y;
        public float yMax => y + height;
        public Vector2 size => new(width, height);
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310,
        AltGr = 313,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene
    {
        private readonly bool _valid;

        public Scene(bool valid) => _valid = valid;

        public bool IsValid() => _valid;
    }
}

namespace UnityEngine.Localization
{
    public readonly struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;
        public string Code { get; }
    }

    public class Locale
    {
        public Locale(string code) => Identifier = new LocaleIdentifier(code);
        public LocaleIdentifier Identifier { get; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        /// <summary>The game's language, set by the host.</summary>
        public static Locale SelectedLocale { get; set; }
    }
}
