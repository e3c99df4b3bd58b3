using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ExEvent
{
    /// <summary>
    /// Self-creating singleton that delivers events to the handlers registered for their type.
    /// </summary>
    public class EventDispatcher : MonoBehaviour
    {
        private class Handler
        {
            public object Receiver;
            public MethodInfo Method;
            public bool OnlyIfEnabled;
        }

        private static EventDispatcher _instance;
        private static bool _isDestroyed;

        private readonly Dictionary<Type, List<Handler>> _handlers = new Dictionary<Type, List<Handler>>();
        private readonly Queue<BaseEvent> _deferred = new Queue<BaseEvent>();

        public static EventDispatcher Instance
        {
            get
            {
                if (_instance != null) return _instance;

                var go = new GameObject("EventDispatcher", typeof(EventDispatcher));
                DontDestroyOnLoad(go);
                _instance = go.GetComponent<EventDispatcher>();
                _isDestroyed = false;
                return _instance;
            }
        }

        /// <summary>
        /// True once the dispatcher object is gone (application quit); receivers then skip
        /// unregistering.
        /// </summary>
        public static bool IsDestroyed => _isDestroyed;

        public void RegisterMessageHandler(Type evt, bool onlyIfEnabled, object receiver, MethodInfo method)
        {
            if (!_handlers.TryGetValue(evt, out var list))
            {
                list = new List<Handler>();
                _handlers.Add(evt, list);
            }

            // The same method of the same receiver is registered once per event type.
            foreach (var h in list)
            {
                if (ReferenceEquals(h.Receiver, receiver) && h.Method == method) return;
            }

            list.Add(new Handler {Receiver = receiver, Method = method, OnlyIfEnabled = onlyIfEnabled});
        }

        public void UnregisterMessageHandler(Type evt, object receiver, MethodInfo method)
        {
            if (!_handlers.TryGetValue(evt, out var list)) return;
            list.RemoveAll(h => ReferenceEquals(h.Receiver, receiver) && h.Method == method);
        }

        /// <summary>
        /// Invokes every handler registered for the event's type at once. With includeBaseTypes the
        /// handlers registered for its base event types are called as well.
        /// </summary>
        public void Call(BaseEvent e, bool includeBaseTypes)
        {
            if (e == null) return;

            var type = e.GetType();
            while (type != null && typeof(BaseEvent).IsAssignableFrom(type))
            {
                Deliver(type, e);
                if (!includeBaseTypes) break;
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Delivers the event on the next frame.
        /// </summary>
        public void CallAsync(BaseEvent e)
        {
            if (e == null) return;
            _deferred.Enqueue(e);
        }

        private void Deliver(Type type, BaseEvent e)
        {
            if (!_handlers.TryGetValue(type, out var list) || list.Count == 0) return;

            // Handlers may register or unregister while the event runs, so a copy is walked.
            var snapshot = list.ToArray();
            var args = new object[] {e};
            foreach (var h in snapshot)
            {
                if (h.Receiver is UnityEngine.Object unityObject && unityObject == null)
                {
                    list.Remove(h);
                    continue;
                }

                if (h.OnlyIfEnabled && h.Receiver is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;

                try
                {
                    h.Method.Invoke(h.Method.IsStatic ? null : h.Receiver,
                        h.Method.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException ?? ex);
                }
            }
        }

        private void Update()
        {
            // Events queued during this frame wait for the next one.
            var count = _deferred.Count;
            for (var i = 0; i < count; i++)
            {
                Call(_deferred.Dequeue(), false);
            }
        }

        private void OnDestroy()
        {
            if (_instance != this) return;
            _instance = null;
            _isDestroyed = true;
        }
    }
}
