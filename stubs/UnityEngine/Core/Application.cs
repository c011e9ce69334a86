// Stand-in for the Unity engine: Application (paths, version, opened addresses, quitting, log callbacks).
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string persistentPath;

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        public static string version { get; set; } =
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "0.0.0";

        public static string productName { get; set; } = "Game";

        public static string companyName { get; set; } = "";

        /// <summary>
        /// Always false here, even where Unity would report true when run in the editor.
        /// </summary>
        public static bool isEditor => false;

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RailwayGame");
                    Directory.CreateDirectory(persistentPath);
                }
                return persistentPath;
            }
            // Unlike Unity, where persistentDataPath is read-only, this stub lets a caller replace
            // the path, and it creates the folder on assignment.
            set
            {
                persistentPath = value;
                Directory.CreateDirectory(value);
            }
        }

        /// <summary>
        /// The address that OpenURL opened last (no browser is started).
        /// </summary>
        public static string StandInOpenedUrl { get; private set; }

        public static void OpenURL(string url)
        {
            StandInOpenedUrl = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (EngineLoop.QuitRequested)
            {
                return;
            }
            EngineLoop.ExitCode = exitCode;
            EngineLoop.QuitRequested = true;
            quitting?.Invoke();
            foreach (GameObject go in GameObject.LiveObjects())
            {
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                {
                    mb.Message("OnApplicationQuit");
                }
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}
