// Stand-in for UnityEngine's Debug (the engine is not rebuilt): log lines go to stdout with a level prefix.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message) { Console.Out.WriteLine("[Unity " + level + "] " + message); }

        /// <summary>
        /// The context object is ignored, where Unity uses it to link the message to an object in
        /// the editor.
        /// </summary>
        public static void Log(object message, Object context = null) { Write("Log", message); }
        public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogWarning(object message, Object context = null) { Write("Warning", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
        public static void LogError(object message, Object context = null) { Write("Error", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogException(Exception exception, Object context = null) { Write("Exception", exception); }
    }
}
