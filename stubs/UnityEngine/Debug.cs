// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>The kind of a log message.</summary>
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	/// <summary>
	/// The engine's log. Every message raises <see cref="logged"/> (message, stack trace, type); it is
	/// written to the console only when the environment variable UNITY_STANDIN_LOG is 1.
	/// Lines are not drawn.
	/// </summary>
	public static class Debug
	{
		/// <summary>Raised for every message: (message, stack trace, type). Tests listen here.</summary>
		public static event Action<string, string, LogType> logged;

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (stackTrace == null)
				stackTrace = type == LogType.Error || type == LogType.Assert ? new System.Diagnostics.StackTrace(2, false).ToString() : "";
			if (Environment.GetEnvironmentVariable("UNITY_STANDIN_LOG") == "1")
			{
				string prefix = type == LogType.Log ? "" : "[" + type + "] ";
				Console.Out.WriteLine(prefix + text);
			}
			Action<string, string, LogType> handler = logged;
			if (handler != null) handler(text, stackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, null); }

		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }

		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }

		/// <summary>Logs "TypeName: message" with the exception's own stack trace.</summary>
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			if (exception == null)
			{
				Write(LogType.Exception, "Null", "");
				return;
			}
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		/// <summary>Pauses the editor in Unity; nothing here.</summary>
		public static void Break() { }
	}
}
