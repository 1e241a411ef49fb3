/*
 * Keeps the fuel, scrap and commando readouts in step with the player's resources. Start
 * subscribes to the main-scene change and the three per-resource change events, then draws once,
 * and OnDestroy removes those handlers again. Each resource callback redraws all three readouts,
 * plays a gain or loss sound chosen by the sign of the change, and spawns a floating number under
 * the shared temporary holder. RefreshDisplay reads each count and its maximum from
 * GameState.PlayerState.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.PlayerStatus
{
    public class ResourcesUI : MonoBehaviour
    {
        [SerializeField]
        private ResourceElementUI fuelUI;
        [SerializeField]
        private ResourceElementUI scrapUI;
        [SerializeField]
        private ResourceElementUI commandosUI;
        [SerializeField]
        private Transform temporaryUIElementsHolder;

        /// <summary>
        /// Both scene arguments are ignored, so any main-scene change simply redraws.
        /// </summary>
        private void OnSceneLoadedCb(SceneName _previousScene, SceneName _newScene)
        {
            RefreshDisplay();
        }

        /// <summary>
        /// Resource types without a case here fall through the switch and nothing glows.
        /// </summary>
        public void GlowResource(ResourceType _resourceType, Color _color)
        {
            switch (_resourceType)
            {
                case ResourceType.Commando:
                    commandosUI.Glow(_color);
                    break;
                case ResourceType.Fuel:
                    fuelUI.Glow(_color);
                    break;
                case ResourceType.Scrap:
                    scrapUI.Glow(_color);
                    break;
            }
        }

        // Use this for initialization
        private void Start()
        {
            // Every handler added here is removed in OnDestroy, so the events stop calling this
            // component once it is gone.
            GameState.OnMainSceneChanged += OnSceneLoadedCb;
            GameState.PlayerState.OnFuelChanged += OnFuelChangedCb;
            GameState.PlayerState.OnScrapChanged += OnScrapChangedCb;
            GameState.PlayerState.OnCommandosChanged += OnCommandosChangedCb;
            RefreshDisplay();
        }

        private void OnDestroy()
        {
            GameState.OnMainSceneChanged -= OnSceneLoadedCb;

            // The PlayerState handlers are only removed while a player state still exists, which
            // keeps OnDestroy from reading PlayerState when there is none.
            if (GameState.HasPlayerState)
            {
                GameState.PlayerState.OnFuelChanged -= OnFuelChangedCb;
                GameState.PlayerState.OnScrapChanged -= OnScrapChangedCb;
                GameState.PlayerState.OnCommandosChanged -= OnCommandosChangedCb;
            }
        }

        public void RefreshDisplay()
        {
            // Without a current run state nothing is written, and the readouts keep whatever they
            // last showed.
            if (GameState.CurrentRunState != null)
            {
                fuelUI.UpdateDisplay(GameState.PlayerState.Fuel, GameState.PlayerState.fuelMax);
                scrapUI.UpdateDisplay(GameState.PlayerState.Scrap, GameState.PlayerState.scrapMax);
                commandosUI.UpdateDisplay(GameState.PlayerState.Commandos, GameState.PlayerState.commandosMax);
            }
        }

        // ------------------------------------------------------------------------
        private void OnFuelChangedCb(int _offset, int _count)
        {
            // The display re-reads the state rather than using _count. A zero offset plays no
            // sound and shows no feedback; an offset of -3 plays ResourceLoseFuel and shows "-3".
            RefreshDisplay();

            if (_offset > 0)
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ResourceWinFuel);
            else if (_offset < 0)
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ResourceLoseFuel);

            DisplayFeedback(fuelUI.FeedBackTransform, _offset, temporaryUIElementsHolder);
        }

        private void OnScrapChangedCb(int _offset, int _count)
        {
            RefreshDisplay();

            if (_offset > 0)
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ResourceWinScrap);
            else if (_offset < 0)
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ResourceLoseScrap);

            DisplayFeedback(scrapUI.FeedBackTransform, _offset, temporaryUIElementsHolder);
        }


        private void OnCommandosChangedCb(int _offset, int _count)
        {
            RefreshDisplay();

            if (_offset > 0)
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ResourceWinCommandos);
            else if (_offset < 0)
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ResourceLoseCommandos);

            DisplayFeedback(commandosUI.FeedBackTransform, _offset, temporaryUIElementsHolder);
        }

        // Quick function to show a visual feed back of a gain/loss of stat
        private void DisplayFeedback(RectTransform _origin, int _amount, Transform _parent = null)
        {
            // The text is the amount's ToString, so a loss keeps its minus sign (-2 gives "-2")
            // while a gain has none (5 gives "5"). Colour is left to FeedbackColorType.Auto.
            if (_amount != 0)
            {
                if (_amount > 0)
                    GaugeFeedback.CreateGaugeFeedback(_amount.ToString(), _origin, FeedbackColorType.Auto, _parent);
                else if (_amount < 0)
                    GaugeFeedback.CreateGaugeFeedback(_amount.ToString(), _origin, FeedbackColorType.Auto, _parent);
            }
        }
    }
}
