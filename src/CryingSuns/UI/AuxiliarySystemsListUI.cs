/*
 * Binds a fixed pool of slot widgets to a battleship's auxiliary systems and re-syncs whenever the
 * battleship reports that its list changed. Each refresh first hides every slot, then reveals and
 * empties as many slots as the ship definition allows, then fills slots in list order. The panel
 * is moved between a command-center anchor and a fight anchor. The event subscription made in Init
 * is removed on destroy.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Fight;

namespace CryingSuns.UI
{
    public class AuxiliarySystemsListUI : MonoBehaviour
    {
        [SerializeField] private AuxiliarySystemUI[] auxiliarySystemsUI = default;
        [SerializeField] private UnitInfoPopupUI popupUI = default;
        [SerializeField] private Transform ccPosition = default;
        [SerializeField] private Transform fightPosition = default;

        BattleshipState battleshipState;
        
        public void Init(BattleshipState _bsState)
        {
            battleshipState = _bsState;
            // Init must run before any refresh, since RefreshAuxiliaryList and ResetPanel both
            // read battleshipState.
            battleshipState.OnAuxilliarySystemListChanged += OnAuxiliarySystemsListUpdatedCb;
            RefreshAuxiliaryList();
        }

        public void OnAuxiliarySystemsListUpdatedCb(BattleshipState _bsState)
        {
            RefreshAuxiliaryList();
        }
        
        public void RefreshAuxiliaryList()
        {
            ResetPanel();

            var auxSystems = battleshipState.AuxiliarySystems;
            
            int auxSystemCount = 0;
            foreach (var auxSys in auxSystems)
            {
                // Systems beyond the number of slot widgets are skipped, and the assertion below
                // reports that case.
                if (auxSystemCount < auxiliarySystemsUI.Length)
                {
                    auxiliarySystemsUI[auxSystemCount].Init(auxSys, popupUI);
                    auxSystemCount++;
                }
            }

            Assert.IsTrue(auxSystems.Count <= auxiliarySystemsUI.Length, "Too many auxiliary systems");
        }

        public void ResetPanel()
        {
            foreach (var auxUI in auxiliarySystemsUI)
            {
                auxUI.gameObject.SetActive(false);
            }
            // Slots past the ship's maximum stay hidden. For example, with six widgets and a
            // maximum of four, four empty numbered slots are shown before filling begins.
            for (int i = 0; i < battleshipState.BattleshipDef.MaxAuxiliarySystemCount; i++)
            {
                auxiliarySystemsUI[i].gameObject.SetActive(true);
                auxiliarySystemsUI[i].Reset();
            }
        }

        void OnDestroy()
        {
            if (battleshipState != null)
            {
                battleshipState.OnAuxilliarySystemListChanged -= OnAuxiliarySystemsListUpdatedCb;
            }
        }

        public void Hide()
        {
            GetComponent<UIGroupManager>().Hide();
        }

        public void SetInFightMode()
        {
            transform.SetParent(fightPosition);
            (transform as RectTransform).anchoredPosition = new Vector2(-76.5f, -40f);
            Show();
        }

        private void Show()
        {
            GetComponent<UIGroupManager>().Show();
        }

        public void SetInCCmode()
        {
            transform.SetParent(ccPosition);
            (transform as RectTransform).anchoredPosition = new Vector2(-76.5f, -40f);
        }
    }
}
