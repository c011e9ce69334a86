// Stand-in for the Unity engine: RuntimePlatform, Hash128, GUIUtility, TextEditor, UISystemProfilerApi, Profiling, CrashReportHandler, SocialPlatforms.Impl and UnityEngine.Device.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    [Serializable]
    public partial struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
    {
        private ulong u64_0;
        private ulong u64_1;

        public Hash128(ulong u64_0, ulong u64_1)
        {
            this.u64_0 = u64_0;
            this.u64_1 = u64_1;
        }

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            u64_0 = ((ulong)u32_1 << 32) | u32_0;
            u64_1 = ((ulong)u32_3 << 32) | u32_2;
        }

        public bool isValid => u64_0 != 0 || u64_1 != 0;

        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").PadRight(32, '0');
            ulong a = 0, b = 0;
            for (int i = 0; i < 8; i++)
            {
                a |= (ulong)byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber) << (i * 8);
                b |= (ulong)byte.Parse(s.Substring(16 + i * 2, 2), NumberStyles.HexNumber) << (i * 8);
            }
            return new Hash128(a, b);
        }

        public static Hash128 Compute(string data)
        {
            byte[] bytes = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
        }

        public void Append(string data) => this = Compute(ToString() + data);

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder(32);
            for (int i = 0; i < 8; i++)
            {
                sb.Append(((u64_0 >> (i * 8)) & 0xFF).ToString("x2"));
            }
            for (int i = 0; i < 8; i++)
            {
                sb.Append(((u64_1 >> (i * 8)) & 0xFF).ToString("x2"));
            }
            return sb.ToString();
        }

        public int CompareTo(Hash128 rhs) => u64_0 != rhs.u64_0 ? u64_0.CompareTo(rhs.u64_0) : u64_1.CompareTo(rhs.u64_1);
        public bool Equals(Hash128 obj) => u64_0 == obj.u64_0 && u64_1 == obj.u64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => u64_0.GetHashCode() ^ u64_1.GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public partial class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public partial class TextEditor
    {
        public string text { get; set; } = "";
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }
        public bool multiline { get; set; }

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

        public void SelectNone() => selectIndex = cursorIndex;

        public void Copy()
        {
            if (hasSelection)
            {
                GUIUtility.systemCopyBuffer = SelectedText;
            }
        }

        public void Cut()
        {
            Copy();
            DeleteSelection();
        }

        public bool Paste()
        {
            string clip = GUIUtility.systemCopyBuffer ?? "";
            if (clip.Length == 0)
            {
                return false;
            }
            DeleteSelection();
            text = text.Insert(cursorIndex, clip);
            cursorIndex += clip.Length;
            selectIndex = cursorIndex;
            return true;
        }

        public bool DeleteSelection()
        {
            if (!hasSelection)
            {
                return false;
            }
            int start = Math.Min(cursorIndex, selectIndex);
            text = text.Remove(start, SelectedText.Length);
            cursorIndex = start;
            selectIndex = start;
            return true;
        }
    }

    public static partial class UISystemProfilerApi
    {
        public enum SampleType
        {
            Layout = 0,
            Render = 1,
        }

        public static void BeginSample(SampleType type)
        {
        }

        public static void EndSample(SampleType type)
        {
        }

        public static void AddMarker(string name, Object obj)
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    public sealed partial class Profiler
    {
        public static bool enabled { get; set; }

        public static void BeginSample(string name)
        {
        }

        public static void BeginSample(string name, Object targetObject)
        {
        }

        public static void EndSample()
        {
        }

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static partial class CrashReportHandler
    {
        private static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        public static bool enableCaptureExceptions { get; set; } = true;

        public static uint logBufferSize { get; set; } = 10;

        public static string GetUserMetadata(string key) => metadata.TryGetValue(key, out string v) ? v : null;

        public static void SetUserMetadata(string key, string value)
        {
            if (value == null)
            {
                metadata.Remove(key);
            }
            else
            {
                metadata[key] = value;
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public partial class AchievementDescription
    {
        public AchievementDescription(string id, string title, string achievedDescription, string unachievedDescription, bool hidden, int points)
        {
            this.id = id;
            this.title = title;
            this.achievedDescription = achievedDescription;
            this.unachievedDescription = unachievedDescription;
            this.hidden = hidden;
            this.points = points;
        }

        public string id { get; set; }
        public string title { get; }
        public string achievedDescription { get; }
        public string unachievedDescription { get; }
        public bool hidden { get; }
        public int points { get; }
    }
}

namespace UnityEngine.Device
{
    public static partial class Application
    {
        public static string version => UnityEngine.Application.version;
        public static string productName => UnityEngine.Application.productName;
        public static string companyName => UnityEngine.Application.companyName;
        public static string identifier => UnityEngine.Application.identifier;
        public static string persistentDataPath => UnityEngine.Application.persistentDataPath;
        public static string dataPath => UnityEngine.Application.dataPath;
        public static string streamingAssetsPath => UnityEngine.Application.streamingAssetsPath;
        public static string temporaryCachePath => UnityEngine.Application.temporaryCachePath;
        public static bool isEditor => UnityEngine.Application.isEditor;
        public static bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
        public static string unityVersion => UnityEngine.Application.unityVersion;
        public static void OpenURL(string url) => UnityEngine.Application.OpenURL(url);
        public static void Quit() => UnityEngine.Application.Quit();
    }

    public static partial class Screen
    {
        public static int width => UnityEngine.Screen.width;
        public static int height => UnityEngine.Screen.height;
        public static float dpi => UnityEngine.Screen.dpi;
        public static Rect safeArea => UnityEngine.Screen.safeArea;
        public static Resolution currentResolution => UnityEngine.Screen.currentResolution;
        public static Resolution[] resolutions => UnityEngine.Screen.resolutions;
        public static FullScreenMode fullScreenMode { get => UnityEngine.Screen.fullScreenMode; set => UnityEngine.Screen.fullScreenMode = value; }
        public static bool fullScreen { get => UnityEngine.Screen.fullScreen; set => UnityEngine.Screen.fullScreen = value; }
    }

    public static partial class SystemInfo
    {
        public static string operatingSystem => UnityEngine.SystemInfo.operatingSystem;
        public static string deviceModel => UnityEngine.SystemInfo.deviceModel;
        public static string deviceName => UnityEngine.SystemInfo.deviceName;
        public static string deviceUniqueIdentifier => UnityEngine.SystemInfo.deviceUniqueIdentifier;
        public static DeviceType deviceType => UnityEngine.SystemInfo.deviceType;
    }
}
