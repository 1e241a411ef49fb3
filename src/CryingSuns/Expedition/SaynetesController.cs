/*
 * Indexes every child SayneteViz under each type it lists as eligible, then picks and plays one
 * for a requested type. Start builds the index and hides all of them, so InitSaynete must come
 * after Start. InitSaynete chooses a viz at random with the seeded randomizer and initialises it.
 * StartCurrentSaynete and StopCurrentSaynete show or hide that choice, and
 * GetTimeForCurrentSaynete reads its Animator.
 */
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class SaynetesController : MonoBehaviour
    {
        /// <summary>
        /// A viz listing several types sits in several lists, so it can be chosen for any of them.
        /// </summary>
        private Dictionary<SayneteType, List<SayneteViz>> saynetesByType = new Dictionary<SayneteType, List<SayneteViz>>();
        private SayneteViz currentSaynete;

        public SayneteType sayneteType;


        void Start()
        {
            foreach (SayneteViz saynete in GetComponentsInChildren<SayneteViz>(true))
            {
                foreach (SayneteType eligibleType in saynete.EligibleSayneteTypes)
                {
                    List<SayneteViz> saynetesForThisType;
                    if (!saynetesByType.TryGetValue(eligibleType, out saynetesForThisType))
                    {
                        saynetesForThisType = new List<SayneteViz>();
                        saynetesByType[eligibleType] = saynetesForThisType;
                    }
                    saynetesForThisType.Add(saynete);
                }
                saynete.Hide();
            }
        }

        public void StartCurrentSaynete()
        {
            Assert.IsNotNull(currentSaynete, "Current saynete must not be null");
            currentSaynete.Show();
        }

        public void StopCurrentSaynete()
        {
            Assert.IsNotNull(currentSaynete, "Current saynete must not be null");
            currentSaynete.Hide();
        }

        public void InitSaynete(SayneteType _type, SeededRandomizer _randomizer)
        {
            // Clearing first means a type with no entry leaves no stale saynete behind; the assert
            // at the end catches that case.
            currentSaynete = null;
            sayneteType = _type;
            
            List<SayneteViz> matchingSaynetes;
            if (saynetesByType.TryGetValue(_type, out matchingSaynetes))
            {
                Assert.IsTrue(matchingSaynetes.Count > 0, "Saynete group must contains at least one saynete");
                // The randomizer's draw indexes straight into the list, so it must stay within
                // 0..Count-1.
                int index = _randomizer.Range(0, matchingSaynetes.Count);
                currentSaynete = matchingSaynetes[index];
                currentSaynete.Init(_type);
            }

            Assert.IsNotNull(currentSaynete, "Current saynete must not be null");
        }

        public float GetTimeForCurrentSaynete()
        {
            // Reports the length of whichever state layer 0 is in at the moment of the call.
            return currentSaynete.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length;
        }
    }
}
