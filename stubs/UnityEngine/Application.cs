// Stand-in for the Unity engine: Application (scene loads go to EngineLoop), Screen, SystemInfo,
// Input (the mouse follows finger 0 fed to EasyTouch), Debug (to standard error) and their enums.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed partial class Application
    {
        private static string s_persistentDataPath;

        /// <summary>Set by the host; defaults to ./data under the working directory.</summary>
        public static string persistentDataPath
        {
            get { return s_persistentDataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "data"); }
            set { s_persistentDataPath = value; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        /// <summary>The host builds the scene at the end of the frame, after the old scene's objects are destroyed.</summary>
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineLoop.RequestSceneLoad(levelName);
        }

        public static void OpenURL(string url)
        {
            Console.Error.WriteLine("[OpenURL] " + url);
        }
    }

    public sealed partial class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public sealed partial class SystemInfo
    {
        // Each game process on this machine stands for its own device: the loopback address it binds
        // (GAME_LOOPBACK_ADDRESS, see Networking) is part of the id.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string device = Environment.MachineName + "/" + Environment.GetEnvironmentVariable("GAME_LOOPBACK_ADDRESS");
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(device));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public sealed partial class Input
    {
        public static bool anyKeyDown { get { return false; } }
        /// <summary>Follows finger 0 as the device feeds it (EasyTouch.FeedTouch).</summary>
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }
    }

    public static partial class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine("[Log] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("[Error] " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("[Exception] " + exception);
        }
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21,
        Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28,
        Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
        Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42
    }
}
