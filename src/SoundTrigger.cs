/*
 * Fires the configured Wwise event link on Awake when playAtAwake is set, and again each time Play
 * is called.
 */
using UnityEngine;
using CryingSuns.Tools.Audio;

public class SoundTrigger : MonoBehaviour
{
	[SerializeField] private WwiseEventLinkNames soundId;
	[SerializeField] private bool playAtAwake;

	public void Awake()
	{
		if (playAtAwake)
		{
			Play ();
		}
	}

	public void Play()
	{
		WwiseEventLinks.TriggerNamedLink (soundId);
	}
}
