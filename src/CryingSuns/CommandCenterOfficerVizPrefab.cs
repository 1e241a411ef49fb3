/*
 * Binds one officer's on-screen figure to that officer's runtime state and runs that figure's
 * speech bubble. LinkTo must run first: it subscribes to the state's hover and selection events,
 * replaces the bubble, registers the view with the dialog controller and builds the officer
 * visual. From then on, state changes reach the view through the callbacks, and direct calls to
 * Select or Hover write back into the state. Pointer events on the selector object are forwarded
 * to the officer visual. Show and Hide toggle the bubble, and OnDestroy unsubscribes from the
 * state.
 */
using CryingSuns.Dialogs;
using UnityEngine;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.EventSystems;
using System;
using CryingSuns.Tools.Audio;

namespace CryingSuns
{
	public class CommandCenterOfficerVizPrefab : StackableDialogView
	{
		const string DIALOG_BUBBLE_PREFAB_KEY = "HeroDialogBubble";

		[Header("CommandCenterOfficerVizPrefab")]
		[SerializeField]
		private CanvasGroup dialogViewCanvasGroup;

		public OfficerState LinkedOfficerState { get; private set; }

		/// <summary>
		/// Procedural officers get their generic seed appended, so two procedural officers built
		/// from the same definition get different keys. For example, a base key "officer" with seed
		/// 42 becomes "officer|42".
		/// </summary>
		public override string Key
		{
			get
			{
				string key = base.Key;
				OfficerState state = LinkedOfficerState;
				if (state != null)
				{
					OfficerDefinition def = state.GetDefinition();
					if (def != null && def.IsProcedural())
					{
						key += $"|{def.GenericSeed}";
					}
				}
				return key;
			}
		}


		[SerializeField]
		private GameObject selectableActiveFeedback;

		[SerializeField]
		private GameObject selectedFeedback;

		[SerializeField]
		private GameObject hoveredFeedback;

		/// <summary>
		/// Drops the event subscriptions on the current state. When no state is linked yet, it does
		/// nothing.
		/// </summary>
		private void Reset()
		{
			if (LinkedOfficerState != null)
			{
				LinkedOfficerState.OnHoveredChanged -= OnOfficerHoveredChangedCb;
				LinkedOfficerState.OnSelectionChanged -= OnSelectionChangedCb;
			}
		}

		/// <summary>
		/// Reset runs before the new state is assigned, so relinking unsubscribes from the old
		/// officer and no callbacks from it reach this view.
		/// </summary>
		public void LinkTo(OfficerState _officerState, Transform _bubbleHolder, DialogChoiceController _dialogController)
		{
			Reset();

			LinkedOfficerState = _officerState;
			LinkedOfficerState.OnHoveredChanged += OnOfficerHoveredChangedCb;
			LinkedOfficerState.OnSelectionChanged += OnSelectionChangedCb;

			// Any bubble from an earlier link is destroyed before a new one is instantiated under
			// _bubbleHolder, so each view keeps one bubble.
			if (dialogBubbleContainer != null)
			{
				UnityEngine.Object.Destroy(dialogBubbleContainer.gameObject);
			}
			PrefabDefinition _bubbleResource = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, DIALOG_BUBBLE_PREFAB_KEY, this);

			// The canvas group and text component are both taken from the new bubble, and Show and
			// Hide rely on them.
			dialogBubbleContainer = _bubbleResource.InstantiateIn<RectTransform>(_bubbleHolder);
			dialogBubbleContainer.GetComponentInChildren<DialogBubble>().forceOrientation = false;
			dialogViewCanvasGroup = dialogBubbleContainer.GetComponent<CanvasGroup>();
			TextComponent = dialogBubbleContainer.GetComponentInChildren<TMPro.TMP_Text>();


			// The key comes from the officer definition's localization name key.
			key = _officerState.GetDefinition().I18nNameKey;

			dialogController = _dialogController;
			dialogController.AddView(this);
			// The visual is built only after the state is linked, because UpdateOfficerVisual
			// reads the linked definition.
			UpdateOfficerVisual();
			needAnchoring = true;
		}

		void OnDestroy()
		{
			CleanDialogAppartionBubble();
			Reset();
		}

		/// <summary>
		/// Mirrors the state's hover flag onto the view by calling Hover or UnHover.
		/// </summary>
		void OnOfficerHoveredChangedCb(IHoverable _hoverable)
		{
			if (LinkedOfficerState.Hovered)
			{
				Hover();
			}
			else
			{
				UnHover();
			}
		}
		/// <summary>
		/// Mirrors the state's selection flag onto the view by calling Select or Deselect.
		/// </summary>
		void OnSelectionChangedCb(ISelectable _selectable)
		{
			if (LinkedOfficerState.Selected)
			{
				Select();
			}
			else
			{
				Deselect();
			}
		}

