// Stand-in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour and their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeFlag = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(typeof(Transform), name) { }
        internal GameObject(Type transformType, string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            tr = (Transform)Engine.Create(transformType);
            tr.go = this;
            this.components.Add(tr);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tr; t != null; t = t.parentT)
                    if (!t.go.activeFlag) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            // Calling this on a destroyed object just returns here. Unity throws a
            // MissingReferenceException for a destroyed GameObject.
            if (value == activeFlag || destroyed) return;
            Engine.ChangeHierarchy(this, () => activeFlag = value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == tr.GetType() ? tr : Engine.ReplaceTransform(this, type);
            Component c = Engine.Create(type);
            c.go = this;
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.behaviours.Add(mb);
                if (activeInHierarchy) { Engine.Awake(mb); Engine.UpdateEnabledState(mb); }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T) return (T)(object)c;
            return default(T);
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> result) { GetComponentsInChildren(false, result); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            foreach (GameObject g in Engine.Subtree(this, !includeInactive))
                foreach (Component c in g.components) if (c is T) result.Add((T)(object)c);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.tr; } }
        public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && !destroyed) Engine.UpdateEnabledState(mb);
            }
        }
    }

    // Awake, OnEnable, Start, Update, OnDisable and OnDestroy are found by name (any visibility).
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledState; // enabledState: OnEnable called and not yet OnDisable

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName);
            if (m == null || m.GetParameters().Length != 0) throw new MissingMethodException(GetType().Name, methodName);
            return Coroutines.Start(this, (IEnumerator)m.Invoke(this, null));
        }
        public void StopAllCoroutines() { Coroutines.Stop(this); }

        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }

        public static void print(object message) { Debug.Log(message); }
    }

    // The engine side of the stand-in: object registry, messages, activation, destruction.
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static Component Create(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("Cannot add component of type " + type);
            return (Component)Activator.CreateInstance(type, true);
        }

        // Parameterless instance method by name (any visibility, on the type or a base), cached per type.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methodCache[key] = m;
            return m;
        }

        internal static object Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null) return null;
            // An exception thrown by a message such as Awake, OnEnable or OnDestroy propagates
            // here to whatever caused the message. Unity instead logs exceptions from script
            // messages and carries on.
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        // Brings OnEnable/OnDisable in line with enabled && activeInHierarchy.
        internal static void UpdateEnabledState(MonoBehaviour mb)
        {
            if (!mb.awoken || mb.destroyed) return;
            bool should = mb.enabledFlag && mb.go.activeInHierarchy;
            if (should == mb.enabledState) return;
            mb.enabledState = should;
            Send(mb, should ? "OnEnable" : "OnDisable");
        }

        // Objects of the subtree in hierarchy order; activeOnly skips inactive objects and their children.
        internal static List<GameObject> Subtree(GameObject root, bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            if (!activeOnly || root.activeInHierarchy) Collect(root, activeOnly, list);
            return list;
        }
        static void Collect(GameObject g, bool activeOnly, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.tr.children)
                if (!activeOnly || c.go.activeFlag) Collect(c.go, activeOnly, list);
        }

        // Runs a change (SetActive, SetParent) and the messages it causes: Awake/OnEnable when the
        // object becomes active in the hierarchy, OnDisable and stopped coroutines when it stops being.
        internal static void ChangeHierarchy(GameObject g, Action change)
        {
            List<GameObject> before = Subtree(g, true);
            change();
            if (g.activeInHierarchy == (before.Count > 0)) return;
            if (before.Count == 0) Activated(g);
            else
                foreach (GameObject o in before)
                    foreach (Component c in o.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb == null) continue;
                        Coroutines.Stop(mb);
                        UpdateEnabledState(mb);
                    }
        }

        // Awake for every component of the now active subtree that has not had it, then OnEnable.
        internal static void Activated(GameObject root)
        {
            List<GameObject> list = Subtree(root, true);
            foreach (GameObject o in list)
                foreach (Component c in o.components.ToArray())
                    if (c is MonoBehaviour && o.activeInHierarchy) Awake((MonoBehaviour)c);
            foreach (GameObject o in list)
                foreach (Component c in o.components.ToArray())
                    if (c is MonoBehaviour) UpdateEnabledState((MonoBehaviour)c);
        }

        internal static Transform ReplaceTransform(GameObject g, Type type)
        {
            Transform old = g.tr;
            Transform t = (Transform)Create(type);
            t.go = g;
            t.localPos = old.localPos; t.localRot = old.localRot; t.scale = old.scale;
            t.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
            t.children.AddRange(old.children);
            foreach (Transform c in t.children) c.parentT = t;
            old.children.Clear();
            old.parentT = null;
            old.destroyed = true;
            g.components[g.components.IndexOf(old)] = t;
            g.tr = t;
            return t;
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj == null) return;
            pendingDestroy.Add(obj);
        }

        internal static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject g = obj as GameObject;
            Component comp = obj as Component;
            if (g != null)
            {
                List<GameObject> all = Subtree(g, false);
                foreach (GameObject o in all)
                    foreach (Component c in o.components.ToArray())
                        if (c is MonoBehaviour mb && mb.enabledState) { mb.enabledState = false; Send(mb, "OnDisable"); }
                foreach (GameObject o in all)
                    foreach (Component c in o.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                if (g.destroyed) return;
                if (g.tr.parentT != null) g.tr.parentT.children.Remove(g.tr);
                g.tr.parentT = null;
                foreach (GameObject o in all)
                {
                    foreach (Component c in o.components) Kill(c);
                    o.destroyed = true;
                }
            }
            else if (comp != null)
            {
                // Destroying a Transform is silently ignored here. Unity refuses it and logs an
                // error saying the Transform cannot be destroyed.
                if (comp is Transform) return; // a Transform goes only with its GameObject
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null && mb.enabledState) { mb.enabledState = false; Send(mb, "OnDisable"); }
                if (mb != null && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                if (comp.go != null) comp.go.components.Remove(comp);
                Kill(comp);
            }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            Coroutines.Stop(mb);
            Invokes.Cancel(mb);
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, position, rotation);
        }

        // Forget every object at once (no messages): for a fresh scene.
        internal static void Reset()
        {
            foreach (GameObject g in objects)
            {
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
        }

        // Drops destroyed objects from the registry.
        internal static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
    }
}
