/*
 * Maps dialog speaker keys to pools of portrait sprites and picks one at random. Each serialized
 * entry pairs a key with its sprites. The static side reads the entry list from
 * GameConfig.ProdConfiguration.SpeakerPictures and rewrites the requested key through a fixed
 * equivalence table, built once on first use. It then takes a random sprite from the first entry
 * whose key matches, and falls back to the "DEFAULT" key when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CryingSuns;

namespace CryingSuns {


    #region structures definitions
    [Serializable]
    public class DialogSpeakerPictures {
        [HideInInspector]
        #pragma warning disable 0649 
        public string name;
        #pragma warning restore 0649
        [SerializeField]
        private string speakerKey;
        [SerializeField]
        private List<Sprite> availableSprites;

        public string SpeakerKey { get { return this.speakerKey; } }
        public List<Sprite> AvailableSprites {
            get {
                if (availableSprites == null) {
                    availableSprites = new List<Sprite>();
                }
                return availableSprites;
            }
        }

        /// <summary>
        /// Rebuilds the name string as a summary. For key PIRATE.MALE with sprites a and b it
        /// becomes "PIRATE.MALE : 2 sprite(s) -&gt; a, b"; the final Substring cuts the trailing ",
        /// " that the loop leaves.
        /// </summary>
        public void RefreshDescription() {
            name = string.Format("{0} : {1} sprite(s) -> ", speakerKey, AvailableSprites.Count);
            foreach (var item in AvailableSprites) {
                name += item.name + ", ";
            }
            name = name.Substring(0, name.Length - 2);
        }

        /// <summary>
        /// The list must hold at least one sprite. The int overload of Random.Range excludes its
        /// upper bound, so n runs from 0 to Count - 1.
        /// </summary>
        public Sprite PickRandomSprite() {
            var n = UnityEngine.Random.Range(0, availableSprites.Count);
            return availableSprites[n];
        }

        /// <summary>
        /// Read again on every access, so the next lookup sees any change to the configured list.
        /// </summary>
        static List<DialogSpeakerPictures> availablePicturesSources { get { return GameConfig.ProdConfiguration.SpeakerPictures; } }

        private static Dictionary<string, string> keyEquivalence;

        /// <summary>
        /// Built lazily on first access, then shared by every lookup for the rest of the run.
        /// </summary>
        public static Dictionary<string, string> KeyEquivalence {
            get {
                if (keyEquivalence == null) {
                    keyEquivalence = BuildKeyEquivalences();
                }
                return keyEquivalence;
            }
        }

        private static Dictionary<string, string> BuildKeyEquivalences() {
            return new Dictionary<string, string>() {
                {"PILOT", "EMPIRE.MALE"},
                { "COLONIST.MALE", "CIVILIAN.MALE"},
                { "COLONIST.FEMALE", "CIVILIAN.FEMALE" },
                { "CIVILIAN.MALE.REFUGEESHIP", "CIVILIAN.MALE" },
                { "CREW.MALE.ENGINEERINGTEAM", "CIVILIAN.MALE" },
                { "PRISONERCAPTAIN.MALE", "CIVILIAN.MALE" },
                { "CIVILIAN.MALE.SMUGGLER", "CIVILIAN.MALE" },

                { "CREW.FEMALE.ENGINEERINGTEAM", "CIVILIAN.FEMALE" },
                { "CIVILIAN.FEMALE.RADIATED", "CIVILIAN.FEMALE" },

                { "CHURCH.MALE.BOSS", "CHURCH.MALE" },
                { "CHURCH.FEMALE.BOSS", "CHURCH.FEMALE" },
                { "EMPIRE.MALE.BOSS", "EMPIRE.MALE" },
                { "EMPIRE.FEMALE.BOSS", "EMPIRE.FEMALE" },
                { "EMPIRE.FEMALE.CAPTAIN", "EMPIRE.FEMALE" },
                { "PIRATE.MALE.BOSS", "PIRATE.MALE" },
                { "PIRATE.FEMALE.BOSS", "PIRATE.FEMALE" },
                { "HOUSEAS.MALE.BOSS", "HOUSEAS.MALE" },
                { "HOUSEAS.FEMALE.BOSS", "HOUSEAS.FEMALE" },
                { "HOUSEKB.MALE.BOSS", "HOUSEKB.MALE" },
                { "HOUSEKB.FEMALE.BOSS", "HOUSEKB.FEMALE" },
                { "SCRAPPER.MALE.BOSS", "SCRAPPER.MALE" },
                { "SCRAPPER.FEMALE.BOSS", "SCRAPPER.FEMALE" },
                { "SUNCULTSHIP", "PIRATE.MALE" },
                { "CHURCH.MALE.B", "CHURCH.MALE" },
                { "CIVILIAN.MALE.BABYMAKER", "CIVILIAN.MALE" },
                { "CIVILIAN.FEMALE.BABYMAKER", "CIVILIAN.FEMALE" },
                { "PIRATEB", "PIRATE.MALE" },
                { "PIRATEA", "PIRATE.MALE" },

                { "COLONIST.FEMALE.FLESHEATEN.AFTER", "CIVILIAN.FEMALE.FLESHEATEN.AFTER" },
                { "COLONIST.FEMALE.FLESHEATEN.BEFORE", "CIVILIAN.FEMALE.FLESHEATEN.BEFORE" },
                { "COLONIST.MALE.FLESHEATEN.AFTER", "CIVILIAN.MALE.FLESHEATEN.AFTER" },
                { "COLONIST.MALE.FLESHEATEN.BEFORE", "CIVILIAN.MALE.FLESHEATEN.BEFORE" },
            };
        }

        public static Sprite PickRandomDefaultSpeakerPicture() {
            return DialogSpeakerPictures.PickRandomPictureForKey("DEFAULT");
        }

        public static Sprite PickRandomPictureForKey(string _speakerKey, bool _useDefault = true) {
            Sprite picture = null;

            // The AWAY substring is stripped first, but the equivalence lookup below tests the
            // unstripped key. For example, PIRATEAAWAY is not in the table, so it is searched as
            // PIRATEA and not remapped; CIVILIAN.MALE.SMUGGLER does map to CIVILIAN.MALE.
            var keyToUse = _speakerKey.Replace("AWAY", string.Empty);
            if (KeyEquivalence.ContainsKey(_speakerKey)) {
                keyToUse = KeyEquivalence[_speakerKey];
            }

            // Only the first entry carrying the key is used, even if several entries share it.
            foreach (var item in DialogSpeakerPictures.availablePicturesSources) {
                if (item.SpeakerKey == keyToUse) {
                    picture = item.PickRandomSprite();
                    break;
                }
            }

            // Where Unity assertions are enabled, the assertion fires on every fallback; the
            // lookup then retries with DEFAULT. With _useDefault false the method returns null
            // instead.
            if (picture == null && _useDefault) {
                UnityEngine.Assertions.Assert.IsNotNull(picture, "replacing the dialogpicture for  " + _speakerKey + " Should never happen");
                picture = PickRandomPictureForKey("DEFAULT", true);
            }
            return picture;
        }
    }

    #endregion
}
