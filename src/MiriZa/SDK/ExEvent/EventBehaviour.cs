using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ExEvent
{
    /// <summary>
    /// Registers every [ExEventHandler] method of the runtime type, private ones of base types
    /// included, from Awake until OnDestroy. Handlers stay live while the object is inactive.
    /// </summary>
    public abstract class EventBehaviour : MonoBehaviour
    {
        private const BindingFlags HandlerFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                                                  BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly List<KeyValuePair<Type, MethodInfo>> _registered = new List<KeyValuePair<Type, MethodInfo>>();

        protected virtual void Awake()
        {
            if (_registered.Count > 0) return;

            var dispatcher = EventDispatcher.Instance;
            // DeclaredOnly on each level finds private handlers that GetMethods on the runtime type
            // would not return.
            for (var type = GetType(); type != null && type != typeof(EventBehaviour); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(HandlerFlags))
                {
                    var attributes = (ExEventHandler[]) method.GetCustomAttributes(typeof(ExEventHandler), false);
                    foreach (var attribute in attributes)
                    {
                        dispatcher.RegisterMessageHandler(attribute.Event, attribute.OnlyIfEnabled, this, method);
                        _registered.Add(new KeyValuePair<Type, MethodInfo>(attribute.Event, method));
                    }
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (!EventDispatcher.IsDestroyed)
            {
                var dispatcher = EventDispatcher.Instance;
                foreach (var pair in _registered)
                {
                    dispatcher.UnregisterMessageHandler(pair.Key, this, pair.Value);
                }
            }

            _registered.Clear();
        }
    }
}
