/*
 * Hosts timed callbacks, per-frame micro-coroutines and scene-surviving coroutines on one lazily
 * created object kept with DontDestroyOnLoad. The static methods reach it through Instance. Each
 * Update steps the micro-coroutines, then counts timers down by unscaled frame time, so delays
 * follow real seconds whatever Time.timeScale is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx.InternalUtil;

namespace Managers.Timer
{
    public class TimerManager : MonoBehaviour
    {
        private static TimerManager _instance;

        private readonly List<DelayedActionEntry> _delayedActions = new List<DelayedActionEntry>(20);
        private MicroCoroutine _updateMicroCoroutine = null;

        public static TimerManager Instance
        {
            get
            {
                if (_instance != null) return _instance;

                // Constructing the GameObject with the component runs Awake at once, so
                // _updateMicroCoroutine exists before StartUpdateMicroCoroutine can use it.
                var go = new GameObject("TimerManager", typeof(TimerManager));
                _instance = go.GetComponent<TimerManager>();
                DontDestroyOnLoad(go);

                return _instance;
            }
        }

        /// <summary>
        /// Start delayed action
        /// </summary>
        /// <param name="callback">Action</param>
        /// <param name="delay">Delay in seconds</param>
        public static void DelayedAction(Action callback, float delay)
        {
            Instance._delayedActions.Add(new DelayedActionEntry
            {
                Timer = delay,
                Callback = callback,
                Condition = null
            });
        }

        /// <summary>
        /// Start delayed action with condition. When time is reached, action is invoked
        /// only if condition() is true.
        /// </summary>
        /// <param name="callback">Action</param>
        /// <param name="condition">Conditional</param>
        /// <param name="delay">Delay in seconds</param>
        public static void DelayedAction(Action callback, Func<bool> condition, float delay)
        {
            Instance._delayedActions.Add(new DelayedActionEntry
            {
                Timer = delay,
                Callback = callback,
                Condition = condition
            });
        }

        public static void StartUpdateMicroCoroutine(IEnumerator routine)
        {
            Instance._updateMicroCoroutine.AddCoroutine(routine);
        }

        /// <summary>
        /// If Coroutine should runs between scenes
        /// </summary>
        /// <param name="routine"></param>
        public static void StartExternalCoroutine(IEnumerator routine)
        {
            Instance.StartCoroutine(routine);
        }

        private void Awake()
        {
            _updateMicroCoroutine = new MicroCoroutine(Debug.LogException);
        }

        private void Update()
        {
            _updateMicroCoroutine.Run();

            var dt = Time.unscaledDeltaTime;

            if (dt > 0f)
                TickInternalTimer(dt);
        }

        private void TickInternalTimer(float dt)
        {
            // Entries flagged in the previous tick are dropped back to front so RemoveAt doesn't
            // shift unvisited indices. Flagging rather than removing in the loop below keeps that
            // loop's indices valid.
            for (var i = _delayedActions.Count - 1; i >= 0; i--)
            {
                if (_delayedActions[i].Remove)
                    _delayedActions.RemoveAt(i);
            }

            // Count is reread each pass, so an entry a callback adds is counted down in the same
            // tick. A delay of 0 or less fires on the next tick; 0.5 at a steady 60 fps fires
            // after about 30 ticks.
            for (var i = 0; i < _delayedActions.Count; i++)
            {
                var item = _delayedActions[i];
                item.Timer -= dt;

                if (item.Timer > 0f)
                    continue;

                // Flagged before the check, so when the condition is false the entry is dropped,
                // not retried.
                item.Remove = true;
                if (item.Condition == null || item.Condition())
                    item.Callback();
            }
        }

        private class DelayedActionEntry
        {
            public float Timer;
            public Action Callback;
            public Func<bool> Condition = null;
            public bool Remove = false;
        }
    }
}
