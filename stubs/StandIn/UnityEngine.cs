// Stand-in for UnityEngine's core (the engine that runs the game): objects with Unity's fake null, game
// objects, components, the scene and its prefabs, Instantiate with references remapped into the copy,
// transforms and rect transforms with Unity's anchor maths, and the few statics the plug-in reads. Not
// the real engine: nothing is rendered; a frame is StandIn.Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    /// <summary>
    /// Models Unity's core objects in memory. A GameObject keeps its components in a list whose
    /// first entry is its Transform, and that Transform is swapped for a RectTransform when a UI
    /// component is added. The Scene lists hold the root objects and the inactive prefabs, and
    /// every search walks those trees depth first. Instantiate copies a tree through Cloner, then
    /// points references that led inside the original at their copies. Destroying an object only
    /// marks it, so the overloaded == treats it as null from then on.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft, LowerCenter }
    public enum FilterMode { Point }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect }

    public class Object : Il2CppSystem.Object
    {
        internal bool Destroyed;
        private string _name = "";

        public Object() { }
        public Object(nint pointer) : base(pointer) { }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        internal bool KeptOnLoad;

        public int GetInstanceID() => (int)Pointer;

        public static bool operator ==(Object x, Object y) => Dead(x) ? Dead(y) : !Dead(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && Dead(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        private static bool Dead(Object o) => o is null || o.Destroyed;
        /// <summary>
        /// Gives the bare name, unlike Unity, which adds the object's type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = Cloner.Clone(source);
            var copy = (GameObject)map[source];
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            else Scene.Roots.Add(copy);
            return (T)map[original];
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
            {
                go.transform.Detach();
                go.Kill();
            }
            else if (obj is Transform)
                throw new InvalidOperationException("A Transform can't be destroyed; destroy its GameObject.");
            else if (obj is Component component)
            {
                component.gameObject.Components.Remove(component);
                component.Destroyed = true;
            }
            else if (obj != null) obj.Destroyed = true;
        }

        /// <summary>
        /// Only a flag is set in this stub. Unity moves the root object into its separate
        /// DontDestroyOnLoad scene, but here the object stays in Scene.Roots and the scene searches
        /// still find it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => target.KeptOnLoad = true;

        public static T FindObjectOfType<T>() where T : Object =>
            Scene.Objects(Scene.Roots, false).SelectMany(g => g.Components).OfType<T>().FirstOrDefault();
    }

    // The loaded scene's root objects, and the prefabs, which live inactive outside it.
    internal static class Scene
    {
        internal static readonly List<GameObject> Roots = new();
        internal static readonly List<GameObject> Prefabs = new();

        internal static IEnumerable<GameObject> Objects(IEnumerable<GameObject> roots, bool inactiveToo) =>
            roots.ToList().SelectMany(root => root.Tree(inactiveToo));
    }

    public static class Resources
    {
        /// <summary>
        /// Only components are gathered here. Asking for GameObject or any other type that is not a
        /// component, such as Texture, gives an empty array, unlike Unity, which returns every
        /// loaded object of that type, assets included.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Scene.Objects(Scene.Roots.Concat(Scene.Prefabs), true).SelectMany(g => g.Components).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        internal bool ActiveSelf = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Attach(new Transform());
            if (inScene) Scene.Roots.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf => ActiveSelf;
        public bool activeInHierarchy => ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes in this stub; unlike Unity, no OnEnable or OnDisable message
        /// reaches the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => ActiveSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Il2CppSystem.Type componentType) => AddComponent(componentType.Managed);

        internal Component AddComponent(Type type)
        {
            if (!ClassInjector.IsKnown(type))
                throw new InvalidOperationException($"{type.Name} was not registered with IL2CPP.");
            if (type == typeof(RectTransform)) return NeedRect();
            var component = (Component)Il2CppObjectBase.Create(type);
            if (component is Behaviour && NeedsRect(type)) NeedRect();
            Attach(component);
            return component;
        }

        private static bool NeedsRect(Type type) =>
            typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas);

        // Adding a UI component turns the Transform into a RectTransform, children and place kept.
        private RectTransform NeedRect()
        {
            if (transform is RectTransform rect) return rect;
            var old = transform;
            rect = new RectTransform { Owner = this };
            Components[0] = rect;
            rect.Parent = old.Parent;
            if (old.Parent != null) old.Parent.Children[old.Parent.Children.IndexOf(old)] = rect;
            rect.Children.AddRange(old.Children);
            foreach (var child in rect.Children) child.Parent = rect;
            old.Destroyed = true;
            return rect;
        }

        internal void Attach(Component component)
        {
            component.Owner = this;
            Components.Add(component);
        }

        public T GetComponent<T>()
        {
            foreach (var component in Components)
                if (component is T found) return found;
            return default;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.Components).OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.Components).OfType<T>().ToArray();

        // This object and its descendants, depth first in sibling order; inactive branches only when asked.
        internal IEnumerable<GameObject> Tree(bool inactiveToo)
        {
            if (!inactiveToo && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.Children.ToList())
            foreach (var go in child.gameObject.Tree(inactiveToo))
                yield return go;
        }

        internal void Kill()
        {
            Destroyed = true;
            foreach (var component in Components) component.Destroyed = true;
            foreach (var child in transform.Children) child.gameObject.Kill();
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        public Component() { }
        public Component(nint pointer) : base(pointer) { }

        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public override string name { get => Owner.name; set => Owner.name = value; }

        public T GetComponent<T>() => Owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => Owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(nint pointer) : base(pointer) { }

        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !Destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(nint pointer) : base(pointer) { }
    }

    public class Transform : Component
    {
        internal Transform Parent;
        internal readonly List<Transform> Children = new();
        private Vector3 _localPosition;

        public Transform parent => Parent;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        private List<Transform> Siblings => Parent != null ? Parent.Children : null;

        public int GetSiblingIndex() => Parent != null ? Parent.Children.IndexOf(this) : Scene.Roots.IndexOf(gameObject);

        public void SetSiblingIndex(int index)
        {
            var siblings = Siblings;
            // A root object keeps its place in this stub, unlike Unity, where SetSiblingIndex on a
            // root also reorders the scene's root objects.
            if (siblings == null) return;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            Detach();
            Parent = parent;
            if (parent != null) parent.Children.Add(this);
            else Scene.Roots.Add(gameObject);
            if (worldPositionStays) localPosition = parent != null ? parent.InverseTransformPoint(world) : world;
        }

        internal void Detach()
        {
            if (Parent != null) Parent.Children.Remove(this);
            else if (!Scene.Roots.Remove(gameObject)) Scene.Prefabs.Remove(gameObject);
            Parent = null;
        }

        // A path of child names separated by '/', inactive children included.
        public Transform Find(string n)
        {
            var at = this;
            foreach (var part in n.Split('/'))
            {
                at = at.Children.FirstOrDefault(c => c.name == part);
                if (at == null) return null;
            }
            return at;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var at = this; at != null; at = at.Parent)
                if (ReferenceEquals(at, parent)) return true;
            return false;
        }

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        // No rotation or scale anywhere here: a point moves by the positions up the hierarchy.
        public Vector3 position => Parent != null ? Parent.TransformPoint(localPosition) : localPosition;
        public Vector3 TransformPoint(Vector3 point) => position + point;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    // Unity's anchor maths: the rect follows the parent's rect, the anchors, sizeDelta and pivot.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);

        // A root canvas covers the 1280x720 screen, its centre in the middle.
        private bool IsScreen => Parent == null && gameObject.GetComponent<Canvas>() != null;
        private Rect ParentRect => Parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                if (IsScreen) return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
                var parentRect = ParentRect;
                var size = new Vector2(parentRect.width * (anchorMax.x - anchorMin.x) + sizeDelta.x,
                    parentRect.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                var p = ParentRect;
                return new Vector2(p.xMin + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                    p.yMin + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get => IsScreen ? new Vector2(Screen.width / 2f, Screen.height / 2f) : AnchorReference + anchoredPosition;
            set => anchoredPosition = (Vector2)value - AnchorReference;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Vector2.Scale(shift, pivot);
            }
        }
    }

    // Copies a hierarchy the way Instantiate does: every component field for field; a reference to an
    // object inside the copied tree points at its copy; lists, arrays and events are copied; an event
    // keeps its persistent calls but not its runtime listeners.
    internal static class Cloner
    {
        internal static Dictionary<Object, Object> Clone(GameObject source)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Copy(source, map);
            foreach (var (from, to) in map.ToList())
                if (from is Component) Remap(to, map);
            return map;
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { ActiveSelf = source.ActiveSelf, hideFlags = source.hideFlags };
            copy.Components.Clear();
            map[source] = copy;
            foreach (var component in source.Components)
            {
                var clone = (Component)component.Copy();
                if (clone is Transform t)
                {
                    t.Parent = null;
                    typeof(Transform).GetField(nameof(Transform.Children), BindingFlags.Instance | BindingFlags.NonPublic)
                        .SetValue(t, new List<Transform>());
                }
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.Children)
            {
                var childCopy = Copy(child.gameObject, map).transform;
                childCopy.Parent = copy.transform;
                copy.transform.Children.Add(childCopy);
            }
            return copy;
        }

        private static void Remap(Object copy, Dictionary<Object, Object> map)
        {
            for (var type = copy.GetType(); type != typeof(Transform) && type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(copy);
                    var mapped = Map(value, map);
                    if (!ReferenceEquals(value, mapped)) field.SetValue(copy, mapped);
                }
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case ICopyable copyable: return copyable.CopyWith(v => Map(v, map));
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(Map(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(Map(item, map));
                    return listCopy;
                default: return value;
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        // Lays out every layout group and fitter in the scene, children before their parents.
        public static void ForceUpdateCanvases()
        {
            foreach (var root in Scene.Roots.ToList()) UI.LayoutPass.Run(root);
        }
    }

    public class Camera : Behaviour { }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity reports the current size of the game window.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public static class RectTransformUtility
    {
        // Screen space and world space are the same here: the screen canvas sits at the screen's centre.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var local = (Vector2)rect.InverseTransformPoint(screenPoint);
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color) =>
            $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";

        private static int Byte(float channel) => Mathf.RoundToInt(Mathf.Clamp(channel, 0f, 1f) * 255f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color clear => new(0f, 0f, 0f, 0f);
        public static Color white => new(1f, 1f, 1f, 1f);

        /// <summary>
        /// Gives a hex colour with an optional alpha suffix, unlike Unity, which prints all four
        /// channels with decimals in the form RGBA(r, g, b, a).
        /// </summary>
        public override string ToString() => "#" + ColorUtility.ToHtmlStringRGB(this) + (a < 1f ? $"@{a:0.##}" : "");
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);

        public override string ToString() => $"({x:0.#}, {y:0.#})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new(xmin, ymin, xmax - xmin, ymax - ymin);

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 min => new(xMin, yMin);
        public Vector2 max => new(xMax, yMax);
        public Vector2 center => new(x + width / 2f, y + height / 2f);

        public override string ToString() => $"({x:0.#}, {y:0.#}, {width:0.#}x{height:0.#})";
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    // Nothing is rendered here, so a texture and a sprite keep none of what they are given.
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) => new();
    }
}
