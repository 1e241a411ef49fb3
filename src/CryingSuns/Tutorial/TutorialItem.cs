/*
 * Serializable tutorial entry that ties a TutorialKey to a mask group, an anchor RectTransform and
 * a set of images.
 */
using CryingSuns.UITools;
using UnityEngine;

namespace CryingSuns.Tutorial
{
    [System.Serializable]
    public struct TutorialItem
    {
        public TutorialKey tutorialKey;

        public UIGroupManager mask;

        public RectTransform anchor;

        public Sprite[] images;
    }
}
