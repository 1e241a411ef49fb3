/*
 * Activates one object from a list, either a fixed index on Awake or a random pick, optionally
 * weighted, made on demand or every time the component is enabled. RandomizeContent stores the
 * randomizer it used in Randomizer so callers can read it afterwards, hides every object, then
 * shows exactly one.
 */
using System.Collections.Generic;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    public class GameObjectContentRandomizer : MonoBehaviour
    {
        [SerializeField] private List<GameObject> objectsToDisplay = null;
        [SerializeField] private List<float> weights = new List<float>();
        [SerializeField] private int contentIndex = -1;
        [SerializeField] private bool showOnAwake = false;
        [SerializeField] private bool randomizeOnEnable;
        
        public SeededRandomizer Randomizer { get; private set; }

        void Awake()
        {
            if(showOnAwake == false)
                return;

            // A negative index means no fixed choice, so Awake falls back to a random pick; an
            // index past the end of the list shows nothing and leaves the objects as they are.
            if (contentIndex < 0)
            {
                RandomizeContent(null);
                return;
            }
                
            if ((objectsToDisplay != null) && (objectsToDisplay.Count > contentIndex))
            {
                HideAll(false);
                objectsToDisplay[contentIndex].SetActive(true);
            }
        }

        [ContextMenu("Randomize content")]
        public void StubRandomize()
        {
            RandomizeContent(null);
        }

        /// <summary>
        /// Randomize display of one of the objects in the list.
        /// </summary>
        /// <param name="randomizer">The seeded randomizer. If null, we create a new one</param>
        public void RandomizeContent(SeededRandomizer _randomizer = null)
        {
            objectsToDisplay = objectsToDisplay ?? new List<GameObject>();
            Randomizer = _randomizer ?? new SeededRandomizer();
            
            // Disable all of them
            HideAll(false);
            
            // Activate only one randomly
            if (weights.Count == objectsToDisplay.Count)
            {
                int displayedObjectIndex = Randomizer.WeightedChoice(weights);
                // WeightedChoice returning -1 is treated as an error, and the index then falls
                // back to Randomizer.Range over all objects.
                if(displayedObjectIndex == -1)
                {
                    Assert.IsFalse(true, "displayedObjectIndex should not be equal to -1");
                    displayedObjectIndex = Randomizer.Range(0, objectsToDisplay.Count);
                }
                objectsToDisplay[displayedObjectIndex].SetActive(true);
            }
            else
            {
                Assert.IsTrue(weights.Count == 0, "The weights list should be empty or have the same length as the objects displayed");
                GameObject pickedSkin = Randomizer.PickFrom(objectsToDisplay);
                pickedSkin.SetActive(true);
            }
        }

        public void HideAll(bool _preventShowingOnAwake = false)
        {
            // Also toggles showOnAwake: the default false argument re-enables showing on Awake,
            // while true suppresses it.
            showOnAwake = !_preventShowingOnAwake;
            foreach (GameObject go in objectsToDisplay)
                go.SetActive(false);
        }
        
        void OnEnable()
        {
            if (randomizeOnEnable == false)
                return;
            
            RandomizeContent(null);
        }
        
    }
}
