// Stand-in for Unity's scene loader and Instantiate: fills serialized fields, clones object trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxChildDepth = 3;
        private const int MaxPlainDepth = 6;
        private static readonly Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();
        private static int _childDepth;

        // Fields Unity would serialize (public, or [SerializeField]; Odin's [OdinSerialize] too), base types included.
        internal static FieldInfo[] Of(Type type)
        {
            if (_cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool allOfEngine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (f.FieldType.IsSubclassOf(typeof(Delegate))) continue;
                    // Unity's own serializer ignores [OdinSerialize], but this stub treats such a
                    // field like one marked [SerializeField].
                    bool marked = f.IsDefined(typeof(SerializeField), true) || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute");
                    if (f.IsPublic || marked || allOfEngine) list.Add(f);
                }
            }
            fields = list.ToArray();
            _cache[type] = fields;
            return fields;
        }

        internal static void Fill(Component owner)
        {
            FillObject(owner, owner, 0);
        }

        internal static void FillObject(object target, Component owner, int plainDepth)
        {
            // Nesting stops once plainDepth passes six, while Unity's serializer has a depth limit
            // of ten levels.
            if (plainDepth > MaxPlainDepth) return;
            foreach (var f in Of(target.GetType()))
            {
                var ft = f.FieldType;
                if (ft.IsValueType || f.GetValue(target) != null) continue;
                var value = Create(ft, f.Name, target, owner, plainDepth);
                if (value != null) f.SetValue(target, value);
            }
        }

        private static object Create(Type ft, string fieldName, object target, Component owner, int plainDepth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft.IsAbstract && !typeof(ScriptableObject).IsAssignableFrom(ft) || ft.IsInterface) return null;
            // Unity leaves an unassigned Object reference null, but this stub fills it with a new
            // asset, a ScriptableObject instance, a component already on the owner, or a new child
            // GameObject.
            if (typeof(Object).IsAssignableFrom(ft)) return CreateObject(ft, fieldName, target, owner);
            if (ft.IsClass && ft.IsSerializable && !ft.IsGenericTypeDefinition && ft.GetConstructor(Type.EmptyTypes) != null)
            {
                var value = Activator.CreateInstance(ft);
                FillObject(value, owner, plainDepth + 1);
                return value;
            }
            return null;
        }

        private static object CreateObject(Type ft, string fieldName, object target, Component owner)
        {
            if (target.GetType().Assembly == typeof(Object).Assembly) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                return ft.IsAbstract ? null : ScriptableObject.CreateInstance(ft);
            }
            if (ft == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (ft == typeof(Texture) || ft == typeof(Texture2D)) return new Texture2D(4, 4);
            if (ft == typeof(Material)) return new Material((Shader)null);
            if (ft == typeof(Mesh)) return new Mesh();
            if (ft == typeof(TextAsset)) return new TextAsset("");
            if (owner == null || ft.IsAbstract) return null;
            if (ft.IsAssignableFrom(target.GetType())) return null;
            bool isGameObject = ft == typeof(GameObject);
            if (!isGameObject && !typeof(Component).IsAssignableFrom(ft)) return null;
            if (!isGameObject && ft != typeof(Transform) && ft != typeof(RectTransform))
            {
                var existing = owner.gameObject.GetComponent(ft);
                if (existing != null) return existing;
            }
            if (_childDepth >= MaxChildDepth) return null;
            _childDepth++;
            try
            {
                var child = new GameObject(fieldName.TrimStart('_'));
                if (owner.transform is RectTransform || ft == typeof(RectTransform)) Lifecycle.AddComponent(child, typeof(RectTransform), false);
                child.transform.SetParent(owner.transform, false);
                if (isGameObject) return child;
                if (ft == typeof(Transform) || ft == typeof(RectTransform)) return child.transform;
                var added = child.AddComponent(ft);
                // A camera made only to fill a field does not render: the start hands over the shared cameras.
                if (added is Camera camera) camera.enabled = false;
                return added;
            }
            finally
            {
                _childDepth--;
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = original.CloneObject();
                copy._destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);
            }
            foreach (var pair in map)
            {
                if (pair.Value is MonoBehaviour mb) Lifecycle.AdoptClone(mb);
            }
            Lifecycle.SyncTree(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.SetActiveSilently(source.activeSelf);
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            if (source.transform is RectTransform) Lifecycle.AddComponent(go, typeof(RectTransform), false);
            go.transform.CopyPlacement(source.transform);
            map[source.transform] = go.transform;
            foreach (var c in source.ComponentList)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = Lifecycle.CreateComponent(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                go.ComponentList.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(go.transform, false);
                childClone.transform.CopyPlacement(child);
            }
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields.Of(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    // Array.Clone is shallow, so plain serializable elements are shared with the
                    // original, while Unity's Instantiate gives the clone its own copies; only
                    // Object elements are remapped.
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        if (arrayCopy.GetValue(i) is Object e && map.TryGetValue(e, out var me)) arrayCopy.SetValue(me, i);
                    }
                    return arrayCopy;
            }
            var type = value.GetType();
            if (type.IsValueType) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                // Items are copied by reference, so plain class items in a List are shared between
                // original and clone; Unity copies them instead.
                foreach (var item in (IList)value) list.Add(item is Object o && map.TryGetValue(o, out var mo) ? mo : item);
                return list;
            }
            bool plain = type.IsSerializable || type.Assembly == typeof(Object).Assembly;
            if (plain && depth < 8 && !(value is Delegate) && !(type.Namespace ?? "").StartsWith("System")
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
