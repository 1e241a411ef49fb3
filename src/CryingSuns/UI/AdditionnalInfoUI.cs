/*
 * Fills a hover panel with the name and optional description of any IWithInfo, and adds a live
 * hull readout for asteroid fields. AttachTo drops any earlier life-change subscription before
 * binding the new target, so at most one field feeds the panel, and OnDestroy drops it as well.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class AdditionnalInfoUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private GameObject healthContainer;
        [SerializeField] private TMP_Text hcoHullTMP;
        [SerializeField] private TMP_Text hcoHullMaxTMP;
        [SerializeField] private Image hcoHullBarImage;
        private HexCellObject attachedHco;

        public void AttachTo(IWithInfo _infoOnHover)
        {
            // Unsubscribing first keeps a previously hovered field from still updating this panel.
            RemoveListener();
            nameText.text = _infoOnHover.Name;
            if (descriptionText != null)
            {
                descriptionText.text = _infoOnHover.Info;
            }

            // Hidden by default; only the asteroid-field branch below turns the health block back
            // on.
            healthContainer.SetActive(false);

            
            if (_infoOnHover is HcoAsteroidField eventHco)
            {
                attachedHco = eventHco;
                healthContainer.SetActive(true);
                // Called once with a zero delta so the readout shows current values before any
                // change event arrives.
                OnLifeChangedCb(attachedHco, 0);
                eventHco.OnLifeChanged += OnLifeChangedCb;
            }
            
            
        }

        public void OnLifeChangedCb(HexCellObject _hco, float _deltaLife)
        {
            hcoHullTMP.text = _hco.Life.ToString();
            hcoHullMaxTMP.text = _hco.LifeMax.ToString();
            float hpPct = _hco.Life / _hco.LifeMax;
            hcoHullBarImage.fillAmount = hpPct;
        }

        private void OnDestroy()
        {
            RemoveListener();
        }

        public void RemoveListener()
        {
            if (attachedHco != null)
                attachedHco.OnLifeChanged -= OnLifeChangedCb;
            
            attachedHco = null;
        }
    }
}
