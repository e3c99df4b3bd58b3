/*
 * Timing and retry limits in whole seconds and counts, which ConnectivityChecker reads when it
 * starts.
 */
using System;
using UnityEngine;

namespace MiriZa.SDK.Connectivity
{
    [Serializable]
    public class ConnectivitySettings
    {
        [SerializeField, Tooltip("Seconds to first check")] private int _firstCheck = 2;
        public int FirstCheck => _firstCheck;
        
        [SerializeField, Tooltip("Seconds between checks")] private int _checkPeriod = 120;
        public int CheckPeriod => _checkPeriod;

        [SerializeField, Tooltip("Seconds between retry in \"Failure mode\"")] private int _retryPeriod = 5;
        public int RetryPeriod => _retryPeriod;

        /// <summary>
        /// ConnectivityChecker disconnects once its failure count exceeds this value: 0 disconnects
        /// on the first failed check, and 1 allows one retry.
        /// </summary>
        [SerializeField, Tooltip("Retries count in \"Failure mode\", \n 0 == no retries")]
        private int _retriesUntilDisconnected = 1;
        public int RetriesUntilDisconnected => _retriesUntilDisconnected;
    }
}
