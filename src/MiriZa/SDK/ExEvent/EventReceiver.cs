/*
 * Lets a class receive dispatched events by marking methods with ExEventHandler instead of
 * subscribing by hand. SubscribeToEvents reflects over the runtime type's methods. For each
 * attribute it registers the event type, the OnlyIfEnabled flag, this instance and the method with
 * EventDispatcher. Unsubscribe walks the same methods and removes the same pairs, and Dispose
 * calls Unsubscribe.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ExEvent
{
    public abstract class OnDemandEventSubscriber : IDisposable
    {
        /// <summary>
        /// FlattenHierarchy only adds inherited public and protected static members. Private
        /// methods declared in base classes are not returned by GetMethods on the derived type, so
        /// handlers there are not found.
        /// </summary>
        private BindingFlags _bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        private bool _subscribed;

        protected void SubscribeToEvents()
        {
            _subscribed = true;
            
            // GetType gives the runtime type, so handlers declared in the derived class are
            // included.
            var methods = GetType().GetMethods(_bindingFlags);

            foreach (var method in methods)
            {
                var attribs = (ExEventHandler[])method.GetCustomAttributes(typeof(ExEventHandler), true);
                if (attribs.Length == 0)
                {
                    continue;
                }

                // AllowMultiple lets one method carry several attributes, and each one registers
                // separately.
                for (int i = 0; i < attribs.Length; i++)
                {
                    EventDispatcher.Instance.RegisterMessageHandler(attribs[i].Event, attribs[i].OnlyIfEnabled, this,
                        method);
                }
            }
        }

        protected void Unsubscribe()
        {
             // When the dispatcher reports itself destroyed, this returns before clearing
             // _subscribed.
             if (EventDispatcher.IsDestroyed) return;
            if (!_subscribed) return;
            _subscribed = false;
            
            var methods = GetType().GetMethods(_bindingFlags);

            foreach (var method in methods)
            {
                var attribs = (ExEventHandler[])method.GetCustomAttributes(typeof(ExEventHandler), true);
                if (attribs.Length == 0)
                {
                    continue;
                }

                for (int i = 0; i < attribs.Length; i++)
                {
                    EventDispatcher.Instance.UnregisterMessageHandler(attribs[i].Event, this, method);
                }
            }
        }

        public virtual void Dispose()
        {
            Unsubscribe();
        }
    }

    /// <summary>
    /// Marks a handler method. Event is the event type, and OnlyIfEnabled is passed to the
    /// dispatcher along with the registration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ExEventHandler : Attribute
    {
        private Type _event;

        public Type Event
        {
            get { return _event; }
            set { _event = value; }
        }

        private bool _onlyIfEnabled = false;

        public bool OnlyIfEnabled
        {
            get { return _onlyIfEnabled; }
            set { _onlyIfEnabled = value; }
        }

        public ExEventHandler(Type Event)
        {
            _event = Event;
        }
    }
}
