/*
 * Owns every configured pool as a scene singleton, indexes them by component type and by concrete
 * pool type, and keeps them filled in the background. Awake initializes each pool and builds both
 * lookups, so Spawn, FindPool and FindPoolByComponent work only after it has run. OnEnable starts
 * CheckCachesFill, which adds objects each frame to pools below their minimal size. It waits for
 * the next frame whenever that work exceeds a time budget set from the target frame rate and the
 * Priority setting.
 */
using MiriZa.SDK.Pooling.Scripts.Example;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MiriZa.SDK.Pooling
{
    public class PoolsManager : SerializedMonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if several managers exist, the last one to wake wins.
        /// </summary>
        public static PoolsManager Instance { get; private set; }
        public enum Priority
        {
            Lowest,
            Low,
            Medium,
            High,
            Highest,
            Insane
        }
        
        [BoxGroup("Priority"), InfoBox("Higher priority - faster objects creation but higher chance to impact on FPS"), SerializeField]
        private Priority _priority = Priority.Medium;

        private readonly System.Collections.Generic.Dictionary<Type, IPool> _componentTypeToPool = new System.Collections.Generic.Dictionary<Type, IPool>();
        private readonly System.Collections.Generic.Dictionary<Type, IPool> _poolTypeToPool = new System.Collections.Generic.Dictionary<Type, IPool>();
        
        [SerializeField] private IPool[] _pools;

        [BoxGroup("Priority"), ShowInInspector, ReadOnly]
        private float _objectCreationWindow = 3;

        private void Awake()
        {
            Instance = this;

            foreach (IPool pool in _pools)
            {
                pool.Initialize();
                // Dictionary.Add throws if two pools share a component type or a pool class.
                _componentTypeToPool.Add(pool.GetComponentType(), pool);
                _poolTypeToPool.Add(pool.GetType(), pool);
            }
        }

        private void OnEnable()
        {
            StartCoroutine(CheckCachesFill());
        }

        public PoolEntry<T> Spawn<T>( ) where T : Component, IPooled<T>
        {
            Pool<T> pool = FindPoolByComponent<T>();
            if (pool == null) return null;
            
            PoolEntry<T> entry = pool.Spawn();
            // This activates the object again even though the pool's Spawn activates by default,
            // so the object is always active.
            entry.GameObject.SetActive(true);
            return entry;
        }

        public void Return<T>(T component) where T : Component, IPooled<T>
        {
            // Goes through the entry's pool, so the component must have come from a pool with its
            // PoolEntry set.
            component.PoolEntry.Pool.Return(component);
        }
        
        public Pool<T> FindPoolByComponent<T>() where T : Component, IPooled<T>
        {
            // On a miss this logs an error and returns null, so callers such as Spawn must check
            // the result.
            if (!_componentTypeToPool.TryGetValue(typeof(T), out IPool pool)) 
                Debug.LogError($"Cache with type {typeof(T)} not found");
            return (Pool<T>) pool;
        }

        public T FindPool<T>() where T : IPool
        {
            if (!_poolTypeToPool.TryGetValue(typeof(T), out IPool pool))
                Debug.LogError($"Cache with type {typeof(T)} not found");
            return (T) pool;
        }

        private IEnumerator CheckCachesFill()
        {
            Stopwatch cacheFillWatch = new Stopwatch();

            int loop = 0;
            while (true)
            {
                // loop-- compares before it decrements. The first pass sees 0 and goes on, and the
                // second sees -1 and recalculates. After that the values 200 down to 0 skip, so
                // the window is recomputed every 202 passes.
                if (loop-- < 0)
                {
                    loop = 200;
                    CalculateWindowDependsOnFramerate();
                }
                
                yield return null;

                cacheFillWatch.Restart();

                // Each pass adds at most one object per pool that is below MinimalSize, so
                // refilling takes several frames.
                for (int i = 0; i < _pools.Length; i++)
                {
                    if (_pools[i].CurrentSize >= _pools[i].MinimalSize)
                    {
                        continue;
                    }

                    _pools[i].Expand();

                    // ElapsedMilliseconds counts whole milliseconds. Once it exceeds the window,
                    // the loop yields mid-pass and resumes with the next pool on the following
                    // frame.
                    if (cacheFillWatch.ElapsedMilliseconds > _objectCreationWindow)
                    {
                        yield return null;
                        cacheFillWatch.Restart();
                    }
                }

            }
        }

        private void CalculateWindowDependsOnFramerate()
        {
            // Unity's default targetFrameRate of -1 clamps to 30. For example, a target of 60
            // gives 16.67 ms per frame, and Medium divides that by 5 for a 3.33 ms window.
            int fps = Mathf.Clamp(Application.targetFrameRate, 30, 120);
            float frameDuration = 1000f / fps;

            
            switch (_priority)
            {
                case Priority.Lowest:
                    _objectCreationWindow = frameDuration / 8;
                    break;
                case Priority.Low:
                    _objectCreationWindow = frameDuration / 6;
                    break;
                case Priority.Medium:
                    _objectCreationWindow = frameDuration / 5;
                    break;
                case Priority.High:
                    _objectCreationWindow = frameDuration / 4;
                    break;
                case Priority.Highest:
                    _objectCreationWindow = frameDuration / 3;
                    break;
                case Priority.Insane:
                    _objectCreationWindow = frameDuration / 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
