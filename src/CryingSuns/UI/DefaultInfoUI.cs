/*
 * Fills the general hover panel for any IWithInfo with its name, description and optional icon.
 * Extra blocks are chosen by the runtime type of the hovered object: asteroid fields and ability
 * holders get a live hull readout, ability holders also toggle a shield indicator, and a
 * RoomHeatUI source drives the embedded room heat display. AttachTo first unsubscribes from the
 * previous object, and RemoveListener, which also runs from OnDestroy, leaves no handler pointing
 * at a destroyed panel.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.PlayerStatus;

namespace CryingSuns.UI
{
    public class DefaultInfoUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private GameObject healthContainer;
        [SerializeField] private TMP_Text hcoHullTMP;
        [SerializeField] private TMP_Text hcoHullMaxTMP;
        [SerializeField] private Image hcoHullBarImage;
        [SerializeField] private GameObject iconContainer;
        [SerializeField] private Image icon;
        [SerializeField] private RoomHeatUI roomHeatUI;
        [SerializeField] private GameObject shieldAbsorbUIContainer;
        private HexCellObject attachedHco;


        public void AttachTo(IWithInfo _infoOnHover)
        {
            RemoveListener();
            nameText.text = _infoOnHover.Name;
            descriptionText.text = _infoOnHover.Info;
            // A source without an icon hides the whole icon container rather than showing an empty
            // image.
            if (_infoOnHover.Icon != null)
            {
                iconContainer.SetActive(true);
                icon.sprite = _infoOnHover.Icon;
            }
            else
            {
                iconContainer.SetActive(false);
            }
            healthContainer.SetActive(false);

            
            // This check and the ability-holder check run independently; each subscribes and fills
            // the readout with a zero delta, so current values show immediately.
            if (_infoOnHover is HcoAsteroidField eventHco)
            {
                attachedHco = eventHco;
                healthContainer.SetActive(true);
                OnLifeChangedCb(attachedHco, 0);
                eventHco.OnLifeChanged += OnLifeChangedCb;
            }

            if (_infoOnHover is HcoAbilityHolder hco)
            {
                attachedHco = hco;
                healthContainer.SetActive(true);
                OnLifeChangedCb(attachedHco, 0);
                // Pushed once so the indicator matches the current shield before any change event
                // arrives.
                OnShieldChangeCb(attachedHco);
                hco.OnLifeChanged += OnLifeChangedCb;
                hco.OnShieldChanged += OnShieldChangeCb;
            }

            // The hover source can be a RoomHeatUI itself; its room and battleship state are
            // passed to this panel's own heat display.
            if (_infoOnHover is RoomHeatUI roomHUI)
            {
                roomHeatUI.gameObject.SetActive(true);
                roomHeatUI.InitWithRoom(roomHUI.Room, roomHUI.BattleshipState);
            }
            else
            {
                roomHeatUI.gameObject.SetActive(false);

            }
        }

        public void OnLifeChangedCb(HexCellObject _hco, float _deltaLife)
        {
            hcoHullTMP.text = _hco.Life.ToString();
            hcoHullMaxTMP.text = _hco.LifeMax.ToString();
            float hpPct = _hco.Life / _hco.LifeMax;
            hcoHullBarImage.fillAmount = hpPct;
        }

        private void OnShieldChangeCb(HexCellObject _hco)
        {
            //shieldAbsorbUI
            if(shieldAbsorbUIContainer!=null)
            {
                // Any positive shield shows the container and zero or below hides it; a missing
                // container skips the check entirely.
                if (_hco.CurrentShield > 0.0f)
                {
                    shieldAbsorbUIContainer.SetActive(true);
                }
                else
                {
                    shieldAbsorbUIContainer.SetActive(false);
                }
            }

        }

        private void OnDestroy()
        {
            RemoveListener();
        }

        public void RemoveListener()
        {
            if (attachedHco != null)
            {
                attachedHco.OnLifeChanged -= OnLifeChangedCb;
                // Removing a handler that was never added does nothing for C# events, so asteroid
                // fields, which only subscribed to life changes, need no separate path here.
                attachedHco.OnShieldChanged -= OnShieldChangeCb;
            }

            attachedHco = null;
        }
    }
}
