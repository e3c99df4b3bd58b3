using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.ApiProxy
{
    public class MonoBehaviourManual : MonoBehaviour
    {
        /// <summary>
        /// Entries are keyed by instance ID, so enabling the same object again overwrites its entry
        /// instead of adding a second one. Both changes wait for the next commit.
        /// </summary>
        public static Dictionary<int, ITickable> Tickable = new Dictionary<int, ITickable>(500);
        public static Dictionary<int, IFixedTickable> FixedTickable = new Dictionary<int, IFixedTickable>(500);

        private static List<int> _toRemoveTick = new List<int>(100);
        private static List<int> _toRemoveFixed = new List<int>(100);
        private static Dictionary<int, ITickable> _toAddTick = new Dictionary<int, ITickable>(100);
        private static Dictionary<int, IFixedTickable> _toAddFixed = new Dictionary<int, IFixedTickable>(100);

        protected virtual void Awake() { }

        protected virtual void OnEnable()
        {
            var instanceId = GetInstanceID();

            if (this is ITickable)
            {
                // Queued like a removal, so an enable inside a Tick does not change the dictionary
                // mid-enumeration. Re-enabling before the commit cancels a pending removal;
                // otherwise the commit would drop a live object.
                _toAddTick[instanceId] = (ITickable) this;
                _toRemoveTick.Remove(instanceId);
            }

            if (this is IFixedTickable)
            {
                _toAddFixed[instanceId] = (IFixedTickable) this;
                _toRemoveFixed.Remove(instanceId);
            }
        }

        protected virtual void OnDisable()
        {
            // Removal is only queued, so a disable during the manager's foreach does not change
            // the dictionary mid-enumeration.
            if (this is ITickable) { _toRemoveTick.Add(GetInstanceID()); _toAddTick.Remove(GetInstanceID()); }
            if (this is IFixedTickable) { _toRemoveFixed.Add(GetInstanceID()); _toAddFixed.Remove(GetInstanceID()); }
        }

        protected virtual void OnDestroy()
        {
        }

        public static void CommitTick()
        {
            foreach (var key in _toRemoveTick)
            {
                Tickable.Remove(key);
            }

            // The queue is cleared so that each removal is applied once.
            _toRemoveTick.Clear();
            foreach (var pair in _toAddTick)
            {
                Tickable[pair.Key] = pair.Value;
            }
            _toAddTick.Clear();
        }

        public static void CommitFixed()
        {
            foreach (var key in _toRemoveFixed)
            {
                FixedTickable.Remove(key);
            }

            _toRemoveFixed.Clear();
            foreach (var pair in _toAddFixed)
            {
                FixedTickable[pair.Key] = pair.Value;
            }
            _toAddFixed.Clear();
        }
    }
}
