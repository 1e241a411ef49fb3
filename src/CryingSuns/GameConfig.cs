/*
 * Resolves the game's configuration and static definitions, and looks up definitions and outcomes
 * in them. Every accessor goes through ProdConfiguration, which reads ConfigurationHolder.Config
 * once and caches it. GetDatabase then picks a database by type from that configuration's
 * definitions. The filter lookups retry with the production configuration as the source when the
 * chosen database reports itself a stub. The outcome helpers split an '&'-joined id into several
 * outcome definitions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.Tools;
using CryingSuns.Outcomes;


namespace CryingSuns
{
	public static class GameConfig
	{
		const string PRODUCTION_CONFIG_PATH = "Assets/shared-assets/Definitions/Configuration.asset";
		const string TEST_CONFIG_PATH = "Assets/shared-assets/Definitions/Stubs/Editor/Resources/TestConfiguration.asset";

		public static bool isRunningNUnitTests = false;
		private static Configuration prodConfiguration = null;

		/// <summary>
		/// Only ResetConfig writes this in the shown code, and it sets it to false.
		/// </summary>
		public static bool IsUsingTestConfiguration { get; private set; }

		public static Configuration Configuration
		{
			get
			{
				return ProdConfiguration;
			}
		}

		//The static definitions of the game
		public static Definitions Definitions
		{
			get
			{
				return ProdDefinitions;
			}
		}

		//The Prod configuration of the game
		public static Configuration ProdConfiguration
		{
			get
			{
				// The first call reads ConfigurationHolder.Config while the cache is null; if that
				// also yields null, the next call tries again.
				if ( prodConfiguration == null )
					prodConfiguration = ConfigurationHolder.Config;

				return prodConfiguration;
			}
		}

		//The Prod definitions of the game
		public static Definitions ProdDefinitions
		{
			get { return ProdConfiguration.GameDefinitions; }
		}

		public static T GetDatabase<T>( DatabaseType _type, UnityEngine.Object _source = null, string _key = null ) where T : GenericDatabase
		{
			// The _source and _key arguments are not read here; definitions starts as null, so
			// every call resolves against ProdDefinitions.
			Definitions definitions = null;

			if ( definitions == null )
				definitions = ProdDefinitions;//Default to ProdDefinitions

			return definitions.GetDatabase<T>( _type );
		}

		public static bool DefinitionExists( DatabaseType _type, string _key, UnityEngine.Object _source = null )
		{
			var database = GetDatabase<GenericDatabase>( _type, _source: _source, _key: _key );
			return database.IdExists( _key );
		}

		public static T GetDefinition<T>( DatabaseType _type, string _key, UnityEngine.Object _source = null ) where T : GenericDefinition
		{
			var database = GetDatabase<GenericDatabase<T>>( _type, _source: _source, _key: _key );

			// An unknown key yields null instead of reaching the indexer, so callers must check
			// the result.
			if ( !database.IdExists( _key ) )
				return null;//If the key doesn't exist, we return null

			return database[ _key ];
		}

		public static T GetDefinitionFromFilterId<T>( DatabaseType _type, string _filterKey, SeededRandomizer _randomizer, UnityEngine.Object _source = null ) where T : GenericDefinition
		{
			var tagFilterDatabase = GetDatabase<TagFilterDatabase>( DatabaseType.TagFilters, _source: _source, _key: _filterKey );
			var database = GetDatabase<GenericDatabase<T>>( _type, _source: tagFilterDatabase );

			T definition = database.GetDefinitionFromFilterId( _randomizer, _filterKey );
			// When nothing matches and the database reports itself a stub, the lookup is repeated
			// with the production configuration passed as the source, using the same randomizer.
			if ( definition == null && database.IsStub() )
			{
				database = GetDatabase<GenericDatabase<T>>( _type, _source: prodConfiguration );
				definition = database.GetDefinitionFromFilterId( _randomizer, _filterKey );
			}
			return definition;
		}

		public static T GetDefinitionFromFilter<T>( DatabaseType _type, TagFilter _filter, SeededRandomizer _randomizer, UnityEngine.Object _source = null ) where T : GenericDefinition
		{
			var database = GetDatabase<GenericDatabase<T>>( _type, _source: _source );

			T definition = database.GetDefinitionFromFilter( _randomizer, _filter );
			if ( definition == null && database.IsStub() )
			{
				database = GetDatabase<GenericDatabase<T>>( _type, _source: prodConfiguration );
				definition = database.GetDefinitionFromFilter( _randomizer, _filter );
			}
			return definition;

		}

		public static OutcomeResult GenerateOutcome( string _outcomeId, SeededRandomizer _randomizer, OutcomeContext _outcomeContext )
		{
			// Ids are joined with '&'; empty pieces are dropped and each piece is trimmed, so "a &
			// b&&c" gives the ids a, b and c, computed in that order with the shared randomizer
			// and merged under the full original id.
			var keys = _outcomeId.Split( new char[]{ '&' }, StringSplitOptions.RemoveEmptyEntries );

			var results = new OutcomeResult[ keys.Length ];
			for ( int i = 0; i < keys.Length; i++ )
			{
				var id = keys[ i ].Trim();
				// An id missing from the database makes GetDefinition return null, so this call
				// then throws a NullReferenceException.
				results[ i ] = GetDefinition<OutcomeDefinition>( DatabaseType.Outcomes, id ).ComputeResult( _randomizer, _outcomeContext );
			}

			return OutcomeResult.Merge( results, _outcomeId );
		}

		public static List<OutcomeDefinition> GetOutcomeDefinitions( string _outcomeId )
		{
			var keys = _outcomeId.Split( new char[]{ '&' }, StringSplitOptions.RemoveEmptyEntries );

			var results = new List<OutcomeDefinition>();
			foreach ( var key in keys )
			{
				var id = key.Trim();
				// Unlike GenerateOutcome, an unknown id does not throw here; it adds a null entry
				// to the list.
				results.Add( GetDefinition<OutcomeDefinition>( DatabaseType.Outcomes, id ) );
			}

			return results;
		}

		public static void ResetConfig()
		{
			// Only the flag is cleared; the cached prodConfiguration is kept.
			IsUsingTestConfiguration = false;
		}
	} // end of GameConfig
}
