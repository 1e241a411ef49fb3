/*
 * Tag-filtered logging: each message is stored in a bounded in-memory history, broadcast to
 * subscribers, and printed to the Unity console only when its tags satisfy one of the allowed tag
 * combinations of the loaded config. The static constructor loads the config from Resources, and
 * LoadConfig can swap it later. Because of the Conditional attributes, calls to the logging
 * methods are only kept when DEVELOPMENT_BUILD or UNITY_EDITOR is defined.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Tools
{
	// /!\ MUST STAY A PURE C# CLASS THAT CANNOT RELY ON UNITY'S MONOBEHAVIOUR FEATURES /!\ //
	// IT CAN BE USED ANYWHERE!

	/// <summary>
	/// Logger declaration solely through tags.
	/// </summary>
	public static class Logger
	{
		public const int LOG_CACHE_SIZE = 500;
		/// <summary>
		/// Holds at most LOG_CACHE_SIZE (500) entries, as the oldest are dequeued before a new one
		/// goes in.
		/// </summary>
		public static Queue<LoggedMessage> logs = new Queue<LoggedMessage>(LOG_CACHE_SIZE);
		public static LoggerConfig Config { get; private set; }

		public struct LoggedMessage
		{
			public LogType type;
			public string message;
			public string mandatoryFirstTag;
			public string[] otherTags;
			public float time;
			public int frame;

			public bool ShouldDisplay()
			{
				// Config is a Unity object, so a missing or destroyed config tests false and the
				// message is not shown; otherwise it shows when TagsAreMatching finds a matching
				// combination.
				return ((Config) ? Logger.TagsAreMatching(this.mandatoryFirstTag, this.otherTags) : "") != "";
			}

			public string GetLine()
			{
				string matchingConfigLabel = (Config) ? Logger.TagsAreMatching(this.mandatoryFirstTag, this.otherTags) : "";
				// The line joins the time formatted by ERoundStr(1), the frame number, the matched
				// combination in brackets and the message.
				return string.Format("{0}s - {1} - [{2}] {3}", this.time.ERoundStr(1), this.frame, matchingConfigLabel,
					this.message);
			}
		}

		public static event UnityAction<LoggedMessage> OnMessageLogged;

		static Logger()
		{
			// Expects a LoggerConfig asset named "LoggerConfig_local" in Resources; otherwise the
			// cast yields null and nothing is displayed.
			LoadConfig("local");
		}

		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		public static void A(string _message, string _mandatoryFirstTag, params string[] _otherTags)
		{
			L(LogType.Assert, _message, _mandatoryFirstTag, _otherTags);
		}

		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		public static void Er(string _message, string _mandatoryFirstTag, params string[] _otherTags)
		{
			L(LogType.Error, _message, _mandatoryFirstTag, _otherTags);
		}

		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		public static void Ex(string _message, string _mandatoryFirstTag, params string[] _otherTags)
		{
			L(LogType.Exception, _message, _mandatoryFirstTag, _otherTags);
		}

		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		public static void L(string _message, string _mandatoryFirstTag, params string[] _otherTags)
		{
			L(LogType.Log, _message, _mandatoryFirstTag, _otherTags);
		}

		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		public static void W(string _message, string _mandatoryFirstTag, params string[] _otherTags)
		{
			L(LogType.Warning, _message, _mandatoryFirstTag, _otherTags);
		}

		/// <summary>
		/// Logs tags and values to the console if the tags are accepted.
		/// </summary>
		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		public static void L(LogType _logType, string _message, string _mandatoryFirstTag, params string[] _otherTags)
		{
			while (logs.Count >= LOG_CACHE_SIZE) {
				logs.Dequeue();
			}
			LoggedMessage loggedMessage = new LoggedMessage() {
				type = _logType,
				message = _message,
				mandatoryFirstTag = _mandatoryFirstTag,
				otherTags = _otherTags,
				time = Time.time,
				frame = Time.frameCount,
			};
			logs.Enqueue(loggedMessage);
			// Subscribers receive every message, whether or not it passes the tag filter.
			OnMessageLogged?.Invoke(loggedMessage);

			if (loggedMessage.ShouldDisplay()) {
				UnityEngine.Debug.unityLogger.Log(loggedMessage.GetLine());
			}
		}

		public static string GetConfigFileName(string _name)
		{
			return "LoggerConfig_" + _name;
		}

		public static LoggerConfig LoadConfig(LoggerConfig _config)
		{
			Config = _config;
			return Config;
		}

		public static LoggerConfig LoadConfig(string _name = "local")
		{
			string configFileName = GetConfigFileName(_name);
			return LoadConfig(Resources.Load(configFileName) as LoggerConfig);
		}

		public static string TagsAreMatching(string _mandatoryFirstTagToTest, params string[] _tagsToTest)
		{
			string _matchingConfig = "";
			// Requires a non-null Config; only the optional tags are recorded as encountered, not
			// the mandatory first one.
			Config.EncounterTags(_tagsToTest);
			// The first combination whose every tag equals the mandatory tag or one of the others
			// wins; e.g. allowed ("UI", "Map") with call tags "UI", "Map", "X" returns "UI&Map",
			// while "UI" alone returns "".
			foreach (LoggerConfig.AndExpression andExpressions in Config.AllowedTags) {
				bool match = true;
				_matchingConfig = "";
				foreach (string configTag in andExpressions.tags) {
					bool tagMatch = false;
					tagMatch = _mandatoryFirstTagToTest == configTag;
					if (!tagMatch) {
						foreach (string tagToTest in _tagsToTest) {
							if (tagToTest == configTag) {
								tagMatch = true;
								break;
							}
						}
					}
					if (!tagMatch) {
						match = false;
						break;
					}
					_matchingConfig += configTag + "&";
				}
				if (match) {
					_matchingConfig = _matchingConfig.Substring(0, _matchingConfig.Length - 1);
					break;
				} else {
					_matchingConfig = "";
				}
			}
			return _matchingConfig;
		}
	}
}
