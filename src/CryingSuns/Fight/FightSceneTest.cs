/*
 * Play-mode test scaffolding for the fight scene. It has a yield instruction that loads a scene
 * additively, static helpers that place the cursor on an object and query 2D raycasts under the
 * mouse, and UnityTest coroutines. Each test body yields a single frame and returns, and the setup
 * and teardown methods have empty bodies.
 */
using NUnit.Framework;

using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

using static CryingSuns.Tools.GameObjectExtensions;

namespace CryingSuns.Fight
{
    public class FightSceneTest : MonoBehaviour
    {
        #region Configs
        private const string cellName = "hc 8-1";
        private const string battleshipPlayerName = "9_player";
        #endregion Configs

        /// <summary>
        /// Yield instruction that waits for an additive scene load; if the scene is already loaded,
        /// no operation starts and keepWaiting is false at once.
        /// </summary>
        public class WaitSceneLoad : CustomYieldInstruction
        {
            public WaitSceneLoad(string _sceneName)
            {
                if (!SceneManager.GetSceneByName(_sceneName).isLoaded)
                {
                    async = SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive);
                    // Activation is held back, so Unity stops the load at progress 0.9 until
                    // keepWaiting releases it.
                    async.allowSceneActivation = false;
                }
            }

            public override bool keepWaiting
            {
                get {
                    // Polling keepWaiting is what lets the load finish: at 0.9 it enables
                    // activation, and waiting then continues until isDone.
                    if (async != null && async.progress == 0.9f)
                    {
                        async.allowSceneActivation = true;
                    }
                    return async != null && !async.isDone;
                }
            }
            private AsyncOperation async;
        }

        #region HelperMethods
        public static class IntegrationTestHelper
        {
            public static RaycastHit2D GetRaycastPoint()
            {
                // A zero direction turns the raycast into a point query at the mouse's world
                // position.
                return Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            }
            public static void LeftClickOn(GameObject _obj)
            {
                if(_obj != null)
                {
                    // Only moves the cursor to the object's screen position through CursorControl;
                    // a null object does nothing.
                    CursorControl.SetLocalCursorPos(Camera.main.WorldToScreenPoint(_obj.transform.position));
                }
            }
            /// <summary>
            /// True only when the collider sits on exactly this GameObject, not on a child or a
            /// parent.
            /// </summary>
            public static bool IsGoHit(RaycastHit2D _hit, GameObject _obj)
            {
                if(_hit.collider != null && _hit.collider.gameObject == _obj)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion HelperMethods

        #region SetUpTearDown
        [TearDown]
        public void ResetSetup()
        {
        }

		public void SetupSceneObjects()
		{
		}
		#endregion SetUpTearDown

		#region PLAYTEST

		[UnityTest]
        public IEnumerator BattleshipPlayerObjectExist()
        {
			yield return null;
        }

        [UnityTest]
        public IEnumerator CellObjectExist()
        {
			yield return null;
		}

        [UnityTest]
        public IEnumerator AllCellsObjectsExists()
        {
			yield return null;
        }

        [UnityTest]
        public IEnumerator ClickOnPlayerWork()
        {
            yield return null;
        }

        [UnityTest]
        public IEnumerator ClickOnCellWork()
        {
            yield return null;
        }

        [UnityTest]
        public IEnumerator CheckIfDisplacementWork()
        {
            yield return null;
        }

		#endregion PLAYTEST
	}
}
