// Stand-in for UnityEngine.Screen, Application and SystemInfo on an Android device with a 1280x720 screen.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Belarusian = 2,
        English = 10,
        Russian = 30,
        Ukrainian = 39
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        LandscapeLeft = 3
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 whatever the orientation, unlike Unity, which reports the current
        /// screen size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; } = true;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    public static class Application
    {
        public static bool quitRequested;

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Taken from LC_ALL or LANG, else English, unlike Unity, which reports the device
        /// language.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LC_ALL");
                if (string.IsNullOrEmpty(lang))
                {
                    lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                }
                if (lang.StartsWith("ru", StringComparison.OrdinalIgnoreCase))
                {
                    return SystemLanguage.Russian;
                }
                if (lang.StartsWith("uk", StringComparison.OrdinalIgnoreCase))
                {
                    return SystemLanguage.Ukrainian;
                }
                if (lang.StartsWith("be", StringComparison.OrdinalIgnoreCase))
                {
                    return SystemLanguage.Belarusian;
                }
                return SystemLanguage.English;
            }
        }

        public static void OpenURL(string url)
        {
            // Only logs; Unity opens the URL.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only sets a flag; Unity's Quit closes the player.
            quitRequested = true;
        }
    }

    public static class SystemInfo
    {
        private static string _deviceUniqueIdentifier;

        // Derived from the working directory, so two players run from two folders are two devices.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (_deviceUniqueIdentifier == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(Directory.GetCurrentDirectory())));
                    _deviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return _deviceUniqueIdentifier;
            }
        }
    }
}
