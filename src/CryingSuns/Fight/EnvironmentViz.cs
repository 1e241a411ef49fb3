using UnityEngine;
using TMPro;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Displays one environment. Each AttachTo clears the holder first, so attaching another
    /// environment replaces the previous representation instead of stacking a second one.
    /// </summary>
    public class EnvironmentViz : MonoBehaviour
    {
        //
        // --- Private Variables -------------------------------------------------------
        //
        [SerializeField]
        private TMP_Text environmentNameText;
        [SerializeField]
        private Transform environmentRepresentationHolder;
        [SerializeField]
        private TMP_Text descriptionText;

        private Environment environment;

        //
        // --- Public methods -------------------------------------------------------
        //
        /// <summary>
        /// Allow the representation gameobjects to be attach to this UI.
        /// </summary>
        /// <param name="_environment"></param>
        public virtual void AttachTo(Environment _environment)
        {
            environment = _environment;
            // Clean the environment representation holder
            Tools.HierarchyTools.DestroyChildren(environmentRepresentationHolder);
            // Instance and attach the environment representation to the holder
            Instantiate(_environment.EnvironmentDefinition.EnvironmentRepresentationPrefab, environmentRepresentationHolder);
            environmentNameText.text = _environment.EnvironmentDefinition.I18nName;
            descriptionText.text = environment.EnvironmentDefinition.I18nDescription;
        }
    }
}
