// Stand-in for Wwise's AkSoundEngine (records what the game posts and sets; no sound plays), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
	public struct PostedEvent
	{
		public uint playingId;
		public string eventName;
		public GameObject gameObject;
	}

	private static uint lastPlayingId;

	private static readonly List<PostedEvent> posted = new List<PostedEvent>();
	private static readonly HashSet<uint> playing = new HashSet<uint>();
	private static readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();
	private static readonly Dictionary<string, string> states = new Dictionary<string, string>();
	private static readonly Dictionary<string, string> switches = new Dictionary<string, string>();

	// Every event posted, the playing ids not stopped yet, and the RTPC values, states and switches as last set.
	public static IReadOnlyList<PostedEvent> Posted => posted;
	public static IReadOnlyCollection<uint> Playing => playing;
	public static IReadOnlyDictionary<string, float> RTPCValues => rtpcValues;
	public static IReadOnlyDictionary<string, string> States => states;
	public static IReadOnlyDictionary<string, string> Switches => switches;

	// Returns the playing id of the posted event (never 0, which Wwise uses for a failed post).
	public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
	{
		if (string.IsNullOrEmpty(in_pszEventName))
			return 0;

		uint playingId = ++lastPlayingId;
		posted.Add(new PostedEvent { playingId = playingId, eventName = in_pszEventName, gameObject = in_gameObjectID });
		playing.Add(playingId);
		return playingId;
	}

	public static void StopPlayingID(uint in_playingID)
	{
		playing.Remove(in_playingID);
	}

	public static void StopAll()
	{
		playing.Clear();
	}

	public static void SetRTPCValue(string in_pszRtpcName, float in_value)
	{
		rtpcValues[in_pszRtpcName] = in_value;
	}

	public static void SetState(string in_pszStateGroup, string in_pszState)
	{
		states[in_pszStateGroup] = in_pszState;
	}

	public static void SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
	{
		switches[in_pszSwitchGroup] = in_pszSwitchState;
	}
}
