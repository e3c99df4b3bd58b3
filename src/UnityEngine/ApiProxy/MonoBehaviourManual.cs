using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.ApiProxy
{
    public class MonoBehaviourManual : MonoBehaviour
    {
        /// <summary>
        /// Entries are keyed by instance ID, so enabling the same object again overwrites its entry
        /// instead of adding a second one.
        /// </summary>
        public static Dictionary<int, ITickable> Tickable = new Dictionary<int, ITickable>(500);
        public static Dictionary<int, IFixedTickable> FixedTickable = new Dictionary<int, IFixedTickable>(500);

        private static List<int> _toRemoveTick = new List<int>(100);
        private static List<int> _toRemoveFixed = new List<int>(100);

        protected virtual void Awake() { }

        protected virtual void OnEnable()
        {
            var instanceId = GetInstanceID();

            if (this is ITickable)
            {
                Tickable[instanceId] = (ITickable) this;
                // Re-enabling before the commit cancels a pending removal; otherwise the commit
                // would drop a live object.
                _toRemoveTick.Remove(instanceId);
            }

            if (this is IFixedTickable)
            {
                FixedTickable[instanceId] = (IFixedTickable) this;
                _toRemoveFixed.Remove(instanceId);
            }
        }

        protected virtual void OnDisable()
        {
            // Removal is only queued, so a disable during the manager's foreach does not change
            // the dictionary mid-enumeration.
            if (this is ITickable) _toRemoveTick.Add(GetInstanceID());
            if (this is IFixedTickable) _toRemoveFixed.Add(GetInstanceID());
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
        }

        public static void CommitFixed()
        {
            foreach (var key in _toRemoveFixed)
            {
                FixedTickable.Remove(key);
            }

            _toRemoveFixed.Clear();
        }
    }
}
