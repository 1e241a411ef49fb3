/*
 * Counts elapsed time toward a duration and raises OnTimerLoopElapsed each time a loop completes,
 * optionally for a fixed number of loops. Start must be called first, since Update ignores an
 * uninitialized timer; the caller then feeds frame deltas to Update.
 */
using UnityEngine ;
using UnityEngine.Events;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Timer is a value type, so a copy advances independently of the original.
    /// </summary>
    public struct Timer
    {
        private float duration;
        private float elapsedTime;
		int loopCount;
		int currentLoop;

		bool initialized;
		public bool isPaused;

		public event UnityAction OnTimerLoopElapsed;

		public bool HasReachedEnd { get { return loopCount == currentLoop; } }
		public bool IsInitialized { get { return initialized; } }

		public float Percent { get { return elapsedTime / duration; } }
		public float PercentLeft { get { return 1 - Percent; } }
		public float Duration { get { return duration; } }
		public float TimeLeft { get { return this.duration - this.elapsedTime; } }

		/// <summary>
		/// The default loop count of -1 is never reached by currentLoop, which only counts up from
		/// 0, so the timer loops forever.
		/// </summary>
		public void Start (float _duration, int _loop = -1)
		{
			initialized = true;
			loopCount = _loop;
			Assert.IsTrue(_duration >= 0, "Timer duration must be greater than zero, it's equal to " + _duration);
            this.duration = _duration ;
            this.elapsedTime = 0 ;
			currentLoop = 0;
			isPaused = false;
        }
		public void Pause()
		{
			isPaused = true;
		}
		public void Restart()
		{
			elapsedTime = 0;
			currentLoop = 0;
			isPaused = false;
		}

		public void Update (float _deltaTime)
		{
			if(!IsInitialized || isPaused) return;

            this.elapsedTime += _deltaTime ;

			// A zero duration fires the event once per Update and never advances the loop count.
			if(duration <= 0)
			{
				elapsedTime = 0;
				if(OnTimerLoopElapsed != null)
					OnTimerLoopElapsed();
				return;
			}
			// Several loops can complete in one update: a duration of 1 and a delta of 2.5 fire
			// twice and leave 0.5 elapsed. Once the loop count is reached, elapsed time keeps
			// growing past the duration.
			while (this.elapsedTime >= this.duration && !HasReachedEnd)
			{
				currentLoop++;
				this.elapsedTime -= this.duration;//Avoid resetting to zero, to avoid frame loss when looping
				if (OnTimerLoopElapsed != null)
					OnTimerLoopElapsed();
			}
        }
		/// <summary>
		/// 75.2 seconds gives 1 minute and 15.2 seconds, shown as '01:16' because the seconds are
		/// rounded up.
		/// </summary>
		public static string toFormatedStringMinutes(float _secondes)
		{
			string res = "";
			float min = Mathf.FloorToInt(_secondes/60.0f);
			float sec = _secondes - min * 60.0f;

			if (min < 10)
				res = "0" + min;
			else
			{
				res = min.ToString() ;
			}
			res += ":";
			if (sec <= 9)
			{
				res += "0" +  Mathf.CeilToInt(sec);
			}
			else
			{
				res += Mathf.CeilToInt(sec).ToString();
			}
			return res ;
		}
    }
}
