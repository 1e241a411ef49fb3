/*
 * Plain pair of a Vector3 position and a Quaternion orientation.
 */
using UnityEngine;

namespace CryingSuns.Space
{
    public struct POIAnchor
    {
        public Vector3 position;

        public Quaternion orientation;
    }
}
