/*
 * Registers a Unity asset type that holds a database of auxiliary system definitions.
 */
using UnityEngine;

namespace CryingSuns
{
	[CreateAssetMenu(fileName = "_AuxiliarySystemsDatabase", menuName = "Crying Suns/Definitions/Databases/Auxiliary Systems")]
	public class AuxiliarySystemDatabase : GenericDatabase<AuxiliarySystemDefinition>
	{
	}

}
