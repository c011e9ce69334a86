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

        public static bool isDebugBuild { get; set; }

        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => Write(LogType.Log, Format(message), "");
        public static void Log(object message, Object context) => Write(LogType.Log, Format(message), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Format(message), "");
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Format(message), "");
        public static void LogError(object message) => Write(LogType.Error, Format(message), "");
        public static void LogError(object message, Object context) => Write(LogType.Error, Format(message), "");
        public static void LogAssertion(object message) => Write(LogType.Assert, Format(message), "");
        public static void LogAssertion(object message, Object context) => Write(LogType.Assert, Format(message), "");

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args), "");
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => Write(logType, string.Format(CultureInfo.InvariantCulture, format, args), "");
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(CultureInfo.InvariantCulture, format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(CultureInfo.InvariantCulture, format, args), "");
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);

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

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, Format(message), "");
            }
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message, "");
            }
        }

        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                Write(LogType.Assert, string.Format(CultureInfo.InvariantCulture, format, args), "");
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void Break()
        {
        }

        public static void ClearDeveloperConsole()
        {
        }

        private static string Format(object message) => message == null ? "Null" : message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();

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

    public enum LogOption
    {
        None = 0,
        NoStacktrace = 1,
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

    public static partial class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(message, userMessage);
            }
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Fail("Value was False", message);
            }
        }

        public static void IsFalse(bool condition) => IsFalse(condition, null);

        public static void IsFalse(bool condition, string message)
        {
            if (condition)
            {
                Fail("Value was True", message);
            }
        }

        public static void IsNull(object value) => IsNull(value, null);

        public static void IsNull(object value, string message)
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (!isNull)
            {
                Fail("Value was not Null", message);
            }
        }

        public static void IsNotNull(object value) => IsNotNull(value, null);

        public static void IsNotNull(object value, string message)
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (isNull)
            {
                Fail("Value was Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);

        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);

        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
            }
        }

        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, 1E-05f, null);

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, tolerance, null);

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance)
            {
                Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
            }
        }
    }
}
