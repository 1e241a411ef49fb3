/*
 * Displays the soonest incoming enemy reinforcement of the attached SquadronReinforcementManager.
 * Every frame, Update calls _Refresh to pick the next reinforcement; one due later than
 * delayMaxToDisplay counts as none. When the picked reinforcement changes, the texts and the
 * pulsing indicators on the destination cells are rebuilt. Meanwhile, the countdown and the gauge
 * update every frame. Close to arrival it requests a danger notification, and once per warning
 * window it plays a sound and blinks the title. Hovering this UI or a destination cell sets the
 * manager's Hovered flag. _Init subscribes to the raycaster cell events and _Reset unsubscribes
 * from them.
 */
using System.Collections.Generic;
using CryingSuns.Expedition;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Audio;

using DG.Tweening;

using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.UITools;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Fight{

	public class SquadronReinforcementViz : AbstractAttachable<SquadronReinforcementManager>, IPointerEnterHandler, IPointerExitHandler, IWithInfo, ITeamed{
		[SerializeField] private UIGroupManager allContent; 
		[SerializeField] private TMP_Text timerText;
		[SerializeField] private UIGraphicColorBlink titleBlinker;
		[SerializeField] private TMP_Text detailText;
		[SerializeField] private TMP_Text numberText;
		[SerializeField] private GaugeFiller timerGauge;
		[SerializeField] private float delayMaxToDisplay = 20;
        
		[SerializeField] private Transform reinforcementHolder;
		[SerializeField] private float cellFeedbackFrequency = 1.0f;
		[SerializeField] private SpriteRenderer reinforcementPrefab;
		[SerializeField] private Image reinforcementIcon;
		[SerializeField] private float incommingWarningTime = 3;
        
		/// <summary>
		/// Value of arriveIn when the current reinforcement was first shown. It is the denominator
		/// of the gauge.
		/// </summary>
		private float firstDisplayedDelay = -1;
		private SquadronReinforcement displayedReinforcement;
		private List<SpriteRenderer> reinforcementCellIndicators;
		private List<Sequence> reinforcementSequences;
        
		/// <summary>
		/// Ensures the warning sound plays only once per warning window.
		/// </summary>
		private bool warnSound = false;
        
		private const float INCOMMING_NOTIFICATION_TIME = 1;

		public string Name{
			get{
				// For example, "x3" colorized in the enemy team color, followed by the localized
				// incoming text.
				return numberText.text.EColorize(this.Team.GetTeamColor()) + " " + "fight.reinforcement.incoming".t();
			}
		}

		public string Info{
			get{
				string returnString = "";
				if(displayedReinforcement != null){
					for(int i=0;i<displayedReinforcement.reinforcements.Count;i++){
						// Each configuration is rolled with a seeded randomizer at -1 to get its
						// definition name. Wrecked squads get the patched suffix.
						SquadronConfigurationData squadConfiguration = displayedReinforcement.reinforcements[i].RollSquadron(new SeededRandomizer(-1),null);
						SquadronDefinition squadData = squadConfiguration.GetDefinition(null);
                        returnString += squadData.I18nName;
						if(squadConfiguration.isWrecked){
							returnString += " - " + "cs.squadron.patched".t();
						}
						returnString +="\n";
					}
					// Drops the trailing newline.
					returnString = returnString.Substring(0, returnString.Length - 1);
				}
				return returnString;
			}
		}
        
		public Sprite Icon{
			get{
				return reinforcementIcon.sprite;
			}
		}

		public Team Team{
			get{
				return Team.enemy;
			}
		}


		protected override void _Init(){
			// The lists are created only once, so a repeated _Init keeps the existing indicators
			// and sequences.
			if(reinforcementCellIndicators == null){
				reinforcementCellIndicators = new List<SpriteRenderer>();
			}
			if(reinforcementSequences == null){
				reinforcementSequences = new List<Sequence>();
			}

			Raycaster.Instance.OnCellEntered += OnCellEnteredCb;
			Raycaster.Instance.OnCellExited += OnCellExitedCb;
			warnSound = false;
		}

		protected override void _Refresh(){
			if(attachedObject != null){
				SquadronReinforcement squadronReinforcement = attachedObject.GetNextReinforcement();
				// With the default delayMaxToDisplay of 20, a reinforcement at 25 s stays hidden
				// until its countdown drops to 20.
				if(squadronReinforcement != null && squadronReinforcement.arriveIn > delayMaxToDisplay){
					squadronReinforcement = null;
				}
				// Texts and indicators are rebuilt only when the shown reinforcement changes, not
				// on every frame.
				if(squadronReinforcement != displayedReinforcement){
					displayedReinforcement = squadronReinforcement;
					if(displayedReinforcement != null){
						firstDisplayedDelay = squadronReinforcement.arriveIn;
						allContent.Show();
						UpdateTextDetails();
					}else{
						timerText.text = "00";
						allContent.Hide(0);
					}
					RefreshIndicators();
				}
			}
		}

		protected override void _Reset(){
			ClearIndicatorsSequences();
			if(reinforcementCellIndicators != null){
				foreach(SpriteRenderer spriteContent in reinforcementCellIndicators){
					Destroy(spriteContent.gameObject);
				}
				reinforcementCellIndicators.Clear();
			}
			allContent.Hide(0);
			Raycaster.Instance.OnCellEntered -= OnCellEnteredCb;
			Raycaster.Instance.OnCellExited -= OnCellExitedCb;
		}

		/// <summary>
		/// Refreshes on every frame before updating the timer display.
		/// </summary>
		protected override void Update(){
			_Refresh();
			if(displayedReinforcement != null){
                
				// For example, first shown at 20 s with 5 s left, the gauge is at 0.25.
				float gaugePercent = displayedReinforcement.arriveIn / firstDisplayedDelay;
				timerGauge.SetPercent(gaugePercent);

				// Rounds up to whole seconds: 4.2 gives 4, which is below 4.2, so it becomes 5,
				// while 4.0 stays 4. Values below 10 are padded, so 5 shows as "05".
				int remainingTime = (int) displayedReinforcement.arriveIn;
				if(remainingTime < displayedReinforcement.arriveIn){
					remainingTime++;
				}
				timerText.text = remainingTime.ToString();
				if(remainingTime < 10){
					timerText.text = "0" + timerText.text;
				}
				// Requested on every frame while one second or less remains.
				if(displayedReinforcement.arriveIn <= 1 && Battlefield.HasInstance){
					Battlefield.Instance.RequireNotification(NotificationType.IncomingDanger);
				}
				// Below incommingWarningTime (3 by default), the first frame starts the sound and
				// the blinking. Going back above it rearms them for the next reinforcement.
				if(displayedReinforcement.arriveIn < incommingWarningTime){
					if(warnSound == false){
						WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_Boss_Super_Weapon_Timeout);
						warnSound = true;
						titleBlinker.StartBlinking();
					}
				}else{
					titleBlinker.StopBlinking();
					warnSound = false;
				}
			}
		}

		private void UpdateTextDetails(){
			string detailString = "";
			foreach(SquadronConfiguration squadConfiguration in displayedReinforcement.reinforcements){
				// Same roll as in Info, with one name per line.
				detailString += squadConfiguration.RollSquadron(new SeededRandomizer(-1),null).GetDefinition(null).I18nName + "\n";
			}
			detailString = detailString.Substring(0,detailString.Length-1);
			detailText.text = detailString;
			numberText.text = "x" + displayedReinforcement.reinforcements.Count;
		}

		private void ClearIndicatorsSequences(){
			if(reinforcementSequences != null){
				foreach(Sequence sequence in reinforcementSequences){
					sequence.Kill(false);
				}
				reinforcementSequences.Clear();
			}
		}

		private void RefreshIndicators(){
			// Indicators are pooled: all of them are hidden here, then reused by
			// SetReinforcementAt.
			foreach(SpriteRenderer spriteCell in reinforcementCellIndicators){
				spriteCell.gameObject.SetActive(false);
			}
            
			ClearIndicatorsSequences();
			if(displayedReinforcement != null){
				foreach(SquadronConfiguration squadron in displayedReinforcement.reinforcements){
					SetReinforcementAt(squadron.squadronCoords);
				}
			}
		}

		private void SetReinforcementAt(Coords _cellCoords){
			SpriteRenderer reinforcementSpriteIndicator = null;
			bool isNew = false;
			// Picks the last inactive indicator in the list, or none if all are active.
			foreach (SpriteRenderer detail in reinforcementCellIndicators){
				if(!detail.gameObject.activeSelf){
					reinforcementSpriteIndicator = detail;
				}
			}
			if(reinforcementSpriteIndicator == null){
				reinforcementSpriteIndicator = GameObject.Instantiate(reinforcementPrefab, reinforcementHolder);
				reinforcementCellIndicators.Add(reinforcementSpriteIndicator);
				isNew = true;
			}

			Vector3 cellPosition = FightController.GetWorldPosition(Battlefield.Instance.HexGrid.GetCellAt(_cellCoords).Position);
			// RefreshIndicators deactivates every indicator first, so this check passes on each
			// call made from there.
			if(reinforcementSpriteIndicator.transform.position != cellPosition || isNew == true || !reinforcementSpriteIndicator.gameObject.activeSelf){
				reinforcementSpriteIndicator.transform.localScale = Vector3.zero;
				reinforcementSpriteIndicator.color = reinforcementSpriteIndicator.color.EWithAlpha(1);

				Sequence cellFeedbackSequence = DOTween.Sequence();
				cellFeedbackSequence.Insert(0, reinforcementSpriteIndicator.transform.DOScale(1, cellFeedbackFrequency));
				cellFeedbackSequence.Insert(0, reinforcementSpriteIndicator.DOFade(0, cellFeedbackFrequency));
				// Loops forever. Each cycle lasts cellFeedbackFrequency seconds and scales the
				// indicator from 0 to 1 while fading it out, on unscaled time.
				cellFeedbackSequence.SetLoops(-1);
				cellFeedbackSequence.SetUpdate(true);

				reinforcementSpriteIndicator.transform.position = cellPosition;
				reinforcementSpriteIndicator.gameObject.SetActive(true);
				// Kept so that ClearIndicatorsSequences can kill it later.
				reinforcementSequences.Add(cellFeedbackSequence);
			}
		}

		protected override void OnDestroy(){
			ClearIndicatorsSequences();
		}

		public void OnCellEnteredCb(HexCellUI _cellui){
			if(displayedReinforcement != null){
				foreach(SquadronConfiguration squadron in displayedReinforcement.reinforcements){
					// Hovering any destination cell of the shown reinforcement marks the manager
					// as hovered.
					if(squadron.squadronCoords == _cellui.Cell.Coords){
						WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
						if(attachedObject != null){ attachedObject.Hovered = true;}
					}
				}
			}
		}

		public void OnCellExitedCb(HexCellUI _cellui){
			// Leaving any cell clears the hover, whether or not it was a destination.
			if(attachedObject != null){ attachedObject.Hovered = false;}
		}

		public void OnPointerEnter(PointerEventData eventData){
			WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
			if(attachedObject != null){ attachedObject.Hovered = true;}
		}

		public void OnPointerExit(PointerEventData eventData){
			if(attachedObject != null){ attachedObject.Hovered = false;}
		}
	}
}
