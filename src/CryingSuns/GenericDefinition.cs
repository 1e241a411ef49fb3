/*
 * Defines the base asset for identified, tagged game data. A definition stores an id and a tag
 * list, set in the inspector or through Init, and enumerates its own tags. Every tag query below
 * walks that sequence and tests each tag with the searched tag's Matches. Static helpers turn a
 * list of definitions into an id-keyed dictionary and fetch from it. The tier icon lookup is built
 * on GetTagValue and HasTag.
 */
namespace CryingSuns {
	using UnityEngine;
	using System.Collections.Generic;
	using System.Collections;
	using System;
	using CryingSuns.Tools;
	using UnityEngine.Assertions;

	#region abstract definition
	public abstract class GenericDefinition : ScriptableObject, ITaggable, System.Collections.Generic.IEnumerable<Tag> {

        [SerializeField]
        private string id;

        [SerializeField]
        private TagsList tags;

        public virtual bool ShouldTestDatabasePresence { get { return true; } }


        public string Id { get { return id; } }
        public TagsList Tags { get { return tags; } }

        #region Init

        /// <summary>
        /// this method is mostly a workaround due to unity not calling onEnable or Awake when unity recompiles while scriptableObjects are
        /// selected In the editor
        /// </summary>
        /// <param name="_id">Identifier.</param>
        /// <param name="_tags">Tags.</param>
        public virtual void Init(string _id, TagsList _tags) {
            this.id = _id;
            this.tags = _tags;
        }
        /// <summary>
        /// Wraps the loose tags in a new TagsList and calls the main overload, so an override of
        /// that overload also runs here.
        /// </summary>
        public virtual void Init(string _id, params Tag[] _tags) {
            this.Init(_id, new TagsList(_tags));
        }

        #endregion

        //Used by the container to know if the definition is a stub
        public bool IsStub() {
            return false;
        }

        /// <summary>
        /// Null entries are logged and skipped. On a duplicate id the first entry wins and an
        /// assertion reports both positions. currentIndex counts nulls too, so it matches list
        /// positions. Example: [A with id x, null, B with id x] yields {x: A}, one warning, and a
        /// message naming indices 0 and 2.
        /// </summary>
        public static Dictionary<string, T> ListToDictionary<T>(IList<T> list, ScriptableObject _source) where T: GenericDefinition {
            var resultDict = new Dictionary<string, T>();
            int currentIndex = 0;
            foreach (var d in list) {
                if (d == null) {
                    var lastButOneItemInStacktrace = "unklnown_in_prod";
                    Debug.LogWarning("Definition dictionary building: null found in the list :" + list + " at " + lastButOneItemInStacktrace);
                } else if (resultDict.ContainsKey(d.Id)) {
                    var previousInSourceList = list.IndexOf(resultDict[d.Id]);
                    string message = string.Format("Definition dict: Duplicate found at indices {0} et {1} - Id {2} (file: {3}) will not be added to definitions in {4}",
                        previousInSourceList, currentIndex, d.Id, d.name, resultDict);
                    Assert.IsFalse(true, message);
                } else {
                    resultDict.Add(d.Id, d);
                }
                currentIndex++;
            }
            return resultDict;
        }

        /// <summary>
        /// Returns null with a warning instead of throwing when the id is absent.
        /// </summary>
        public static T GetFrom<T>(string _id, Dictionary<string, T> _dict) where T: GenericDefinition {
            T output;
            if(_dict.TryGetValue(_id, out output)){
                return output;
            } else {
                Debug.LogWarning("Unable to find definition of " + typeof(T) + " with id " + _id);
				return null;
			}
        }

        #region Tags related methods

        IEnumerator<Tag> IEnumerable<Tag>.GetEnumerator() {
            return this.tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.tags.GetEnumerator();
        }

        public bool HasTag(Tag _searchedTag) {
            // Iterating this goes through the explicit IEnumerable<Tag> implementation, which
            // walks tags.
            foreach (var t in this) {
                if (_searchedTag.Matches(t)) {
                    return true;
                }
            }
            return false;
        }

        public int CountTag(Tag _searchedTag) {
            int total = 0;
            foreach (var t in this) {
                if (_searchedTag.Matches(t)) {
                    total++;
                }
            }
            return total;
        }

        /// <summary>
        /// With no match it returns a Tag built from an empty string, whereas TryGetFirstTag
        /// returns null.
        /// </summary>
        public Tag GetFirstTag(Tag _searchedTag) {
            foreach (var t in this) {
                if (_searchedTag.Matches(t)) {
                    return t;
                }
            }
            return new Tag("");
        }

        public Tag? TryGetFirstTag(Tag _searchedTag) {
            foreach (var t in this) {
                if (_searchedTag.Matches(t)) {
                    return t;
                }
            }
            return null;
        }

        public void FillWithTagsMatching(List<Tag> _tagsToFill, Tag _searchedTag) {
            // Clears the list first, so a caller can reuse one buffer across calls.
            _tagsToFill.Clear();
            foreach (var t in this) {
                if (_searchedTag.Matches(t)) {
                    _tagsToFill.Add(t);
                }
            }
        }

        #endregion
    
		public bool HasMatchingTagWith(GenericDefinition _otherdefinition){
            // Each side's tags are joined with " && " into one filter, which is tested against the
            // other definition. With own tags a and b the filter is "a && b". The result is true
            // only when each definition satisfies all of the other's tags.
            bool selfFilterMatchedByOther = ((TagFilter)Tags.Join(" && ")).IsMatching(_otherdefinition);
            bool otherFilterMatchedBySelf = ((TagFilter)_otherdefinition.Tags.Join(" && ")).IsMatching<GenericDefinition>(this);
			return selfFilterMatchedByOther && otherFilterMatchedBySelf;
		}

        public PrefabDefinition GetTierIconPrefab() {
            var tiertag = GetTagValue("tier");
            PrefabDefinition tiericon = null;
            // Returns no icon when the tier tag is missing, empty or "0". Tier 3 on an improved or
            // unlockable definition looks up tier-icon-3-improved; otherwise tier-icon-3.
            if (!string.IsNullOrEmpty(tiertag) && tiertag != "0") {
                var iconid = "tier-icon-" + tiertag;
                if (HasTag("improved") || HasTag("unlockable")) {
                    iconid += "-improved";
				}
                tiericon = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, iconid);
            }
            return tiericon;
        }

        public override string ToString() {
			string source = string.Empty;
            string idstr = string.IsNullOrEmpty(this.Id) ? "noId" : this.Id;
            // A missing id prints as noId, and the source slot is always empty.
            return string.Format("Id:{0} {1} (of type {2}, at {3})", idstr, this.tags, this.GetType().Name, source);
		}

        public string GetTagValue(Tag _tag) {
            foreach (var tag in this) {
                if (_tag.Matches(tag)) {
                    // Returns the value carried by the first matching tag, or null when no tag
                    // matches.
                    return tag.specifiedValue;
                }
            }
            return null;
        }
	}
	#endregion
}
