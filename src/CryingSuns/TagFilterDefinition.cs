using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns
{
	/// <summary>
	/// A named tag filter, written as a string (see TagFilterParser), for the definitions of one database.
	/// </summary>
	[CreateAssetMenu(fileName = "new Tag Filter Definition", menuName = "Crying Suns/Definitions/Tag Filter")]
	public class TagFilterDefinition : GenericDefinition
	{
		/// <summary>
		/// Kept as text, so that each read of Filter parses it again and returns a fresh filter.
		/// </summary>
		[SerializeField] private string filter;
		[SerializeField] private DatabaseType databaseType;

		/// <summary>
		/// The database whose definitions the filter picks.
		/// </summary>
		public DatabaseType DatabaseType { get { return databaseType; } }

		/// <summary>
		/// The filter, parsed anew at each call: a filter holds the weights of its current filtering.
		/// </summary>
		public TagFilter Filter { get { return TagFilterParser.Parse(filter); } }
	}
}
