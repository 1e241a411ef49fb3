/*
 * Database asset of system ambiance definitions, with one system id kept as a constant.
 */
using UnityEngine;

namespace CryingSuns.Space
{
	[CreateAssetMenu(fileName = "SystemAmbianceDatabase.asset", menuName = "Crying Suns/Definitions/Databases/System Ambiance Database")]
	public class SystemAmbianceDatabase : GenericDatabase<SystemAmbianceDefinition>
	{
		public const string BLUE_SYSTEM_ID = "Blue System B";
	}
}
