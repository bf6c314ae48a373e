// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Transform; only what GarneBex and the stand-ins use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }

    public static bool operator ==(Object x, Object y) => x is null || x.destroyed ? y is null || y.destroyed : (object)x == y;
    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object exists) => exists != null;

    /// <summary>
    /// Destruction happens at once here; Unity's Destroy waits until the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj) { if (obj) obj.Kill(); }
    public static void DestroyImmediate(Object obj) => Destroy(obj);
    internal virtual void Kill() => destroyed = true;
    internal Object Clone() => (Object)MemberwiseClone();

    // Copies like Unity: the whole hierarchy, with references inside it pointing at the copies.
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object
    {
        var go = original as GameObject ?? (original as Component)?.gameObject;
        var map = new Dictionary<object, object>();
        if (go is null) map[original] = original.Clone(); else go.Collect(map);
        foreach (var o in map.Values) Fix(o, map);
        var root = (Object)map[(object)go ?? original];
        root.name += "(Clone)";
        if (root is GameObject g)
        {
            GameObject.live.AddRange(map.Values.OfType<GameObject>());
            g.transform._parent = null;
            g.transform.SetParent(parent, false);
        }
        return (T)map[original];
    }

    static void Fix(object o, Dictionary<object, object> map)
    {
        for (var t = o.GetType(); t != typeof(Object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                f.SetValue(o, Dup(f.GetValue(o), map));
    }

    static object Dup(object v, Dictionary<object, object> map)
    {
        // Every field is copied, private and non-serialized ones included, and collections other
        // than arrays and List<T>, such as dictionaries, stay shared with the original; Unity
        // copies only serialized fields.
        switch (v)
        {
            case Object o: return map.TryGetValue(o, out var c) ? c : o;
            // Listeners added from code are not copied, as in Unity.
            case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
            case Array { Rank: 1 } a:
                var b = (Array)a.Clone();
                for (var i = 0; i < b.Length; i++) b.SetValue(Dup(b.GetValue(i), map), i);
                return b;
            case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                var n = (IList)Activator.CreateInstance(l.GetType(), l);
                for (var i = 0; i < n.Count; i++) n[i] = Dup(n[i], map);
                return n;
            default: return v;
        }
    }

    static IEnumerable<Component> All(bool inactive) => GameObject.live.Where(g => inactive || g.activeInHierarchy).SelectMany(g => g.components).ToArray();
    /// <summary>
    /// Only components of live GameObjects are searched, so asking for GameObject or a
    /// ScriptableObject type finds nothing here, unlike in Unity.
    /// </summary>
    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => All(includeInactive).OfType<T>().ToArray();
    public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => All(includeInactive).OfType<T>().FirstOrDefault();
    public static Object FindAnyObjectByType(Type type) => All(false).FirstOrDefault(type.IsInstanceOfType);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> live = new();
    internal List<Component> components = new();
    public int layer;
    public bool activeSelf { get; private set; } = true;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        live.Add(this);
        Bind(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (var t in components)
            if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => activeSelf && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        activeSelf = value;
        WakeTree();
    }

    // Awake runs once, when the object is (or first becomes) active in the hierarchy.
    internal void WakeTree()
    {
        if (!activeInHierarchy) return;
        foreach (var c in components.ToArray()) c.Wake();
        foreach (var t in transform.children.ToArray()) t.gameObject.WakeTree();
    }

    Component Bind(Component c)
    {
        c.gameObject = this;
        components.Add(c);
        if (activeInHierarchy) c.Wake();
        return c;
    }

    public Component AddComponent(Type componentType) => Bind((Component)Activator.CreateInstance(componentType, true));
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

    IEnumerable<GameObject> Tree(bool all) =>
        all || activeInHierarchy ? transform.children.SelectMany(c => c.gameObject.Tree(all)).Prepend(this) : [];

    internal void Collect(Dictionary<object, object> map)
    {
        map[this] = Clone();
        foreach (var c in components)
        {
            var k = (Component)c.Clone();
            k.awoken = false;
            map[c] = k;
        }
        foreach (var t in transform.children) t.gameObject.Collect(map);
    }

    internal override void Kill()
    {
        base.Kill();
        live.Remove(this);
        foreach (var c in components) c.destroyed = true;
        foreach (var t in transform.children.ToArray()) t.gameObject.Kill();
        transform._parent?.children.Remove(transform);
    }
}

public class Component : Object
{
    internal bool awoken;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject?.transform;
    public override string name { get => gameObject is null ? base.name : gameObject.name; set { if (gameObject is null) base.name = value; else gameObject.name = value; } }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    internal override void Kill()
    {
        base.Kill();
        gameObject?.components.Remove(this);
    }

    // Calls Awake through reflection, so Harmony patches on it run.
    internal void Wake()
    {
        // Only Awake is ever called in this stub; OnEnable, Start and Update, which Unity also
        // calls, never run.
        if (awoken) return;
        awoken = true;
        for (var t = GetType(); t != null; t = t.BaseType)
        {
            var m = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m is null) continue;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return;
        }
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour { }

public class Transform : Component
{
    internal Transform _parent;
    internal List<Transform> children = new();
    public Vector3 localPosition, localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;

    public Transform parent { get => _parent; set => SetParent(value); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    /// <summary>
    /// Only a direct child's name matches here, while Unity's Find also follows a path of names
    /// split by slashes.
    /// </summary>
    public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

    public Vector3 position { get => _parent ? _parent.TransformPoint(localPosition) : localPosition; set => localPosition = _parent ? _parent.InverseTransformPoint(value) : value; }
    public Quaternion rotation { get => _parent ? _parent.rotation * localRotation : localRotation; set => localRotation = _parent ? Quaternion.Inverse(_parent.rotation) * value : value; }
    public Vector3 lossyScale => _parent ? Vector3.Scale(_parent.lossyScale, localScale) : localScale;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 position)
    {
        var p = localRotation * Vector3.Scale(localScale, position) + localPosition;
        return _parent ? _parent.TransformPoint(p) : p;
    }
    public Vector3 TransformVector(Vector3 vector)
    {
        var v = localRotation * Vector3.Scale(localScale, vector);
        return _parent ? _parent.TransformVector(v) : v;
    }
    public Vector3 InverseTransformPoint(Vector3 position)
    {
        var p = (_parent ? _parent.InverseTransformPoint(position) : position) - localPosition;
        var v = Quaternion.Inverse(localRotation) * p;
        return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
    }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        Vector3 p = position, s = lossyScale;
        var r = rotation;
        _parent?.children.Remove(this);
        _parent = parent;
        parent?.children.Add(this);
        if (worldPositionStays)
        {
            position = p;
            rotation = r;
            var ps = parent ? parent.lossyScale : Vector3.one;
            localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }
        gameObject?.WakeTree();
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    public int GetSiblingIndex() => _parent ? _parent.children.IndexOf(this) : 0;
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public void SetSiblingIndex(int index)
    {
        // A root object reports sibling index 0 and cannot be moved here, whereas Unity orders
        // root objects within their scene.
        if (!_parent) return;
        var list = _parent.children;
        list.Remove(this);
        list.Insert(Math.Clamp(index, 0, list.Count), this);
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f), anchoredPosition, sizeDelta = new(100f, 100f), offsetMin, offsetMax;
}
