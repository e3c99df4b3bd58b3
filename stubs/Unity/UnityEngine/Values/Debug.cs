// Stand-in for UnityEngine.Debug: every message is one line on standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object _lock = new object();

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);

        public static void LogException(Exception exception)
        {
            // Only the first stack frame is kept, while Unity logs the whole trace.
            string where = exception.StackTrace?.Split('\n')[0].Trim() ?? "";
            Write("Exception: ", $"{exception.GetType().FullName}: {exception.Message} {where}".TrimEnd());
        }

        private static void Write(string prefix, object message)
        {
            lock (_lock)
            {
                Console.Out.WriteLine(prefix + (message ?? "Null"));
                Console.Out.Flush();
            }
        }
    }
}
