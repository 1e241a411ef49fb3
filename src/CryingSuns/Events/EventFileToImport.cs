/*
 * Serializable editor entry naming a file and whether to import it, with a label built from both.
 */
using UnityEngine;
#pragma warning disable 0649 // Field is never assigned

namespace CryingSuns.Events {
    [System.Serializable]
    public class EventFileToImport {
        [SerializeField] [HideInInspector] protected string display;
        public string fileName;
        public bool shouldImport;


        /// <summary>
        /// For example, produces "[Import: True] events" from the current flag and file name.
        /// </summary>
        public void UpdateEditorLabel() {
            this.display = $"[Import: {this.shouldImport}] {this.fileName}";
        }
    }
}
