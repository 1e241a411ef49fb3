/*
 * Plays this object's AudioSource when the state machine enters the main music state.
 */
using UnityEngine;

namespace CryingSuns
{
	[RequireComponent(typeof(AudioSource))]
	public class MusicManagerBehaviour : FsmListenerBehaviour
	{
		AudioSource audioSource;

		/// <summary>
		/// Fetched once and cached. RequireComponent ensures the component is present.
		/// </summary>
		AudioSource AudioSource
		{
			get
			{
				if (audioSource == null)
				{
					audioSource = GetComponent<AudioSource>();
				}

				return audioSource;
			}
		}

		/// <summary>
		/// The phase and state arguments are ignored. Entering this state always calls Play.
		/// </summary>
		[FsmListenerMethod(MagicPlaymakerNames.MainMusic, FsmListenerPhase.OnEntered)]
		void MusicManager(FsmListenerPhase _phase, string _state, string _fromState)
		{
			AudioSource.Play();
		}
	}
}
