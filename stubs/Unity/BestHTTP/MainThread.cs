// Stand-in helper for the outside libraries: runs a callback on the thread whose SynchronizationContext was captured.
using System;
using System.Threading;

namespace BestHTTP
{
    internal static class MainThread
    {
        public static void Post(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
