/*
 * Drives the global Time.timeScale for cutscene playback: it multiplies the scale by a factor and
 * clamps it to 0–100, resets it to 1, or pauses at 0. Each frame it prints the time and the scale
 * to an optional Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Cutscenes
{
	public class AnimSpeedManager : MonoBehaviour
	{
		[SerializeField] Text timeText;
	
		public void SpeedUpAnimation ( float _factor )
		{
			Time.timeScale = Mathf.Clamp ( Time.timeScale * _factor, 0, 100.0f );
		}

		public void PlayAnimationAtNormalSpeed ()
		{
			Time.timeScale = 1f;
		}

		public void PauseAnimation ()
		{
			Time.timeScale = 0f;
		}

		void Update ()
		{
			if ( timeText != null )
				timeText.text = string.Format ( "Time: <b>{0:F2}</b>\nTime scale: <b>{1:F2}</b>", Time.time, Time.timeScale );
		}
	}
}
