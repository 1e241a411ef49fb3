/*
 * A path queried by percent or distance; GetPointAtDistance also returns the position through its
 * out parameter.
 */
using UnityEngine;

namespace CryingSuns.Tools
{
    public interface SpacialPath
    {
        float GetLength( float _startPercent, float _endPercent );

        Vector3 GetPointAtPercent( float _percent );

        float GetPointAtDistance( float _distance, out Vector3 _position );
    }
}
