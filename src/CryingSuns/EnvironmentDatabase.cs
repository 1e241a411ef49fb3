/*
 * Database asset of environment definitions; it adds a Create menu entry and inherits everything
 * else.
 */
using CryingSuns.Fight;
using UnityEngine;

namespace CryingSuns
{
	[CreateAssetMenu(fileName = "EnvironmentDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Environment Database")]
	public class EnvironmentDatabase : GenericDatabase<EnvironmentDefinition>
	{
	}
}
