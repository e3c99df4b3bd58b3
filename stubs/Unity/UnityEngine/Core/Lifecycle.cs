// Stand-in for Unity's object lifecycle: messages by name, Awake/OnEnable/Start/OnDisable/OnDestroy, destroy queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        private static readonly Dictionary<Type, (int, object)> _queries = new Dictionary<Type, (int, object)>();
        private static int _version;

        internal static void Changed()
        {
            _version++;
        }

        // Components of type T on active objects, cached until an object or component is added, removed or (de)activated.
        internal static List<T> Active<T>() where T : Component
        {
            if (_queries.TryGetValue(typeof(T), out var cached) && cached.Item1 == _version) return (List<T>)cached.Item2;
            var list = Object.FindObjectsOfType<T>().ToList();
            _queries[typeof(T)] = (_version, list);
            return list;
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
            _version++;
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            return _objects.Where(g => !g._destroyed).ToList();
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            _behaviours.RemoveAll(b => b._destroyed);
            return _behaviours.ToList();
        }

        // The most-derived method of that name and parameter count, private included.
        internal static MethodInfo FindMessage(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                if (found != null) break;
            }
            _methods[key] = found;
            return found;
        }

        internal static object Send(object target, string name, params object[] args)
        {
            var method = FindMessage(target.GetType(), name, args.Length);
            if (method == null) return null;
            try
            {
                var result = method.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            var previous = Component._pendingOwner;
            Component._pendingOwner = go;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.SetOwner(go);
                return c;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                Component._pendingOwner = previous;
            }
        }

        internal static Component AddComponent(GameObject go, Type type, bool fill)
        {
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform) || (NeedsRect(type) && !(go.transform is RectTransform)))
            {
                if (!(go.transform is RectTransform))
                {
                    var old = go.transform;
                    var rt = (RectTransform)CreateComponent(go, typeof(RectTransform));
                    var parent = old.parent;
                    var index = old.GetSiblingIndex();
                    var local = old.localPosition;
                    rt.localRotation = old.localRotation;
                    rt.localScale = old.localScale;
                    foreach (var child in old.Children.ToList()) child.SetParent(rt, false);
                    old.DetachForDestroy();
                    go.ReplaceTransform(rt);
                    if (parent != null)
                    {
                        rt.SetParent(parent, false);
                        rt.SetSiblingIndex(index);
                    }
                    if (local != Vector3.zero) rt.localPosition = local;
                    old._destroyed = true;
                }
                if (type == typeof(RectTransform)) return go.transform;
            }
            if (type == typeof(Canvas) && go.GetComponent<Canvas>() != null) return null;
            foreach (var required in RequiredTypes(type))
            {
                if (go.GetComponent(required) == null) AddComponent(go, required, fill);
            }
            var component = CreateComponent(go, type);
            if (component.GetType() == typeof(Canvas) && go.transform is RectTransform canvasRect && canvasRect.parent == null)
            {
                canvasRect.StretchFull();
            }
            go.ComponentList.Add(component);
            _version++;
            if (fill) SerializedFields.Fill(component);
            if (component is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
                Sync(mb);
            }
            return component;
        }

        private static bool NeedsRect(Type type)
        {
            if (type == typeof(Canvas) || type == typeof(CanvasGroup) || type == typeof(CanvasRenderer)) return true;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.Name == "UIBehaviour") return true;
            }
            return RequiredTypes(type).Contains(typeof(RectTransform));
        }

        private static IEnumerable<Type> RequiredTypes(Type type)
        {
            if (type == typeof(TextMesh)) yield return typeof(MeshRenderer);
            foreach (var attr in type.GetCustomAttributes<RequireComponent>(true))
            {
                // Only the first type of each RequireComponent is added here, whereas Unity also
                // adds the second and third types an attribute names.
                if (attr.m_Type0 != null) yield return attr.m_Type0;
            }
        }

        internal static void AdoptClone(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's activity and enabled flag.
        internal static void Sync(MonoBehaviour mb)
        {
            if (mb._destroyed || mb.gameObject == null) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
                if (mb._destroyed) return;
                active = mb.gameObject.activeInHierarchy;
            }
            bool wanted = active && mb.enabled;
            if (wanted && !mb._live)
            {
                mb._live = true;
                Send(mb, "OnEnable");
            }
            else if (!wanted && mb._live)
            {
                mb._live = false;
                Send(mb, "OnDisable");
            }
            if (!active && mb._awoken) mb.StopAllCoroutines();
        }

        internal static void SyncTree(GameObject go)
        {
            _version++;
            foreach (var c in go.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb) Sync(mb);
            }
            foreach (var child in go.transform.Children.ToList())
            {
                if (child.gameObject.activeSelf) SyncTree(child.gameObject);
            }
        }

        internal static void RunStarts()
        {
            foreach (var mb in Behaviours())
            {
                if (mb._started || !mb._awoken || mb._destroyed || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                Send(mb, "Start");
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsNull(obj) && !_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
        }

        internal static void FlushDestroys()
        {
            while (_destroyQueue.Count > 0)
            {
                var batch = _destroyQueue.ToList();
                _destroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            _version++;
            if (obj is GameObject go)
            {
                go.transform.DetachForDestroy();
                go.SetActiveSilently(false);
                DisableTree(go);
                DestroyTree(go);
                _objects.RemoveAll(g => g._destroyed);
            }
            else if (obj is Component c)
            {
                // A Transform is kept here with no message, whereas Unity refuses to destroy it
                // and logs an error.
                if (c is Transform) return;
                if (c is MonoBehaviour mb)
                {
                    if (mb._live)
                    {
                        mb._live = false;
                        Send(mb, "OnDisable");
                    }
                    mb.StopAllCoroutines();
                    Invokes.Cancel(mb, null);
                    if (mb._awoken) Send(mb, "OnDestroy");
                }
                c.gameObject?.ComponentList.Remove(c);
                c._destroyed = true;
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DisableTree(GameObject go)
        {
            foreach (var c in go.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb && mb._live)
                {
                    mb._live = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (var child in go.transform.Children.ToList()) DisableTree(child.gameObject);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.Children.ToList()) DestroyTree(child.gameObject);
            foreach (var c in go.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    Invokes.Cancel(mb, null);
                    if (mb._awoken) Send(mb, "OnDestroy");
                }
                c._destroyed = true;
            }
            go._destroyed = true;
        }
    }
}
