// Stand-in for the Unity engine: Debug and LogType (writes to the console, raises Application.logMessageReceived).
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static partial class Debug
    {
        private static readonly object consoleLock = new object();

        public static event Action<string, LogType> Logged;

        public static bool WriteToConsole { get; set; } = true;

        /// <summary>
        /// This is settable and starts false here, unlike Unity, where it is read-only and always
        /// true in the Editor.
        /// </summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Write(LogType.Log, Format(message), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Format(message), "");
        /// <summary>
        /// The context object is ignored here; Unity uses it to link the message to that object.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Format(message), "");
        public static void LogError(object message) => Write(LogType.Error, Format(message), "");

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args), "");

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                Write(LogType.Exception, "Null", "");
                return;
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed", "");
            }
        }

        private static string Format(object message) => message == null ? "Null" : message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();

        /// <summary>
        /// All calls except LogException pass an empty stack trace here, while Unity normally
        /// attaches the captured script stack trace to the message it reports.
        /// </summary>
        private static void Write(LogType type, string condition, string stackTrace, string consoleText = null)
        {
            if (WriteToConsole)
            {
                string prefix = type switch
                {
                    LogType.Warning => "[Warning] ",
                    LogType.Error => "[Error] ",
                    LogType.Assert => "[Assert] ",
                    LogType.Exception => "[Exception] ",
                    _ => "",
                };
                lock (consoleLock)
                {
                    if (type == LogType.Log)
                    {
                        Console.Out.WriteLine(condition);
                    }
                    else
                    {
                        Console.Error.WriteLine(prefix + (consoleText ?? condition));
                    }
                }
            }
            Logged?.Invoke(condition, type);
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}

namespace UnityEngine.Assertions
{
    public partial class AssertionException : Exception
    {
        private readonly string m_UserMessage;

        public AssertionException(string message, string userMessage)
            : base(message)
        {
            m_UserMessage = userMessage;
        }

        public override string Message => m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage;
    }
}
