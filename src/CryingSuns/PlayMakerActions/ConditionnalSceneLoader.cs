/*
 * Before the inherited scene handling runs, additively loads one of two scene lists, picked by
 * whether a player preference key exists; entries equal to NOTINUSE are skipped.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;

namespace CryingSuns.PlayMakerActions
{
    [ActionCategory(ActionCategory.Scene)]
    [Tooltip("Handle scene loading, unloading and caching conditionnaly")]
    public class ConditionnalSceneLoader : SceneLoader
    {
        public SceneName[] scenesToLoadUponEnter;
        public SceneName[] alternativeScenesToLoadUponEnter;
        public string conditionnalKey;

        public override void Reset()
        {
            scenesToLoadUponEnter = new SceneName[0];
            base.Reset();
        }

        public override void OnEnter()
        {
            // Only the key's presence is tested, not its stored value: any saved value selects
            // scenesToLoadUponEnter, and a missing key selects the alternative list.
            if (PlayerPrefs.HasKey(conditionnalKey))
            {
                foreach (SceneName sceneToLoad in scenesToLoadUponEnter)
                {
                    if(sceneToLoad != SceneName.NOTINUSE) SceneManager.LoadScene(sceneToLoad.ToString(), LoadSceneMode.Additive);
                }
            }
            else
            {
                foreach (SceneName sceneToLoad in alternativeScenesToLoadUponEnter)
                {
                    if (sceneToLoad != SceneName.NOTINUSE) SceneManager.LoadScene(sceneToLoad.ToString(), LoadSceneMode.Additive);
                }
            }

            // The additive loads are requested first, so the base behaviour runs after them.
            base.OnEnter();
        }
    }
}
