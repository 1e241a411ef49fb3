/*
 * Holds inspector-tuned UI timing values. The fade-out default is written as 15.0f / 60, which
 * equals 0.25. ShowingInfo and HoverInfoShow return the fade-in value, while HidingInfo and
 * HoverInfoHide return the fade-out value, so changing either default changes all of them.
 */
using System;
using UnityEngine;

namespace CryingSuns
{
    [Serializable]
    public class TimingsConfiguration
    {
        [SerializeField] private float tooltipDelay = 0.5f;
        public float TooltipDelay => tooltipDelay;

        [SerializeField] private float buttonHoldDelayForContinuousUsage = 0.5f;
        public float ButtonHoldDelayForContinuousUsage => buttonHoldDelayForContinuousUsage;
      
        [SerializeField] private float fadeInDefault = 0.15f;
        [SerializeField] private float fadeOutDefault = 15.0f / 60;

        public float FadeInDefault => fadeInDefault;
        public float FadeOutDefault => fadeOutDefault;

        public float ShowingInfo => fadeInDefault;
        public float HidingInfo => fadeOutDefault;

        public float HoverInfoShow => fadeInDefault;
        public float HoverInfoHide => fadeOutDefault;

    }
}
