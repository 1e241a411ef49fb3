/*
 * Unloads a configured list of scenes when its state is entered and another list when the state is
 * exited. The action finishes at once on entering, and the unloads run asynchronously with no wait
 * on them.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;

namespace CryingSuns.PlayMakerActions
{
    [ActionCategory(ActionCategory.Scene)]
    [Tooltip("Unload scenes when the state is entered and when it is exited")]
    public class SceneLoader : FsmStateAction
    {
        public SceneName[] scenesToUnloadUponEnter;
        public SceneName[] scenesToUnloadUponExit;

        public override void Reset()
        {
            scenesToUnloadUponEnter = new SceneName[0];
            scenesToUnloadUponExit = new SceneName[0];
        }

        public override void OnEnter()
        {
            UnloadScenes(scenesToUnloadUponEnter);
            // Nothing is waited on after the unload requests, so the action finishes at once;
            // OnExit still runs when the state is left.
            Finish();
        }

        public override void OnExit()
        {
            UnloadScenes(scenesToUnloadUponExit);
        }

        private static void UnloadScenes(SceneName[] _scenes)
        {
            if (_scenes == null)
                return;

            foreach (SceneName scene in _scenes)
            {
                // Entries set to none and scenes that are not loaded are skipped, so a repeated or
                // absent scene does nothing.
                if (scene != SceneName.none && SceneManager.GetSceneByName(scene.ToString()).isLoaded)
                    SceneManager.UnloadSceneAsync(scene.ToString());
            }
        }
    }
}
