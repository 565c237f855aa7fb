// Stand-in for the Unity engine: Instantiate's deep copy of a GameObject hierarchy.
// The copy is made as Unity's serialization would: new component instances (constructors and field
// initializers run), then the serialized fields are copied; references into the copied hierarchy
// are pointed at the copies, references outside it stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, bool> serializable = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component) srcRoot = ((Component)original).go;
            // Anything that is neither a GameObject nor a component, such as a ScriptableObject or
            // a material, throws in this stub. Unity's Instantiate clones those too.
            if (srcRoot == null) throw new NotSupportedException("The stand-in only instantiates GameObjects and components: " + original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject root = CopyObjects(srcRoot, null, map, pairs);
            root.name = srcRoot.name + "(Clone)";
            root.tr.localPos = position ?? srcRoot.tr.position;
            root.tr.localRot = rotation ?? srcRoot.tr.rotation;
            foreach (var p in pairs) CopyFields(p.Item1, p.Item2, p.Item1.GetType(), map, 0);
            if (root.activeFlag) Engine.Activated(root);
            return (Object)map[original];
        }

        static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject g = new GameObject(src.tr.GetType(), src.name);
            g.activeFlag = src.activeFlag;
            g.layer = src.layer;
            map[src] = g;
            map[src.tr] = g.tr;
            pairs.Add((src.tr, g.tr));
            g.tr.localPos = src.tr.localPos;
            g.tr.localRot = src.tr.localRot;
            g.tr.scale = src.tr.scale;
            if (parent != null) { g.tr.parentT = parent; parent.children.Add(g.tr); }
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = Engine.Create(c.GetType());
                copy.go = g;
                g.components.Add(copy);
                if (c is Behaviour) ((Behaviour)copy).enabledFlag = ((Behaviour)c).enabledFlag;
                if (copy is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.tr.children) CopyObjects(child.go, g.tr, map, pairs);
            return g;
        }

        static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (IsSerializable(f.FieldType)) list.Add(f);
                }
            fieldCache[type] = list;
            return list;
        }

        static bool IsCollection(Type t) { return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)); }

        static bool IsSerializable(Type t)
        {
            bool ok;
            if (serializable.TryGetValue(t, out ok)) return ok;
            serializable[t] = false; // guards recursion
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) ok = true;
            else if (t.IsValueType && t.Assembly == typeof(Object).Assembly) ok = true;
            else if (IsCollection(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                ok = (!t.IsArray || t.GetArrayRank() == 1) && !IsCollection(e) && IsSerializable(e);
            }
            else ok = t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface
                      && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
                      && (t.Namespace == null || !t.Namespace.StartsWith("System"));
            serializable[t] = ok;
            return ok;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
        }

        static object CopyValue(object v, Type type, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object)
            {
                object copy;
                return map.TryGetValue(v, out copy) ? copy : v;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || (type.IsValueType && type.Assembly == typeof(Object).Assembly))
                return v;
            if (type.IsArray)
            {
                Array a = (Array)v;
                Type e = type.GetElementType();
                Array r = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), e, map, depth), i);
                return r;
            }
            if (IsCollection(type))
            {
                Type e = type.GetGenericArguments()[0];
                IList r = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v) r.Add(CopyValue(item, e, map, depth));
                return r;
            }
            if (depth >= 10) return type.IsValueType ? Activator.CreateInstance(type) : null; // Unity's nesting limit
            object o = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null || type.IsValueType
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, o, type, map, depth + 1);
            return o;
        }
    }
}
