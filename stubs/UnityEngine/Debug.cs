// Stand-in for Unity's Debug and its logger (messages written to the console and raised on Application.logMessageReceived), written from this project's calls.
using System;

namespace UnityEngine
{
	public interface ILogHandler
	{
		void LogFormat(LogType _logType, Object _context, string _format, params object[] _args);

		void LogException(Exception _exception, Object _context);
	}

	public interface ILogger : ILogHandler
	{
		bool logEnabled { get; set; }

		void Log(object _message);
	}

	internal sealed class ConsoleLogger : ILogger
	{
		public bool logEnabled { get; set; } = true;

		public void Log(object _message) => LogFormat(LogType.Log, null, "{0}", _message);

		public void LogFormat(LogType _logType, Object _context, string _format, params object[] _args)
		{
			string message = _args == null || _args.Length == 0 ? _format : string.Format(_format, _args);
			Debug.Write(_logType, message, null);
		}

		public void LogException(Exception _exception, Object _context)
		{
			Debug.Write(LogType.Exception, _exception.GetType().Name + ": " + _exception.Message, _exception.StackTrace ?? "");
		}
	}

	public static class Debug
	{
		private static readonly ConsoleLogger s_logger = new ConsoleLogger();

		public static ILogger unityLogger => s_logger;

		/// <summary>
		/// Always false in this stub, whereas Unity reports true in the Editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild => false;

		internal static void Write(LogType _type, string _message, string _stackTrace)
		{
			if (!s_logger.logEnabled)
			{
				return;
			}
			string line = _type == LogType.Log ? _message : "[" + _type + "] " + _message;
			if (_type == LogType.Exception && !string.IsNullOrEmpty(_stackTrace))
			{
				line += Environment.NewLine + _stackTrace;
			}
			if (_type == LogType.Log)
			{
				Console.Out.WriteLine(line);
			}
			else
			{
				Console.Error.WriteLine(line);
			}
			Application.RaiseLogMessage(_message, _stackTrace, _type);
		}

		private static string Text(object _message) => _message == null ? "Null" : _message.ToString();

		public static void Log(object _message) => Write(LogType.Log, Text(_message), null);

		/// <summary>
		/// The context is dropped here, and in the other overloads that take one. Unity keeps it so
		/// that clicking the message in the Editor console selects that object.
		/// </summary>
		public static void Log(object _message, Object _context) => Log(_message);

		public static void LogWarning(object _message) => Write(LogType.Warning, Text(_message), null);

		public static void LogWarning(object _message, Object _context) => LogWarning(_message);

		public static void LogWarningFormat(string _format, params object[] _args) => LogWarning(string.Format(_format, _args));

		public static void LogError(object _message) => Write(LogType.Error, Text(_message), null);

		public static void LogError(object _message, Object _context) => LogError(_message);

		public static void LogErrorFormat(string _format, params object[] _args) => LogError(string.Format(_format, _args));

		public static void LogException(Exception _exception) => s_logger.LogException(_exception, null);

		public static void LogException(Exception _exception, Object _context) => LogException(_exception);

		internal static void LogAssertion(string _message) => Write(LogType.Assert, _message, null);

		// Lines are drawn only in Unity's scene view: nothing to hold here.
		public static void DrawLine(Vector3 _start, Vector3 _end, Color _color)
		{
		}
	}
}
