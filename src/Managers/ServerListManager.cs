/*
 * Polls the server list endpoint on a timer and publishes the results through the server list
 * contract. A coroutine waits until SECONDS have passed since lastRequestTime and then sends an
 * HTTP request. The response handler either publishes the parsed config or reports a state and
 * reschedules by moving lastRequestTime. Every state pushed into the contract is turned into a
 * network event, and each published config is passed to ServersHolder.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using BestHTTP;
using ExEvent;
using NetworkEvents = ExEvent.NetworkEvents;
using MiriZa.SDK.Core;
using Network;
using Red;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Managers
{
    public class ServerListManager : EventBehaviour
    {
        // ReSharper disable once InconsistentNaming
        public class RefreshState
        {
            public ServerListState Type;
            public string Message;
            public RefreshState(ServerListState type) => Type = type;
            public RefreshState(ServerListState type, string message)
            {
                Type = type;
                Message = message;
            }
        }
        
        
        private static ServerListManager instance;
        public static ServerListManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // On first access this creates a new GameObject carrying this component, and
                    // its Awake registers the contract.
                    var go = new GameObject("!ServerListRefresher", typeof(ServerListManager));
                    go.transform.SetAsFirstSibling();
                    instance = go.GetComponent<ServerListManager>();
                }

                return instance;
            }
        }

        public static ServerListManager GetInstance() => Instance;

        /// <summary>
        /// Minimum interval between requests in seconds, and also the upper bound that GetSeconds
        /// returns.
        /// </summary>
        private static int SECONDS = 10;
        /// <summary>
        /// Starting at -10 makes the interval check pass at once, so the first request goes out
        /// after the loop's first 0.2 s wait.
        /// </summary>
        private float lastRequestTime = -10.0f;

        private Uri _address;
        private CServerListManager _contract;

        private void Awake()
        {
            _contract = this.GetOrCreate<CServerListManager>();
            App.Common.Register(_contract);
        }

        private void Start()
        {
            // The SERVER_LIST_URL environment variable overrides the built-in address, and bundle
            // code, platform and version are appended as query parameters.
            _address = new Uri((Environment.GetEnvironmentVariable("SERVER_LIST_URL") ?? "https://game.example/serverlist.php") + $"?bundleCode={Config.BUNDLE_CODE}" +
                               $"&platform={Application.platform}" + $"&version={CurrentBundleVersion.version}");
            _contract.State.Subscribe(StateToEvent);
            _contract.ServerList.Subscribe(ServersHolder.Refresh);
            StartCoroutine(RefreshServerList());
        }

        /// <summary>
        /// Moves lastRequestTime so the loop fires after the given delay. A value of 0 forces the
        /// next check to pass. With seconds = 3, lastRequestTime becomes now - 7, so the 10 s check
        /// passes in 3 s.
        /// </summary>
        public void ScheduleRequest(int seconds = 0)
        {
            if (seconds == 0)
                lastRequestTime = -100;
            else
                lastRequestTime = Time.realtimeSinceStartup - SECONDS + seconds;
        }

        /// <summary>
        /// Seconds left until the next request, clamped to 0..SECONDS. For example, 4.4 s after a
        /// request it gives 10 - 4 = 6. After ScheduleRequest(1000) it reads 10, not 1000.
        /// </summary>
        public int GetSeconds()
        {
            var sec = SECONDS - Mathf.RoundToInt(Time.realtimeSinceStartup - lastRequestTime);
            return Mathf.Clamp(sec, 0, SECONDS);
        }

        private IEnumerator RefreshServerList()
        {
            yield return null;
            yield return null;
            var waiter = new WaitForSeconds(0.2f);
            while (true)
            {
                do
                {
                    // Checks every 0.2 s, so a ScheduleRequest call takes effect within one wait.
                    yield return waiter;
                } while (Time.realtimeSinceStartup - lastRequestTime < SECONDS);

                // Stamping the time before sending makes the next request wait a full interval
                // unless the handler reschedules.
                lastRequestTime = Time.realtimeSinceStartup;
                _contract.State.OnNext(new RefreshState(ServerListState.PROGRESS, "Connecting..."));

                var request = new HTTPRequest(_address, ServerlistResponse) {DisableCache = true};
                request.Send();
                // The loop waits for this request to finish, so it never has two requests
                // outstanding.
                yield return StartCoroutine(request);
            }

            // ReSharper disable once FunctionNeverReturns
        }

        private void ServerlistResponse(HTTPRequest request, HTTPResponse response)
        {
            if (response == null || response.StatusCode == 0)
            {
                // A missing response or status 0 counts as a connection failure and is retried
                // after a 5 s countdown.
                StartCoroutine(RetryRequest(5));
            }
            else if (response.StatusCode != 200)
            {
                _contract.State.OnNext(new RefreshState(ServerListState.PROGRESS_TEMP_ERROR,
                    "Error getting Server List: " + response.StatusCode));
                StartCoroutine(RetryRequest(10));
            }
            else
            {
                ServerListConfig config;
                try
                {
                    config = JsonConvert.DeserializeObject<ServerListConfig>(response.DataAsText);
                }
                catch
                {
                    _contract.State.OnNext(new RefreshState(ServerListState.ERROR, "Error parsing config"));
                    return;
                }

                try
                {
                    if (config.error_code != null)
                    {
                        // Code 100 means an update is required and pushes the next request about
                        // 1000 s out. Any other code, including one that fails to parse and reads
                        // as 0, retries in 10 s.
                        GameStartPanel.instance.SetTitle(config.error_msg);
                        int.TryParse(config.error_code, out var errorCode);
                        if (errorCode == 100) // Update is required
                        {
                            _contract.State.OnNext(new RefreshState(ServerListState.NEED_UPDATE));
                            ScheduleRequest(1000);
                        }
                        else
                        {
                            ScheduleRequest(10);
                        }
                    }
                    else if (config.clusters == null || config.clusters.Count == 0)
                    {
                        Log.Error("ServerList is empty");
                        _contract.State.OnNext(new RefreshState(ServerListState.NO_SERVERS));
                        ScheduleRequest(10);
                    }
                    else
                    {
                        // Only a non-empty list is post-processed and published, and the next poll
                        // then comes after the normal interval.
                        config.PostProcess();
                        _contract.ServerList.Value = config;
                        _contract.State.OnNext(new RefreshState(ServerListState.SUCCESS));
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    _contract.State.OnNext(new RefreshState(ServerListState.ERROR, "Unknown error"));
                }
            }
        }

        private IEnumerator RetryRequest(int seconds)
        {
            // Pushes the next request past the countdown. With seconds = 5 it sets lastRequestTime
            // to now, so the loop stays idle for 10 s, while the countdown forces a request after
            // 5 s.
            ScheduleRequest(5 + seconds);
            for (var i = seconds; i > 0; --i)
            {
                _contract.State.OnNext(new RefreshState(ServerListState.PROGRESS_TEMP_ERROR,
                    "No connection to server, retry in " + i));
                yield return new WaitForSeconds(1.0f);
            }

            ScheduleRequest();
        }

        private void StateToEvent(RefreshState state)
        {
            // Null states are ignored.
            if (state is null) return;
            switch (state.Type)
            {
                case ServerListState.SUCCESS:
                    NetworkEvents.ServerList.Call(ServerListState.SUCCESS);
                    break;
                case ServerListState.NEED_UPDATE:
                    // NEED_UPDATE also fires UpdateRequired before the network event is raised.
                    _contract.UpdateRequired.Execute();
                    NetworkEvents.ServerList.Call(state.Type, state.Message);
                    break;
                default:
                    NetworkEvents.ServerList.Call(state.Type, state.Message);
                    break;
            }
        }
    }
}
