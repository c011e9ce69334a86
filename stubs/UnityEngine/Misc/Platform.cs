// Stand-in for the Unity engine: GUIUtility, TextEditor, UISystemProfilerApi, CrashReportHandler and UnityEngine.Device, and a type in each of Profiling and SocialPlatforms.Impl, namespaces that the game's files import.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GUIUtility
    {
        /// <summary>
        /// Only a static string in this stub, unlike Unity, which uses the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public partial class TextEditor
    {
        public string text { get; set; } = "";
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }

        public string SelectedText
        {
            get
            {
                int start = Math.Min(cursorIndex, selectIndex);
                int end = Math.Max(cursorIndex, selectIndex);
                start = Math.Max(0, Math.Min(start, text.Length));
                end = Math.Max(0, Math.Min(end, text.Length));
                return text.Substring(start, end - start);
            }
        }

        public bool hasSelection => cursorIndex != selectIndex;

        public void SelectAll()
        {
            cursorIndex = 0;
            selectIndex = text.Length;
        }

        public void Copy()
        {
            if (hasSelection)
            {
                GUIUtility.systemCopyBuffer = SelectedText;
            }
        }
    }

    public static partial class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj)
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    public sealed partial class Profiler
    {
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static partial class CrashReportHandler
    {
        private static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        public static bool enableCaptureExceptions { get; set; } = true;

        public static uint logBufferSize { get; set; } = 10;
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public partial class AchievementDescription
    {
    }
}

namespace UnityEngine.Device
{
    public static partial class Application
    {
        public static string version => UnityEngine.Application.version;
    }
}