		/// <summary>
		/// Builds the visual only when none exists, so later calls do nothing. The visual is not
		/// rebuilt if the officer changes.
		/// </summary>
		public void UpdateOfficerVisual()
		{
			if (speakerVisual == null)
			{
				var _officerDefinition = LinkedOfficerState.GetDefinition();
				speakerVisual = _officerDefinition.InstantiateIn(this.transform);

				var _eventTrigger = selectableActiveFeedback.GetComponent<UnityEngine.EventSystems.EventTrigger>();

				// Each entry casts the event data to PointerEventData, so a non-pointer event
				// would pass null to the handler.
				Action<Action<PointerEventData>, EventTriggerType> _addTriggerHandler =
				(Action<PointerEventData> _callback, EventTriggerType _triggerType) =>
				{
					var _entry = new EventTrigger.Entry();
					_entry.eventID = _triggerType;
					_entry.callback.AddListener((data) =>
					{
						_callback.Invoke(data as PointerEventData);
					});
					_eventTrigger.triggers.Add(_entry);
				};

				// Click, enter and exit on the selector object are forwarded to the officer
				// visual's own pointer handlers.
				_addTriggerHandler(speakerVisual.OnPointerClick, EventTriggerType.PointerClick);
				_addTriggerHandler(speakerVisual.OnPointerEnter, EventTriggerType.PointerEnter);
				_addTriggerHandler(speakerVisual.OnPointerExit, EventTriggerType.PointerExit);

				// The bubble anchors to the visual's talking anchor.
				anchorToTalkingCharacter = speakerVisual.TalkingAnchor;
			}
		}
		
		[ContextMenu("Show")]
        public void ShowOfficerVisual()
        {
			// Needs speakerVisual, which exists only after LinkTo or UpdateOfficerVisual has run.
			speakerVisual.gameObject.SetActive(true);
        }

		[ContextMenu("Hide")]
		public void HideOfficerVisual()
        {
			speakerVisual.gameObject.SetActive(false);
        }

		public override void Show()
		{
			TextComponent.transform.parent.gameObject.SetActive(true);

			CheckAndApplyDialogAdaptation();
			DispatchShownEvent();
			Visible = true;

			//. The dialog bubble waits one frame before fading in because of the canvasgroup changing the rendermode of the canvas
            //. to Screenspace - Overlay, which seems to be light years ahead of the position updating in the canvasgroup. We need to wait one
            //. frame before showing the dialogview.
			if(dialogViewCanvasGroup != null)
            {
				// Alpha is held at 0 until DeferredShow runs. Without a canvas group, ShowBubble
				// is not called from here.
				dialogViewCanvasGroup.alpha = 0;
				StartCoroutine(DeferredShow());
            }	
		}

		System.Collections.IEnumerator DeferredShow()
        {
			//. We have to wait for the EndOfFrame because Coroutines, even Null ones, are called after the regular Update()
            //. but before LateUpdate. Showing the Dialog Bubble at LateUpdate is fine, but was sometimes buggy because
            //. sometimes showing it at LateUpdate also meant that we were updating the Canvas Group transform before we had time
            //. for the canvas rendering mod change to update the position
			yield return new WaitForEndOfFrame();
			ShowBubble(null);
		}

		public override void Hide(bool _instantly = false)
		{
			// Visible is cleared first, and the hidden event is sent only after the text is
			// cleared and the bubble is hidden.
			Visible = false;
			Clear();
			TextComponent.transform.parent.gameObject.SetActive(false);
			InstantBubbleHide();

			DispatchHiddenEvent();
		}

		public void Select()
        {

			// The selection sound plays only in the Expedition scene. The feedback and state
			// update happen in every scene.
			if(GameState.MainScene == SceneName.Expedition)
            {
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionSelectOfficer);
			}
			

			selectedFeedback.SetActive(true);
			LinkedOfficerState.Selected = true;
		}

		public void Deselect()
		{
			selectedFeedback.SetActive(false);
			LinkedOfficerState.Selected = false;
		}

		public void Hover()
		{
			if (GameState.MainScene == SceneName.Expedition)
			{
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionHoverOfficer);
			}
			
			hoveredFeedback.SetActive(true);
			LinkedOfficerState.Hovered = true;
		}

		public void UnHover()
		{
			hoveredFeedback.SetActive(false);
			LinkedOfficerState.Hovered = false;
		}

		/// <summary>
		/// By default the selector is shown but the officer visual is not clickable.
		/// </summary>
		public void EnableSelection(bool _showSelector = true, bool _isClickable = false)
		{
			selectableActiveFeedback.SetActive(_showSelector);
			speakerVisual.EnableSelection(_isClickable);
		}

		public void DisableSelection()
		{
			selectableActiveFeedback.SetActive(false);

			speakerVisual.DisableSelection();
		}
	}
}
