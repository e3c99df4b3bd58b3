/*
 * Implements a generic Unity object pool. Inactive copies of a prefab wait in a FIFO queue under a
 * parent transform, and each copy carries a PoolEntry that links it back to its pool so it can
 * return itself. Initialize must run before any other member, because it creates the queue and
 * prefills it with _initialSize objects through Expand. Spawn takes from the queue, or
 * instantiates a fresh object when the queue is empty. Return deactivates an object and puts it
 * back in the queue. The class is abstract, so pools are concrete subclasses such as BulletPool.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MiriZa.SDK.Pooling
{
    [Serializable]
    public abstract class Pool<T> : IPool where T : Component, IPooled<T>
    {
        [Required, AssetsOnly, SerializeField]
        private T _prefab;
        [SerializeField, Required, SceneObjectsOnly]
        private Transform _transform;
        [SerializeField] private bool _logPerformance;
        [SerializeField, Tooltip("Override transform to pool's \"Transform\" property after return")]
        private bool _overrideTransform;
        [SerializeField, Tooltip("Pool will be initiated at Awake with this amount of objects")]
        private int _initialSize = 10;
        [SerializeField, Tooltip("Pool will be aimed to maintain at least this amount of object")]
        private int _minimalSize = 10;
        
        /// <summary>
        /// These counters are for the inspector only; CurrentSize reads the queue itself.
        /// </summary>
        [ReadOnly, SerializeField] private int _currentSize;
        [ReadOnly, SerializeField] private int _generatedOverall;

        private System.Collections.Generic.Queue<PoolEntry<T>> _objects;
        
        public int MinimalSize => _minimalSize;
        public int CurrentSize => _objects.Count;
        
        public virtual void Initialize()
        {
            // Capacity uses the larger of the two sizes because PoolsManager later tops the pool
            // up to MinimalSize.
            _objects = new System.Collections.Generic.Queue<PoolEntry<T>>(Math.Max(_initialSize, _minimalSize));
            {
                for (int i = 0; i < _initialSize; i++)
                {
                    Expand();
                }
            }
        }
        
        public Type GetComponentType()
        {
            return typeof(T);
        }

        public void Expand()
        {
            // The copy is parented under _transform and then deactivated, so a fresh object waits
            // hidden in the queue.
            var instance = GameObject.Instantiate(_prefab, _transform);
            var gameObject = instance.gameObject;
            gameObject.SetActive(false);

            var entry = new PoolEntry<T>() 
            { 
                Pool = this, 
                Component = instance, 
                GameObject = gameObject
            };
            
            // Storing the entry on the component lets IPooled.ReturnToPool reach its pool without
            // a lookup.
            instance.PoolEntry = entry;
            _objects.Enqueue(entry);
            _currentSize++;
            _generatedOverall++;
        }
        
        public virtual void Return(IPooled component)
        {
            // This untyped overload is the one IPool exposes. Objects that are not IPooled<T> for
            // this T are logged and dropped.
            var pooled = component as IPooled<T>;
            if (pooled == null)
            {
                Core.Log.Error("Trying to return object of invalid type");
                return;
            }

            Return(pooled.PoolEntry);
        }
        
        public virtual void Return(PoolEntry<T> entry)
        {
            entry.GameObject.SetActive(false);

            // With _overrideTransform, an object reparented while in use goes back under the pool
            // transform; otherwise it keeps its current parent.
            if (_overrideTransform)
            {
                var transform = entry.GameObject.transform;
                if (_transform != null && _transform != transform.parent) transform.SetParent(_transform);
            }
            
            _objects.Enqueue(entry);
            _currentSize++;
        }
        
        /// <summary>
        /// The returned object is no longer in the queue, and the caller holds it until it is
        /// returned.
        /// </summary>
        public virtual PoolEntry<T> Spawn(bool setActive = true)
        {
            if (_objects.Count > 0)
            {
                PoolEntry<T> entry = _objects.Dequeue();
                _currentSize--;
                if (setActive) entry.GameObject.SetActive(true);
                return entry;
            }

            // On an empty queue the new object goes straight to the caller and is not counted in
            // _currentSize.
            _generatedOverall++;
            T instance = UnityEngine.Object.Instantiate(_prefab, _transform);
            PoolEntry<T> poolEntry = new PoolEntry<T>()
            {
                Pool = this,
                Component = instance,
                GameObject = instance.gameObject
            };

            instance.PoolEntry = poolEntry;

            // Instantiate copies the prefab's active state, so this toggles it only when it
            // differs from setActive.
            if(setActive != poolEntry.GameObject.activeSelf)
                poolEntry.GameObject.SetActive(setActive);
            
            return poolEntry;
        }
    }

    /// <summary>
    /// Links a pooled component, its GameObject and its owning pool; Expand and Spawn fill all
    /// three.
    /// </summary>
    public class PoolEntry<T> where T : Component
    {
        public IPool Pool;
        public T Component;
        public GameObject GameObject;
    }   
}
