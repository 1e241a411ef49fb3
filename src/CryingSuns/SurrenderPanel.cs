/*
 * A yes/no panel with a title, a message and an outcome list. Display fills the content, marks the
 * panel as shown and shows it, and either button records the choice and hides the panel. When
 * hiding ends, OnPanelClosed reports the choice once, and only if Display was called since the
 * last close, so the InstantHide in Awake raises nothing. The Show and Hide overrides add appear
 * and disappear sounds.
 */
using CryingSuns.Outcomes;
using CryingSuns.Tools.Audio;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns
{
	public class SurrenderPanel: UIGroupManager
	{
		void Awake()
		{
			OnGroupHidden += OnPanelHidden;
			InstantHide();
		}

		public override void Show(float _delay = 0)
		{
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Outcome_Panel_Appear);
			base.Show(_delay);
		}

		public override void Hide(float _delay = 0)
		{
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Outcome_Panel_Disappear);
			base.Hide(_delay);
		}
		
		public void Display(string _titleText, string _messageText, OutcomeResult _outcomeResult)
		{
			outcomeSummaryPanelUI.Clean();
			// Old items are cleared before adding, and the height is fitted after every item is
			// in.
			foreach (var outcomeResultItem in _outcomeResult.OutcomeItems)
                outcomeSummaryPanelUI.AddOutcomeItem((outcomeResultItem), outcomeResultItem.GetFeedbackType());
			outcomeSummaryPanelUI.AdjustHeightToContent();
			
			title.text = _titleText;
			message.text = _messageText;

			hasBeenShown = true;
			Show(0, 0.5f);
		}

		public void OnConfirmClicked()
		{
			userChoice = true;
			Hide(0, 0.5f);
		}

		public void OnRefuseClicked()
		{
			userChoice = false;
			Hide(0, 0.5f);
		}

		void OnPanelHidden(UIGroupManager _uiGroupManager)
		{
			if (hasBeenShown)
			{
				// The flag is cleared before invoking, so later hides report nothing until the
				// next Display.
				hasBeenShown = false;
				OnPanelClosed?.Invoke(userChoice);
			}
		}

		public event UnityAction<bool> OnPanelClosed;
		/// <summary>
		/// Starts false; a hide not caused by a button reports whatever choice was stored last.
		/// </summary>
		bool userChoice;
		bool hasBeenShown;

		#region UI

		[Header("Panel Info")]
		[SerializeField] TextMeshProUGUI   title;
		[SerializeField] TextMeshProUGUI   message;
		[SerializeField] OutcomeSummaryPanelUI outcomeSummaryPanelUI;

		#endregion
	}
} // End of namespace CryingSuns
