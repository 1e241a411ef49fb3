/*
 * A serializable id and text pair with a last-modification stamp, kept both as UTC ticks and as
 * readable text. Setting Id or Text through the properties refreshes the stamp only when the value
 * differs. The constructor can skip stamping and leave a zero stamp.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace CryingSuns.Tools.Internationalization
{
    [Serializable]
    public class Translation
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load data that was saved under the older field names.
        /// </summary>
        [FormerlySerializedAs("mstr_translationId")] [SerializeField]
        private string translationId;
        
        [FormerlySerializedAs("mstr_translation")]
        [FormerlySerializedAs("translation")]
        [SerializeField]
        private string translationText;
        
        [SerializeField] public long lastModificationTicks;
        [SerializeField] protected string humanlyReadableDate;

        
        public string Id
        {
            get { return translationId; }
            set
            {   
                if (value != translationId)
                {
                    translationId = value;
                    UpdateTimestamp();
                }
            }
        }
        
        public string Text
        {
            get { return translationText; }
            set
            {
                if (value != translationText)
                {
                    // The stored text is trimmed. The constructor does not trim and keeps the text
                    // as given, including null.
                    translationText = value.Trim();
                    UpdateTimestamp();
                }
            }
        }

        /// <summary>
        /// Reads the same field as LastModificationTicks.
        /// </summary>
        public long GastModificationTicks
        {
            get { return lastModificationTicks; }
        }

        public long LastModificationTicks
        {
            get { return lastModificationTicks; }
        }
        
        public Translation(string _id, string _text, bool _setTimestamp = true)
        {
            this.translationId = _id;
             translationText =_text;

            if (_setTimestamp)
            {
                UpdateTimestamp();
            }
            else
            {
                lastModificationTicks = 0;
                // Zero ticks together with the text of DateTime(0) mark an entry that was never
                // stamped.
                humanlyReadableDate = new DateTime(0).ToString();
            }
        }

        public void UpdateTimestamp()
        {
            lastModificationTicks = DateTime.UtcNow.Ticks;
            // The "s" format gives a sortable date text, and the ticks give a value that can be
            // compared numerically.
            humanlyReadableDate = DateTime.UtcNow.ToString("s");
        }
    }
}
