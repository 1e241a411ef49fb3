/*
 * Root of one saynete animation. Init passes the type to every SayneteObjectIdentifier below it,
 * including inactive ones, so each child switches itself on or off. Show activates the object and
 * fires the Animator's "Restart" trigger; Hide deactivates it.
 */
using UnityEngine;

namespace CryingSuns.Expedition
{
    [RequireComponent(typeof(Animator))]
    public class SayneteViz : MonoBehaviour
    {
        [SerializeField]
        private SayneteType[] eligibleSayneteTypes;

        /// <summary>
        /// SaynetesController reads this to file the viz under each listed type.
        /// </summary>
        public SayneteType[] EligibleSayneteTypes => eligibleSayneteTypes;
    
        [Header("Debug")]
        [SerializeField]
        private SayneteType typeToTest;

        public void Init(SayneteType _type)
        {
            SayneteObjectIdentifier[] identifiers = GetComponentsInChildren<SayneteObjectIdentifier>(true);
            foreach (SayneteObjectIdentifier i in identifiers)
            {
                i.Init(_type);
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            GoToStartTime();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        [ContextMenu("Go to Start Time")]
        private void GoToStartTime()
        {
            GetComponent<Animator>().SetTrigger("Restart");
        }
    }
}
