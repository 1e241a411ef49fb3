/*
 * Contract for types that write their values into a MaterialPropertyBlock supplied by the caller.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
	public interface IMaterialPropertyBlockProvider
    {
        void ModifyBlock(MaterialPropertyBlock _block);
    }
}
