// Stand-in for UnityEngine.Advertisements 3.x: every placement is ready and a shown ad finishes (next frame).
using System;
using System.Threading;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>
        /// Does nothing here, while Unity Ads starts its SDK and loads placements for this game id.
        /// </summary>
        public static void Initialize(string gameId, bool testMode = false)
        {
        }

        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("Ad shown: " + placementId);
            var callback = showOptions?.resultCallback;
            if (callback != null)
            {
                BestHTTP.MainThread.Post(SynchronizationContext.Current, () => callback(ShowResult.Finished));
            }
        }
    }
}
