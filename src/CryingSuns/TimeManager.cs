/*
 * Keeps one lazily created instance that holds the player's speed-up factor and, for each origin,
 * the tweens that factor scales. Registering a live tween stores it once and sets its time scale
 * to the current factor. Changing the factor rewrites the time scale of every stored tween that is
 * still active. Dead tweens are pruned on each registration and each factor change.
 * CleanUserSpeedUpTweens drops an origin's whole list without resetting the tweens' scales.
 */
using System.Collections.Generic;
using DG.Tweening;

namespace CryingSuns
{
    /// <summary>
    /// Holds the speed-up factor chosen by the player (expedition fast forward) and applies it
    /// to the time scale of the tweens registered for it.
    /// </summary>
    public class TimeManager
    {
        public enum TweenOrigin
        {
            expedition,
            commandCenter
        }

        private static TimeManager instance;

        public static TimeManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimeManager();
                }
                return instance;
            }
        }

        private readonly Dictionary<TweenOrigin, List<Tween>> userSpeedUpTweens = new Dictionary<TweenOrigin, List<Tween>>();

        public float UserSpeedupTimeFactor { get; private set; } = 1f;

        public void RegisterUserSpeedUpTween(TweenOrigin _origin, Tween _tween)
        {
            // A null or finished tween is neither stored nor scaled.
            if (_tween == null || !_tween.IsActive())
            {
                return;
            }

            List<Tween> tweens;
            if (!userSpeedUpTweens.TryGetValue(_origin, out tweens))
            {
                tweens = new List<Tween>();
                userSpeedUpTweens[_origin] = tweens;
            }

            // Prunes the finished tweens of this origin so the list does not keep growing across
            // registrations.
            tweens.RemoveAll(IsDead);

            if (!tweens.Contains(_tween))
            {
                tweens.Add(_tween);
            }

            // The factor is applied at once, so a tween registered after a change matches the
            // others; a factor of 2 plays it twice as fast.
            _tween.timeScale = UserSpeedupTimeFactor;
        }

        public void SetUserSpeedupTimeFactor(float _factor)
        {
            UserSpeedupTimeFactor = _factor;

            foreach (List<Tween> tweens in userSpeedUpTweens.Values)
            {
                tweens.RemoveAll(IsDead);

                foreach (Tween tween in tweens)
                {
                    tween.timeScale = _factor;
                }
            }
        }

        public void CleanUserSpeedUpTweens(TweenOrigin _origin)
        {
            // Only forgets the tweens: each one keeps the time scale it last received.
            userSpeedUpTweens.Remove(_origin);
        }

        private static bool IsDead(Tween _tween)
        {
            return !_tween.IsActive();
        }
    }
}
