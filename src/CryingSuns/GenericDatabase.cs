using CryingSuns.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    /// <summary>
    /// Stores only the database type and whether an empty id is allowed for the property it marks.
    /// </summary>
    public class GenericDatabaseIdAttribute : PropertyAttribute
    {
        private DatabaseType databaseType;
        private bool allowEmptyValue;

        public string filter;

        public DatabaseType DatabaseType => databaseType;
        public bool AllowEmptyValue => allowEmptyValue;

        public GenericDatabaseIdAttribute(DatabaseType _databaseType, bool _allowEmptyValue = true, bool requiredReference = false, bool addNoneValue = false, bool fromPrefs = false)
        {
            databaseType = _databaseType;
            allowEmptyValue = _allowEmptyValue;
        }
    }


    /// <summary>
    /// Base class for a database (can be a list of any kind of generic definition
    /// </summary>
    public abstract class GenericDatabase : GenericDefinition, IDatabaseKeyProvider
    {
        public override bool ShouldTestDatabasePresence => false;

        public abstract string[] Keys { get; }


        public abstract bool IdExists(string _id);
        public abstract int GetDefinitionIndex(GenericDefinition _def);
        protected abstract void EnsureDictionaryGenerated(bool _force = false);
        public abstract GenericDefinition GetGenericDefinition(string _DefinitionId);
        public abstract GenericDefinition GetGenericDefinitionAt(int _index);
        public abstract GenericDefinition GetGenericDefinitionFromFilterId(SeededRandomizer _randomizer, string _filterId);
        public abstract GenericDefinition GetGenericDefinitionFromFilter(SeededRandomizer _randomizer, TagFilter _filter);

        [ContextMenu("Force update dictionary")]
        protected void ForceDictionaryUpdate()
        {
            EnsureDictionaryGenerated(true);
        }
    }
    /// <summary>
    /// class used for a database (can be a list of any kind of generic definition
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericDatabase<T> : GenericDatabase, IEnumerable<T> where T : GenericDefinition
    {
        #region serialized fields
        [SerializeField] List<T> entries;
        #endregion serialized fields
        #region private stuff

        /// <summary>
        /// A serialized list can come back null, so it is created lazily and callers never see
        /// null.
        /// </summary>
        protected List<T> Entries
        {
            get
            {
                if (entries == default)
                {
                    entries = new List<T>();
                }
                return entries;
            }
            set => entries = value;
        }
        /// <summary>
        /// This is a new read-only view over the live list on each call. Later changes to the
        /// entries show through it.
        /// </summary>
        public ReadOnlyCollection<T> ReadOnlyEntries => new ReadOnlyCollection<T>(Entries);
        #region properties

        private string[] keys;
        /// <summary>
        /// The returned array is cached and refilled on each call. Callers must copy it before
        /// keeping or changing it.
        /// </summary>
        public override string[] Keys
        {
            get
            {
                EnsureDictionaryGenerated();
                var keyCol = entryDictionary.Keys;
                if (keys == null || keys.Length != keyCol.Count)
                {
                    keys = new string[keyCol.Count];
                }
                keyCol.CopyTo(keys, 0);
                return keys;
            }
        }

        #endregion properties

        #region fields
        protected Dictionary<string, T> entryDictionary;
        private bool dictionaryGenerated = false;
        #endregion fields

        /// <summary>
        /// Test if the dictionary was generated, if not generate it, or if we need to update it 
        /// </summary>
        /// <param name="_force"></param>
        protected override void EnsureDictionaryGenerated(bool _force = false)
        {
            // The dictionary is built once from Entries. Changes to Entries after that are not
            // seen until a forced rebuild (the "Force update dictionary" context menu).
            if ((entryDictionary == default || !dictionaryGenerated) || _force)
            {
                entryDictionary = ListToDictionary(Entries, this);
                dictionaryGenerated = true;
            }
        }

        #endregion
        /// <summary>
        /// retrieve a definition based on it's id (must match exactly)
        /// </summary>
        public T this[string _id]
        {
            get
            {
                EnsureDictionaryGenerated();
                // These asserts only report. A null id still reaches TryGetValue, which throws
                // ArgumentNullException for a null key.
                if (_id == null)
                {
                    Assert.IsNotNull(_id, $"Trying to retrieve a def from a null Id in '{this}'");
                }
                if (entryDictionary == default)
                {
                    Assert.IsNotNull(entryDictionary, $"entryDictionary is null in '{this}'");
                }
                // An unknown id asserts and then returns default(T), so callers without assertions
                // get null.
                if (!entryDictionary.TryGetValue(_id, out T result))
                {
                    Assert.IsTrue(false, $"Entry with Id '{_id}' was not found in '{this}'");
                }
                return result;
            }
        }

        public override GenericDefinition GetGenericDefinition(string _definitionId) => this[_definitionId];
        public override GenericDefinition GetGenericDefinitionAt(int _index)
        {
            // Valid range is 0 to Count - 1. The list indexer throws outside it even when
            // assertions are off.
            Assert.IsTrue(_index < Entries.Count, $"_index {_index} is higher than element count {Entries.Count}  and should not.");
            Assert.IsTrue(_index >= 0, $"_index {_index} under zero and should not.");
            return Entries[_index];
        }
        public override GenericDefinition GetGenericDefinitionFromFilterId(SeededRandomizer _randomizer, string _filterId)
            => GetDefinitionFromFilterId(_randomizer, _filterId);
        public override GenericDefinition GetGenericDefinitionFromFilter(SeededRandomizer _randomizer, TagFilter _filter)
            => GetDefinitionFromFilter(_randomizer, _filter);


        #region public methods

        /// <summary>
        /// checks if an Id is in this database 
        /// </summary>
        /// <param name="_id"></param>
        /// <returns></returns>
        public override bool IdExists(string _id)
        {
            EnsureDictionaryGenerated();
            return entryDictionary.ContainsKey(_id);
        }



        /// <summary>
        /// find the id of a definition in this database
        /// </summary>
        /// <param name="_def"></param>
        /// <returns></returns>
        public override int GetDefinitionIndex(GenericDefinition _def)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                if (_def == Entries[i])
                {
                    return i;
                }
            }

            return -1;
        }


        /// <summary>
        /// retrieve a definition based on the name of the definition filter
        /// </summary>
        /// <param name="_tagFilterId">the name of the definition filter</param>
        /// <returns></returns>
        public T GetDefinitionFromFilterId(SeededRandomizer _randomizer, string _tagFilterId)
        {
            // The filter name is looked up in the TagFilters database, then applied to this one.
            TagFilterDefinition tagFilter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _tagFilterId);
            return GetDefinitionFromFilter(_randomizer, tagFilter.Filter);
        }
        /// <summary>
        /// retrieve a definition based on it's tag filter
        /// </summary>
        /// <param name="_tagFilter">the tag filter used</param>
        /// <returns></returns>
        public T GetDefinitionFromFilter(SeededRandomizer _randomizer, TagFilter _tagFilter) => _tagFilter.Pick(this, _randomizer);

        /// <summary>
        /// retrieve a definition Id based on the name of the definition filter
        /// </summary>
        /// <param name="_tagFilterId">the name of the definition filter</param>
        /// <returns></returns>
        public string GetDefinitionIdFromFilterId(SeededRandomizer _randomizer, string _tagFilterId)
        {
            TagFilterDefinition tagFilter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _tagFilterId);
            return GetDefinitionIdFromFilter(_randomizer, tagFilter.Filter);
        }

        /// <summary>
        /// retrieve a definition id based on it's tag filter
        /// </summary>
        /// <param name="_tagFilter">the tag filter used</param>
        /// <returns></returns>
        public string GetDefinitionIdFromFilter(SeededRandomizer _randomizer, TagFilter _tagFilter)
        {
            var def = GetDefinitionFromFilter(_randomizer, _tagFilter);
            Assert.IsNotNull(def, $"Could not find a definition from filter: {_tagFilter} for {this}");
            return def.Id;
        }

        /// <summary>
        /// get a random definition Id matching filters or default empty filter (All, which will return any definition of this type at random)
        /// </summary>
        /// <param name="_tagsFilterItems"></param>
        /// <returns></returns>
        public string GetRandomDefinitionId(SeededRandomizer _randomizer, params TagFilterLeaf[] _tagsFilterItem)
        {
            string result = null;
            var res = GetRandomDefinition(_randomizer, _tagsFilterItem) as GenericDefinition;
            // Null when nothing matches or the database is empty.
            if (res != null)
            {
                result = res.Id;
            }
            return result;
        }
        /// <summary>
        /// get a definition matching filters or default empty filter (All, which will return any definition of this type at random)
        /// </summary>
        /// <param name="_tagsFilterItems"></param>
        /// <returns></returns>
        public T GetRandomDefinition(SeededRandomizer _randomizer, params TagFilterLeaf[] _tagsFilterItems)
        {
            TagFilterOperator filter = default;
            // With no filter items the filter stays null, and the overload below picks among all
            // entries.
            if (_tagsFilterItems.Length > 0)
            {
                filter = new TagFilterOperator(_tagsFilterItems, TagFilterOperatorType.And);
            }
            return GetRandomDefinition(_randomizer, filter);
        }
        /// <summary>
        /// Get a random definition with a filter on it
        /// </summary>
        /// <param name="_filter">the filter to apply</param>
        /// <returns></returns>
        public T GetRandomDefinition(SeededRandomizer _randomizer, TagFilter _filter = null)
        {
            T result;
            // A filter decides on its own how to pick. Without one, an empty database returns
            // default(T) without consuming a random value.
            if (_filter != default)
            {
                result = _filter.Pick(this, _randomizer);
            }
            else if (Entries.Count > 0)
            {
                //important to ensure consistency when a randomizer provided
                result = Entries[_randomizer.Range(0, Entries.Count)];
            }
            else
            {
                result = default(T);
            }

            return result;
        }


        /// <summary>
        /// fill a list of definition based on a tag filter. The list must be emptied before using this method
        /// </summary>
        /// <param name="_listToFill"></param>
        /// <param name="_tagType"></param>
        public void FillWithDefinitionFromFilter(List<T> _listToFill, TagFilter _filter)
        {
            // This appends to _listToFill and does not clear it, hence the empty-list rule above.
            _filter.FilterAndFill(Entries, _listToFill);
        }

        /// <summary>
        /// fill a list of definition id strings based on a tag filter. The list must be emptied before using this method
        /// </summary>
        /// <param name="_listToFill"></param>
        /// <param name="_tagType"></param>
        public void FillWithDefinitionIdsFromFilter(List<string> _listToFill, TagFilter _filter)
        {
            // A pooled list is used for the matching definitions and returned to the pool
            // afterwards. Unlike FillWithDefinitionFromFilter, the target list is cleared here, so
            // prior contents are dropped.
            var toFill = PoolList<T>.Reserve();
            _filter.FilterAndFill(Entries, toFill);
            _listToFill.Clear();
            foreach (var val in toFill)
            {
                _listToFill.Add(val.Id);
            }
            PoolList<T>.Free(toFill);
        }
        #endregion public methods

        #region interface things
        //implement IEnumerable
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }
        #endregion
    }
}
