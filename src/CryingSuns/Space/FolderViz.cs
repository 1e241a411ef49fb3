/*
 * Plays a power-up animation on the child Animator. It uses the fast trigger once the save state
 * records that the animation was seen, and the slow trigger before that, and it sets that flag on
 * every call. OnAnimationComplete fires only when NotifyAnimationComplete is called.
 */
using CryingSuns.Space;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Space
{
	public class FolderViz : MonoBehaviour
	{
		private Animator animator = null;
		private const string slowFolderAnimTrigger = "PowerUpSlow";
		private const string fastFolderAnimTrigger = "PowerUpFast";

		public event UnityAction OnAnimationComplete;

		void Awake()
		{
			this.animator = GetComponentInChildren<Animator>();
		}

		public void StartAnimation()
		{
			if (GameState.CurrentSaveState.HasSeenFolderAnimation)
			{
				animator.SetTrigger(fastFolderAnimTrigger);
			}
			else
			{
				animator.SetTrigger(slowFolderAnimTrigger);
			}
			GameState.CurrentSaveState.HasSeenFolderAnimation = true;
		}

		public void NotifyAnimationComplete()
		{
			OnAnimationComplete?.Invoke();
		}
	}
}
