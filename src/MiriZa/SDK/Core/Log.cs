/*
 * Static logging helpers that prefix an optional tag as "[tag] " and route each message to the
 * Unity console by level: Warn goes to LogWarning, Error and Exception go to LogError, and Verbose
 * and Info go to Log. Exceptions are rendered with ToString, or as "null exception" when null.
 * Every public method funnels into Write, which holds one lock around the Unity call. If that call
 * throws, the line goes to standard error prefixed with its level name, and a failure there is
 * swallowed.
 */
using System;

namespace MiriZa.SDK.Core
{
    /// <summary>
    /// Tagged logging, callable from any thread; a failing sink falls back to the console and never
    /// throws into the caller.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Held around each Unity log call, so calls from this class run one at a time across
        /// threads.
        /// </summary>
        private static readonly object Lock = new object();

        public static void Verbose(string message) => Write(Level.Verbose, null, message);
        public static void Verbose(string tag, string message) => Write(Level.Verbose, tag, message);
        public static void Info(string tag, string message) => Write(Level.Info, tag, message);
        public static void Warn(string message) => Write(Level.Warn, null, message);
        public static void Warn(string tag, string message) => Write(Level.Warn, tag, message);
        public static void Error(string message) => Write(Level.Error, null, message);
        public static void Error(string tag, string message) => Write(Level.Error, tag, message);
        public static void Exception(Exception exception) => Write(Level.Error, null, Describe(exception));
        public static void Exception(string tag, Exception exception) => Write(Level.Error, tag, Describe(exception));

        private enum Level
        {
            Verbose,
            Info,
            Warn,
            Error
        }

        private static string Describe(Exception exception)
        {
            return exception == null ? "null exception" : exception.ToString();
        }

        private static void Write(Level level, string tag, string message)
        {
            // A null or empty tag gives the bare message; for example, tag "Net" and message "up"
            // give "[Net] up".
            var line = string.IsNullOrEmpty(tag) ? message : "[" + tag + "] " + message;
            try
            {
                lock (Lock)
                {
                    switch (level)
                    {
                        case Level.Warn:
                            UnityEngine.Debug.LogWarning(line);
                            break;
                        case Level.Error:
                            UnityEngine.Debug.LogError(line);
                            break;
                        default:
                            UnityEngine.Debug.Log(line);
                            break;
                    }
                }
            }
            catch
            {
                // The fallback line uses the enum name, for example "Error: [Net] up".
                try
                {
                    Console.Error.WriteLine(level + ": " + line);
                }
                catch
                {
                    // Nowhere left to report to.
                }
            }
        }
    }
}
