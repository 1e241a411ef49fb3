/*
 * Shows a popup announcing a newly unlocked officer, battleship, chapter or skin. OnItemUnlocked
 * classifies the unlock key by substring, strips its prefix, fills the window through Init, plays
 * a sound and animates the popup in with Show; Hide animates it out, deactivates it and raises
 * onHide. Both animations share one DOTween sequence field, which each call clears before building
 * its own. A single instance is reached through Instance, which searches the scene if Start has
 * not set it yet.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns
{
    public class UnlockablePopup : MonoBehaviour
    {
        /// <summary>
        /// Public backing field for the lazily found singleton; Start overwrites it with this
        /// component.
        /// </summary>
        public static UnlockablePopup instance;
        public static UnlockablePopup Instance
        {
            get
            {
                // Falls back to a scene search so callers can use the popup before its Start has
                // run.
                if (instance == null)
                    instance = FindObjectOfType<UnlockablePopup>();
                Assert.IsNotNull(instance, "Where is this unlockable popup");
                return instance;
            }
        }
        
        [SerializeField] private CanvasGroup popupCanvas;
        /// <summary>
        /// Holds info about officers / battleships
        /// </summary>
        [SerializeField] private RectTransform unlockWindow;
        [SerializeField] private TextMeshProUGUI unlockWindowText;
        [SerializeField] private TextMeshProUGUI messageUnlockWindowText;
        [SerializeField] private Image battleshipImageContainer;
        [SerializeField] private Transform officerImageContainer;
        [SerializeField] private Transform chapterImageContainer;
        [SerializeField] private Image skinImageContainer;

        public UnityAction onHide;

        private Vector2 finalPosition = Vector2.zero;
        private Sequence apparitionSequence;

        private void Start()
        {
            instance = this;
            // Start hidden and non-interactive; Show turns these back on.
            popupCanvas.blocksRaycasts = false;
            popupCanvas.interactable = false;
            popupCanvas.alpha = 0;
            popupCanvas.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Will be called when an item is unlocked
        /// </summary>
        /// <param name="_unlockItem"></param>
        public void OnItemUnlocked(PlayerStatus.UnlockItem _unlockItem)
        {
            // Checks run in this order, so a key containing both officer and battleship text
            // counts as an officer. Only officer, battleship and skin keys lose their prefix;
            // chapter keys are passed whole, the chapter case reuses the battleship sound and
            // skins reuse the officer sound.
            if (_unlockItem.unlockKey.Contains("officer"))
            {
                Init(_unlockItem.unlockKey.Replace("officer-", ""), PlayerStatus.UnlockableType.officer);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Unlock_New_Officer);
            }
            else if (_unlockItem.unlockKey.Contains("battleship"))
            {
                Init(_unlockItem.unlockKey.Replace("battleship-", ""), PlayerStatus.UnlockableType.battleship);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Unlock_New_Battleship);
            }
            else if (_unlockItem.unlockKey.Contains("chapter"))
            {
                Init(_unlockItem.unlockKey, PlayerStatus.UnlockableType.chapter);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Unlock_New_Battleship);
            }
            else if(_unlockItem.unlockKey.Contains("skin"))
            {
                Init(_unlockItem.unlockKey.Replace("skin-", ""), PlayerStatus.UnlockableType.skin);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Unlock_New_Officer);
            }
            else
            {
                // An unknown key only raises an assertion; Show below still runs with the window's
                // previous content.
                Assert.IsFalse(true, "Don't know this unlockKey " + _unlockItem.unlockKey);
            }

            Show();   
        }

        private void OnDestroy()
        {
            // Detaches from the save state's unlock event only when a save state exists, then
            // kills any running animation without completing it.
            if(GameState.CurrentSaveState != null)
                GameState.CurrentSaveState.UnlocksModel.OnUnlocked -= this.OnItemUnlocked;
            CleanApparitionSequence(false);
        }


        /// <summary>
        /// Prepare the unlock window
        /// </summary>
        /// <param name="_unlockedId"></param>
        /// <param name="_unlockableType"></param>
        public void Init(string _unlockedId, PlayerStatus.UnlockableType _unlockableType)
        {
            // we reset this window's position
            unlockWindow.anchoredPosition = finalPosition.EWithY(-100);
            // Previously spawned officer portraits are destroyed so repeated unlocks do not stack
            // them.
            HierarchyTools.DestroyChildren(officerImageContainer);

            // Every image container is hidden first and each case re-enables only its own one.
            battleshipImageContainer.gameObject.SetActive(false);
            officerImageContainer.gameObject.SetActive(false);
            chapterImageContainer.gameObject.SetActive(false);
            skinImageContainer.gameObject.SetActive(false);

            switch (_unlockableType)
            {
                case PlayerStatus.UnlockableType.officer:
                    messageUnlockWindowText.text = i18n.t("cs.unlock.officer.available");
                    unlockWindow.sizeDelta = new Vector2(220, 320);
                    OfficerDefinition officerDef = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, _unlockedId);
                    // The officer portrait is instantiated under the container, then scaled to 1,
                    // frozen and moved to layer 5, Unity's UI layer, so it displays as a still
                    // image.
                    Component newOfficerImageContainer = officerDef.InstantiateInCanvas(officerImageContainer);
                    officerImageContainer.gameObject.SetActive(true);
                    newOfficerImageContainer.transform.localScale = Vector3.one;
                    newOfficerImageContainer.GetComponentInChildren<SkeletonGraphic>(true).freeze = true;
                    GameObjectExtensions.ESetLayer(newOfficerImageContainer.gameObject, 5);
                    var message = "";
                    // Gender picks the heading text; the officer name follows on a new line in
                    // cyan.
                    if (officerDef.Gender == PersonGender.Female)
                        message = $"{i18n.t("cs.unlockable.officer.unlocked.female")}\n<color=#0FF>{officerDef.I18nName}</color>";
                    else
                        message = $"{i18n.t("cs.unlockable.officer.unlocked.male")}\n<color=#0FF>{officerDef.I18nName}</color>";
                    unlockWindowText.text = message;
                    break;
                case PlayerStatus.UnlockableType.battleship:
                    messageUnlockWindowText.text = i18n.t("cs.unlock.battleship.available");
                    unlockWindow.sizeDelta = new Vector2(640, 440);
                    BattleshipDefinition battleshipDef = GameConfig.GetDefinition<BattleshipDefinition>(DatabaseType.Battleships, _unlockedId);
                    var bsCosmeticsDef = battleshipDef.FirstAvailableCosmetic;
                    battleshipImageContainer.gameObject.SetActive(true);
                    battleshipImageContainer.sprite = bsCosmeticsDef.UnlockedImage;
                    unlockWindowText.text = $"{i18n.t("cs.unlockable.battleship.unlocked")}\n<color=#0FF>{i18n.t("cs.battleship.class." + _unlockedId)}</color>";
                    break;
                case PlayerStatus.UnlockableType.chapter:
                    messageUnlockWindowText.text = i18n.t("cs.chapterselection.unlock.popup.disclaimer");
                    unlockWindow.sizeDelta = new Vector2(272, 336);
                    chapterImageContainer.gameObject.SetActive(true);
                    unlockWindowText.text = i18n.t("cs.ui.chapterButton.label");
                    break;
                case PlayerStatus.UnlockableType.skin:
                    messageUnlockWindowText.text = i18n.t("cs.unlock.skin.available");
                    unlockWindow.sizeDelta = new Vector2(220, 320);
                    // The skin sprite is read from a prefab registered as "skin-" plus the id,
                    // re-adding the prefix OnItemUnlocked removed.
                    skinImageContainer.sprite = GameConfig.ProdDefinitions.Prefabs.GetGameObject("skin-" + _unlockedId).GetComponent<Image>().sprite;
                    skinImageContainer.gameObject.SetActive(true);
                    unlockWindowText.text = $"{i18n.t("cs.unlockable.skin.unlocked")}\n<color=#0FF>{i18n.t("cs.unlockable.skin." + _unlockedId)}</color>";
                    break;
            }
        }

        [ContextMenu("Show")]
        public void Show()
        {
            popupCanvas.gameObject.SetActive(true);
            // Raycasts are blocked at once so clicks behind the popup stop during the fade, while
            // interactable is only set when the 0.25 s animation ends.
            popupCanvas.blocksRaycasts = true;

            // A running sequence is forced to its end state rather than left mid-way, before the
            // new fade-in is built.
            CleanApparitionSequence(true);
            
            apparitionSequence = DOTween.Sequence();
            apparitionSequence.Append(popupCanvas.DOFade(1f, 0.25f));
            // The window restarts at y = -100 (finalPosition with its Y replaced) and slides to
            // finalPosition while the canvas fades in over the same 0.25 s.
            unlockWindow.anchoredPosition = finalPosition.EWithY(-100);
            apparitionSequence.Insert(0, unlockWindow.DOAnchorPos(finalPosition, 0.25f));
            apparitionSequence.InsertCallback(0.25f, () => popupCanvas.interactable = true);
        }

        public void Hide()
        {
            // Input is cut immediately so the popup cannot be clicked while it fades out.
            popupCanvas.blocksRaycasts = false;
            popupCanvas.interactable = false;

            // Unlike Show, the previous sequence is killed without completing, so a half-run
            // fade-in stops where it is.
            CleanApparitionSequence(false);

            apparitionSequence = DOTween.Sequence();
            apparitionSequence.Append(popupCanvas.DOFade(0f, 0.25f));
            // The window slides to y = 100 while fading; deactivation and onHide happen only after
            // the 0.25 s fade finishes.
            apparitionSequence.Insert(0f, unlockWindow.DOAnchorPos(finalPosition.EWithY(100), 0.25f));
            apparitionSequence.AppendCallback(() =>
            {
                popupCanvas.gameObject.SetActive(false);
                onHide?.Invoke();
            });
        }

        /// <summary>
        /// Kills the sequence only if DOTween still holds it, optionally completing it, and always
        /// clears the field so later calls start fresh.
        /// </summary>
        public void CleanApparitionSequence(bool _complete)
        {
            if (apparitionSequence != null && apparitionSequence.IsActive())
                apparitionSequence.Kill(_complete);
            apparitionSequence = null;
        }
    }
}
