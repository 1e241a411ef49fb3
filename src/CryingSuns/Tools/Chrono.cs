using System;
using System.Collections.Generic;

using UnityEngine ;
using System.Diagnostics;

namespace CryingSuns.Tools
{
	//Used to perform chronometry
	public struct ChronoItem
	{
		public DateTime startedAt;
		public ChronoItem(DateTime _startedAt)
		{
			startedAt = _startedAt;
		}
	}
	public static class Chrono
	{
		private static Dictionary<string, ChronoItem> chronoDict = new Dictionary<string, ChronoItem>() ;

		/// <summary>
		/// The Conditional attributes remove calls to these methods, argument evaluation included,
		/// from builds that define neither DEVELOPMENT_BUILD nor UNITY_EDITOR.
		/// </summary>
		[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
		public static void Clear()
		{
			chronoDict.Clear() ;
		}

		// Start a chronometer for a specific action (name optional)
		[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
		public static void Start(string _name = "")
		{
			// Starting a name that is already running overwrites its start time.
			chronoDict[_name] = new ChronoItem(System.DateTime.Now) ;
		}
		
		// Stop the chrono for a specific action (being optional, the label in front of the chrono result).
		[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
		public static void Stop(string _name = "", string _optionalLabel = "")
		{
			_optionalLabel = _optionalLabel == ""  ? _name + " took: " : _optionalLabel ;
			// Start must have run for this name since its last Stop; otherwise the dictionary
			// lookup throws.
			UnityEngine.Debug.Log(_optionalLabel + " " + System.DateTime.Now.Subtract(chronoDict[_name].startedAt).TotalMilliseconds + "ms");
			chronoDict.Remove(_name);
		}
		[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
		public static void StopAndStart(string _name, string _optionalLabel = "")
		{
		}

    }
}
