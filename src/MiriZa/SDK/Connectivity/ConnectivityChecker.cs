/*
 * Tracks internet reachability by pinging one address on a timer from a lazily created singleton
 * that survives scene loads. The first access to Init or State builds the GameObject, and Unity
 * then calls Start, which loads ConnectivitySettings and runs MainRoutine for the life of the
 * object. MainRoutine alternates Check with waits whose length depends on the state, and Check
 * moves between Start, Connected, FailureMode and Disconnected through ChangeState. Only the move
 * into Disconnected, and the move into Connected from Start or Disconnected, raise
 * ConnectivityEvents and the optional callback, so short outages are absorbed by FailureMode
 * retries.
 */
using System;
using System.Collections;
using MiriZa.SDK.Core;
using UnityEngine;

namespace MiriZa.SDK.Connectivity
{
    public class ConnectivityChecker : MonoBehaviour
    {
        public enum ConnectionState
        {
            Start,
            Connected,
            FailureMode,
            Disconnected
        }

        /// <summary>
        /// The name of the created GameObject.
        /// </summary>
        private const string GameObjectName = "ConnectivityChecker";
        /// <summary>
        /// Default ping target, used unless the CONNECTIVITY_PING_IP environment variable is set.
        /// </summary>
        private const string IP = "8.8.8.8";
        private const string _logger = "Connectivity";
        /// <summary>
        /// Upper bound in seconds for polling one ping before it counts as a failure.
        /// </summary>
        private const float _maxPingCommandWaitTime = 9.0f;

        private static ConnectivityChecker _instance;

        private ConnectivitySettings _settings;
        private ConnectionState _state = ConnectionState.Start;
        /// <summary>
        /// Counts consecutive failed checks and is reset to zero by any successful ping.
        /// </summary>
        private int _retryCount = 0;
        private Action<bool> _stateChangedCallback = null;
        
        /// <summary>
        /// Replaces any earlier callback, and passing nothing clears it. The callback gets false on
        /// disconnect and true on connect.
        /// </summary>
        public static void Init(Action<bool> stateChangedCallback = null)
        {
            Instance._stateChangedCallback = stateChangedCallback;
        }
        
        /// <summary>
        /// Reading the state also creates the checker if it does not exist yet, so its first value
        /// is Start.
        /// </summary>
        public static ConnectionState State
        {
            get
            {
                return Instance._state;
            }
        }
        
        private static ConnectivityChecker Instance
        {
            get
            {
                if (_instance != null) return _instance;
                
                GameObject go = new GameObject(GameObjectName, typeof(ConnectivityChecker));
                // DontDestroyOnLoad keeps the object, its running coroutine and this cached
                // reference across scene loads.
                DontDestroyOnLoad(go);
                _instance = go.GetComponent<ConnectivityChecker>();
                return _instance;
            }
        }

        private void Start()
        {
            _settings = MiriZaSettings.ConnectivitySettings;
            StartCoroutine(MainRoutine());
        }
        
        private IEnumerator MainRoutine()
        {
            // Realtime waits ignore Time.timeScale, so checks keep running while the game is
            // paused.
            yield return new WaitForSecondsRealtime(_settings.FirstCheck);

            while (true)
            {
                yield return Check();
                
                // With the defaults, the next check comes after 120 s while connected and after 5
                // s in FailureMode. When Disconnected the wait is a fixed 5 s, so recovery is
                // noticed quickly.
                switch (_state)
                {
                    case ConnectionState.FailureMode:
                        yield return new WaitForSecondsRealtime(_settings.RetryPeriod);
                        break;
                    case ConnectionState.Disconnected:
                        yield return new WaitForSecondsRealtime(5);
                        break;
                    default:
                        yield return new WaitForSecondsRealtime(_settings.CheckPeriod);
                        break;
                } 
            }
        }

        private IEnumerator Check()
        {
            float timePassed = 0;
            WaitForSecondsRealtime timeDelta = new WaitForSecondsRealtime(0.1f);
            
            // Unity's Ping is polled rather than awaited; isDone turns true when a reply arrives
            // or the ping fails.
            Ping ping = new Ping(Environment.GetEnvironmentVariable("CONNECTIVITY_PING_IP") ?? IP);
            bool timeout = false;
            // timePassed grows by 0.1 per poll, so the loop gives up after about 90 polls, roughly
            // 9 seconds. DestroyPing then releases the pending ping.
            while (!ping.isDone)
            {
                timePassed += 0.1f;
                if (timePassed < _maxPingCommandWaitTime)
                    yield return timeDelta;
                else
                {
                    timeout = true;
                    ping.DestroyPing();
                    break;
                }
            }
            // A reply counts only if it arrived in time and its round trip is above 0 and below
            // 10000 ms.
            bool haveConnection = !timeout && ping.time > 0 && ping.time < 10000;

            if (haveConnection)
            {
                _retryCount = 0;
                ChangeState(ConnectionState.Connected);
                Log.Verbose(_logger, "Connection is ok");
            }
            else
            {
                // In Disconnected no case matches, so the retry count stays as it is and only a
                // successful ping leaves that state. From Start or Connected, the first failure
                // sets the count to 1.
                switch (_state)
                {
                    case ConnectionState.Start:
                    case ConnectionState.Connected:
                        Log.Verbose(_logger, "Connection problems, entering failure mode");
                        ChangeState(ConnectionState.FailureMode);
                        _retryCount++;
                        break;
                    case ConnectionState.FailureMode:
                        Log.Verbose(_logger, $"Connection problems, retry count: {_retryCount}");
                        _retryCount++;
                        break;
                }
            }

            // With RetriesUntilDisconnected 1, the first failure sets the count to 1 and the state
            // stays FailureMode. The retry 5 s later sets it to 2, which is above 1, so the state
            // becomes Disconnected. With 0, the first failure disconnects at once.
            if (_state == ConnectionState.FailureMode && _retryCount > _settings.RetriesUntilDisconnected)
            {
                ChangeState(ConnectionState.Disconnected);
            }
        }

        private void ChangeState(ConnectionState newState)
        {
            // A repeated move to the same state raises nothing.
            if (_state == newState) return;
            switch (newState)
            {
                case ConnectionState.Disconnected:
                    Log.Verbose(_logger,  "Disconect detected");
                    ConnectivityEvents.OnDisconnected.Call();
                    if (_stateChangedCallback != null) _stateChangedCallback.Invoke(false);
                    break;
                case ConnectionState.Connected:
                    // Coming back from FailureMode raises nothing, because listeners were never
                    // told about the failure.
                    if (_state == ConnectionState.Disconnected || _state == ConnectionState.Start)
                    {
                        Log.Verbose(_logger, "Internet connection detected");
                        ConnectivityEvents.OnConnected.Call();
                        if(_stateChangedCallback != null) _stateChangedCallback.Invoke(true);
                    }
                    break;
            }
            
            // The state is written last so the checks above compare against the previous state.
            _state = newState;
        }
    }
}
