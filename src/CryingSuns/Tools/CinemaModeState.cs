/*
 * States for cinema mode: an initial Init, then activating, activated, deactivating and
 * deactivated.
 */
using CryingSuns.UI;
using DG.Tweening;
using RectTransform = UnityEngine.RectTransform;

namespace CryingSuns.Tools
{
    public enum CinemaModeState
    {
        Init,
        activating,
        activated,
        deactivating,
        deactivated,
    }
}
