/*
 * On start, this applies the static reloadingStrategy chosen before the load, then fires the
 * matching state-machine event.
 */
using UnityEngine;

namespace CryingSuns
{
    public class ReloadingScreenController : MonoBehaviour
    {
        public static ReloadingStrategy reloadingStrategy;

        // Start is called before the first frame update
        void Start()
        {
            // With ContinueGame, the current run is kept and neither event below is fired, because
            // the switch has no case for it.
            var _newRun = reloadingStrategy == ReloadingStrategy.ContinueGame;
            if (!_newRun && GameState.HasCurrentRunState)
            { 
                GameState.EndRun(GameState.gameOverType);
            }
            switch (reloadingStrategy)
            {
                // Both intro strategies start a new run and then trigger restartGame.
                case ReloadingStrategy.ShowIntro:
                case ReloadingStrategy.SkipIntro:
                    if (!_newRun)
                    {
                        StartNewRun();
                    }
                    RootScene.TriggerEvent(MagicPlaymakerNames.restartGame);
                    break;
                case ReloadingStrategy.ReturnToMenu:
                    RootScene.TriggerEvent(MagicPlaymakerNames.returnToMenu);
                    break;
            }
        }

        private void StartNewRun()
        {
            // A seed other than -1 from RunSeedConfig gives a repeatable run and logs a warning,
            // while -1 lets GameState pick the seed.
            var _seedConfig = RootScene.Instance.gameObject.GetComponent<RunSeedConfig>();
            var _usedSeed = _seedConfig.SpecificSeed;

            if (_usedSeed != RunSeedConfig.SPECIFIC_SEED_PROD_VALUE)
            {
                GameState.StartNewRun(_usedSeed);

                Debug.LogWarning("Using fixed seed for current run generation");
            }
            else
            {
                GameState.StartNewRun();
            }
        }
    }
}
