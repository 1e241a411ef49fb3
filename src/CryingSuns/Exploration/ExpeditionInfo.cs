using CryingSuns.Navigation;
using CryingSuns.Tools.Internationalization;
using TMPro;
using UnityEngine;

namespace CryingSuns.Exploration
{
    /// <summary>
    /// Expedition panel of the system view: tells which ground anomaly the current POI's expedition is about.
    /// </summary>
    public class ExpeditionInfo : MonoBehaviour
    {
        [SerializeField] private TMP_Text anomalyTypeText;

        public void Init(POI _poi)
        {
            // Any missing link (no POI, no expedition flag, or a null expedition) leaves the
            // anomaly text blank instead of failing.
            bool hasExpedition = _poi != null && _poi.HasExpedition && _poi.Expedition != null;

            if (anomalyTypeText != null)
            {
                anomalyTypeText.text = hasExpedition ? i18n.t("expedition.modifier." + _poi.Expedition.MainArtefactModifierKey) : string.Empty;
            }
        }
    }
}
