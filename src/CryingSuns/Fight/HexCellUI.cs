/*
 * Drives the on-screen look of one battlefield hex cell. A cell sprite's color follows the team of
 * its visible occupants, and a background sprite flashes ("blips") on damage or on request. The
 * view also shows an incoming-danger countdown and fades the whole cell in and out. Init binds the
 * view to a HexCell and subscribes to cell, occupant, player-state and pause events. Reset
 * unsubscribes and kills every tween, so Init runs it first and OnDestroy runs it again. Update
 * recomputes the color and countdown every frame, while the show/hide tweens only drive
 * alphaFactor, which that color computation multiplies in.
 */
using UnityEngine;
using CryingSuns.PlayerStatus;
using DG.Tweening;
using System.Collections.Generic;
using CryingSuns.Tools;
using CryingSuns.Fight;
using TMPro;

namespace CryingSuns.Fight {
	public class HexCellUI: MonoBehaviour, IWithPosition, IDisplayable {

		///////////////////////////////////////////////
		#region constants
		///////////////////////////////////////////////
		// colors
		//COMMENTLINE {"id":"HexCell", "path":"CONSTANTS.Tweens.colorTime"}
		public const float COLOR_TRANSITION_DURATION = 0.25f;
		/// <summary>
		/// Alpha multipliers chosen in GetExpectedCellColor: occupied cells get 1, empty cells
		/// 0.75, or 0.3 while the player is in Windowing state and the battle is not paused.
		/// </summary>
		private const float ACTIVE_CELL_ALPHA = 0.75f;
		private const float OCCUPIED_CELL_ALPHA = 1f;
		private const float UNACTIVE_CELL_ALPHA = 0.3f;
		//COMMENTLINE {"id":"HexCell", "path":"CONSTANTS.Tweens.showingDelayByDistance"}
		public const float SHOWING_DELAY_DURATION_BY_DISTANCE = 0.05f;
		//COMMENTLINE {"id":"HexCell", "path":"CONSTANTS.Tweens.showingDuration"}
		public const float SHOWING_DURATION = 0.3f;
		//COMMENTLINE {"id":"HexCell", "path":"CONSTANTS.Tweens.hidingDelayByDistance"}
		public const float HIDING_DELAY_DURATION_BY_DISTANCE = 0.03f;
		//COMMENTLINE {"id":"HexCell", "path":"CONSTANTS.Tweens.hidingDuration"}
		public const float HIDING_DURATION = 0.15f;
		#endregion


		///////////////////////////////////////////////
		#region serialized editor fields
		///////////////////////////////////////////////
		[SerializeField]
		TextMeshPro indices;
		[SerializeField]
		GameObject normalCell;
		[SerializeField]
		GameObject incomingDangerHolder;
		[SerializeField]
		SpriteRenderer cellBg;
		[SerializeField]
		TextMeshPro incomingDangerText;
		[SerializeField]
		SpriteRenderer incomingDangerEndFeedback;
		[SerializeField]
		WeaponTargetViz weaponTargetViz;
		#endregion


		///////////////////////////////////////////////
		#region Fields
		///////////////////////////////////////////////
		private float alphaFactor = 1f;
		/// <summary>
		/// Looked up lazily on first use; the true argument lets GetComponentInChildren find the
		/// sprite even when its object is inactive.
		/// </summary>
		protected SpriteRenderer cellRenderer;
		private SpriteRenderer CellRenderer {
			get {
				if (cellRenderer == null) {
					cellRenderer = normalCell.GetComponentInChildren<SpriteRenderer>(true);
				}
				return cellRenderer;
			}
		}
		/// <summary>
		/// Target color of the cell sprite; UpdateCellColor restarts the transition only when the
		/// newly computed color differs from it, so per-frame calls do not restart the tween every
		/// frame.
		/// </summary>
		private Color cellColorDest = Color.white;
		private Tween colorTween;
		public DisplayableHandle displayableHandle = new DisplayableHandle();
		protected Sequence displayableTween;
		/// <summary>
		/// When true, the next TransitionToDestColor assigns the color directly instead of
		/// tweening, then clears the flag; the show/hide tweens set it on every step so the color
		/// keeps pace with alphaFactor.
		/// </summary>
		protected bool instantColorChange = false;
		public Vector3 Position {
			get {
				return transform.position;
			}
		}
		/// <summary>
		/// True from the start of Blip until its sequence's final callback; while true,
		/// UpdateCellColor leaves cellBg alone so the flash is not overwritten each frame.
		/// </summary>
		protected bool isBlipping;
		private Color blipColor = Color.white;
		Sequence blipTween;
		/// <summary>
		/// Danger display state of the previous call, used to detect the moment danger ends so the
		/// end feedback plays once.
		/// </summary>
		protected bool hadIncomingDanger;

		#endregion


		#region core

		private HexCell cell;
		public HexCell Cell {
			get { return cell; }
		}
		#endregion

		///////////////////////////////////////////////
		#region MonoBehaviour events
		///////////////////////////////////////////////
		private void Awake() {
			displayableHandle.target = this;
		}
		#endregion


		///////////////////////////////////////////////
		#region functions
		///////////////////////////////////////////////
		public void Init(HexCell _cell) {
			// ensure correct state
			Reset();
			
			// Must be assigned before RefreshAll, which reads the cell's coordinates, position and
			// incoming danger.
			cell = _cell;

			// resync all
			RefreshAll();

			// listen cell events
			cell.OnTargetedByWeaponChanged += OnTargetedByWeaponChanged;
			weaponTargetViz.gameObject.SetActive(false);
			cell.OnHcoAdded+= OnOccupantAddedCb ;
			cell.OnHcoRemoved+= OnOccupantRemovedCb ;
			cell.OnDamageDealt+= OnDamageDealtCb ;
			
			// listen display events
			cell.OnBlipRequested += OnBlipRequestedCb;
			// Both singletons must already exist when Init runs; Reset removes these same
			// handlers.
			PlayerController.Instance.OnPlayerStateChanged += OnPlayerStateChangedCb;
			BattlefieldUI.Instance.OnPauseStatusChanged += OnPauseStatusChangedCb;
		}


		public void Reset() {
			if (cell != null) {
				// Occupants can outlive this view, so their damage handler is removed before the
				// cell is released.
				foreach (HexCellObject _cellObject in cell) {
					_cellObject.OnTakingDamages -= OnOccupantTakeDamages;			
				}
				if (weaponTargetViz != null) {
					weaponTargetViz.Reset();
				}
				cell.OnHcoAdded -= OnOccupantAddedCb;
				cell.OnHcoRemoved -= OnOccupantRemovedCb;
				cell.OnDamageDealt -= OnDamageDealtCb;
				cell.OnBlipRequested -= OnBlipRequestedCb;
				
				cell.OnTargetedByWeaponChanged -= OnTargetedByWeaponChanged;
				// PlayerController may already be destroyed during teardown; Unity's object bool
				// check guards the unsubscribe.
				if (PlayerController.Instance) {					
					PlayerController.Instance.OnPlayerStateChanged -= OnPlayerStateChangedCb;
				}
				BattlefieldUI.Instance.OnPauseStatusChanged -= OnPauseStatusChangedCb;
				// Clearing the cell makes a later Reset skip this block and hides the danger
				// countdown on the next update.
				cell = null;
			}
			
			// Tweens are killed whether or not a cell was bound.
			CleanColorTween();
			CleanBlipTween();
			CleanDisplayableTween();
		}

		#region core

		#region weapon targetting
		private void OnTargetedByWeaponChanged(Weapon _weapon, bool _targeted) {
			if (_targeted) {
				weaponTargetViz.Add(_weapon);
			} else {
				weaponTargetViz.Remove(_weapon);
			}
		}

		private void OnDamageDealtCb(HexCell _cell, float _damages) {
			// Only hits above 2 flash here: the danger color at 0.6 alpha appears in 0.15 s, holds
			// 0.1 s and fades over 0.75 s (Blip defaults).
			if (_damages > 2f) {
				Blip(GameConfig.Configuration.ColorsConfiguration.DefaultDanger.EWithAlpha(0.6f), HIDING_DURATION);
			}
			
		}


		private void OnBlipRequestedCb(Color _color) {
			Blip(_color, HIDING_DURATION);
		}
		#endregion
		#endregion


		#region health indicator

		public void UpdateIncomingDanger() {
			// The countdown uses a two-digit format, e.g. 3.456 seconds left shows as "03.46".
			bool displayIncomingDanger = cell != null && cell.IncomingDanger != null;

			incomingDangerHolder.SetActive(displayIncomingDanger);
			if (displayIncomingDanger) {
				float timeLeft = cell.IncomingDanger.TimeLeft;
				incomingDangerText.text = timeLeft.ToString("00.00");
			} else {
				// On the first update after danger ends, the end feedback is set to full alpha
				// (scaled by alphaFactor) and faded out over 1 s; the update of hadIncomingDanger
				// below keeps it from replaying.
				if (hadIncomingDanger) {
					incomingDangerEndFeedback.color = incomingDangerEndFeedback.color.EWithAlpha(1f * this.alphaFactor);
					incomingDangerEndFeedback.DOFade(0f, 1f);
				}
			}
			hadIncomingDanger = displayIncomingDanger;
			
		}
		#endregion
		//---------------------------------------------

		
		private void OnDestroy() {
			Reset();
		}

		#region Core events handlers
		/// <summary>
		/// Only re-runs the transition toward the current target; a new Windowing alpha is picked
		/// up by UpdateCellColor on the next Update.
		/// </summary>
		private void OnPlayerStateChangedCb(PlayerControllerState _PlayerControllerState) {
			TransitionToDestColor();
		}

		private void OnPauseStatusChangedCb(bool _paused) {
			UpdateCellColor();
		}
		#endregion
		
		

		#region Cell occupation handling
		private void OnOccupantRemovedCb(HexCell _cell, HexCellObject _cellObject) {
			UpdateCellColor();
			_cellObject.OnTakingDamages -= OnOccupantTakeDamages;

		}

		private void OnOccupantAddedCb(HexCell _cell, HexCellObject _cellObject) {
			UpdateCellColor();
			_cellObject.OnTakingDamages += OnOccupantTakeDamages;
		}

		/// <summary>
		/// Flash strength scales with damage capped at 15: factor = min(amount, 15) / 15, alpha 0.2
		/// to 0.6, fade 0.25 to 0.75 s; 6 damage gives factor 0.4, alpha 0.36 and a 0.45 s fade.
		/// </summary>
		private void OnOccupantTakeDamages(HexCellObject _occupant, float _amount, IDamageSource _souce) {
			float damagesFactor = Mathf.Min(_amount, 15);
			damagesFactor /= 15;
			float alpha = 0.2f + damagesFactor * 0.4f;
			float duration = COLOR_TRANSITION_DURATION + damagesFactor * 0.5f;

			Blip(GameConfig.Configuration.ColorsConfiguration.DefaultDanger.EWithAlpha(alpha), HIDING_DURATION, 0.1f, duration);
		}

		#endregion

		public void CleanColorTween() {
			// IsActive is false for tweens already killed or completed; Kill(false) stops without
			// jumping to the end value.
			if ((colorTween != null) && colorTween.IsActive()) {
				colorTween.Kill(false);
			}
			colorTween = null;
		}
		//---------------------------------------------
		public void TransitionToDestColor() {
			CleanColorTween();
			// While the component is not active and enabled, the color is applied at once instead
			// of being tweened.
			if (!isActiveAndEnabled) {
				instantColorChange = true;
			}

			if (instantColorChange) {
				CellRenderer.color = cellColorDest;
				instantColorChange = false;
				// An instant change also clears isBlipping, so UpdateCellColor may rewrite cellBg
				// next frame even if a blip sequence is still running.
				isBlipping = false;
				return;
			}
			instantColorChange = false;
			// SetUpdate(true) makes the tween ignore Time.timeScale, so the color still changes
			// while the battle is paused.
			colorTween = CellRenderer.DOColor(cellColorDest, COLOR_TRANSITION_DURATION).SetUpdate(true);
		}

		void CleanBlipTween() {
			if ((blipTween != null) && blipTween.IsActive()) {
				blipTween.Kill(false);
			}
			blipTween = null;
		}


		//---------------------------------------------
		public Sequence Blip(Color _color, float  _appearingDuration = HexCellUI.HIDING_DURATION, float _fullColorDuration = 0.1f, float  _disapearingDuration = 0.75f) {
			TimingsConfiguration timingsConfiguration = GameConfig.Configuration.TimingsConfiguration;

			// A new blip kills the running one, so the new flash starts from whatever color cellBg
			// currently has.
			CleanBlipTween();
			isBlipping = true;

			float appDuration = _appearingDuration;//0.15f;
			float persDuration = _fullColorDuration;	//0.1f;
			float disaDuration = _disapearingDuration;	//0.75f;
			blipColor = _color;

			// Fades cellBg to the color, holds it, fades to transparent white, then clears
			// isBlipping; unlike the color tween this sequence is not set to independent update,
			// so it follows Time.timeScale.
			blipTween = DOTween.Sequence().Append(cellBg.DOColor(blipColor, appDuration)).AppendInterval(persDuration).Append(cellBg.DOColor(Color.white.EWithAlpha(0.0f), disaDuration)).AppendCallback(() => {
				isBlipping = false;
			});
			return blipTween;
		}

		/// <summary>
		/// Occupants count if they are visible or on the player team; an enemy or player occupant
		/// ends the search, otherwise the last counted occupant's team stands. A hidden enemy is
		/// skipped, so a visible occupant of another team decides the color.
		/// </summary>
		private CryingSuns.PlayerStatus.Team GetMainCellTeam(out bool _hasVisibleOccupant) {
			CryingSuns.PlayerStatus.Team team = CryingSuns.PlayerStatus.Team.none;
			_hasVisibleOccupant = false;
			if (cell != null) {

				foreach (HexCellObject o in cell) {
					if (o.IsVisible || o.Team == Team.player) {
						_hasVisibleOccupant = true;
						team = o.Team;
						if (o.Team == Team.enemy || o.Team == Team.player) {
							break;
						}
					}
				}
			}
			return team;
		}

		private Color GetExpectedCellColor(out bool _hasVisibleOccupant) {
			Color expectedColor = Color.white;
			
			CryingSuns.PlayerStatus.Team team = GetMainCellTeam(out _hasVisibleOccupant);
			if (team == Team.enemy) {
				expectedColor = GameConfig.Configuration.ColorsConfiguration.EnemyColorDefault.EWithAlpha(0.5f);
			} else if (team == Team.player) {
				expectedColor = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0.5f);
			} else {
				expectedColor = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(COLOR_TRANSITION_DURATION);
			}
			
			float alpha = 0;
			if (_hasVisibleOccupant) {
				alpha = OCCUPIED_CELL_ALPHA;
			} else if (PlayerController.Instance.State == PlayerControllerState.Windowing && !Battlefield.IsPaused) {
				alpha = UNACTIVE_CELL_ALPHA;
			} else {
				alpha = ACTIVE_CELL_ALPHA;
			}
			
			// Final alpha = base color alpha × occupancy/state alpha × alphaFactor; e.g. a visible
			// enemy fully shown gives 0.5 × 1 × 1 = 0.5.
			expectedColor.a *= (alpha * this.alphaFactor);
			return expectedColor;
		}

		private void UpdateCellColor() {
			bool hasVisibleOccupant = false;
			Color expectedColor = GetExpectedCellColor(out hasVisibleOccupant);
			// Outside a blip, cellBg shows a faint 0.06-alpha tint of the expected color under
			// visible occupants and is transparent otherwise.
			if (!isBlipping) {
				if (hasVisibleOccupant) {
					cellBg.color = expectedColor.EWithAlpha(0.06f);
				} else {
					cellBg.color = expectedColor.EWithAlpha(0f);
				}
			}
			
			// Exact Color equality, so only a real change restarts the transition.
			if (expectedColor != cellColorDest) {
				cellColorDest = expectedColor;
				TransitionToDestColor();
			}
		}
		#region Refresh

		/// <summary>
		/// Apply the core cell name
		/// </summary>
		void RefreshName() {
			// A cell at 3,7 is named "hc 3-7".
			this.name = "hc " + cell.X + "-" + cell.Y;
		}

		void RefreshPosition() {
			this.transform.localPosition = new Vector3(cell.Position.x, cell.Position.y, 0);
		}


		void RefreshAll() {
			RefreshName();
			RefreshPosition();
			UpdateIncomingDanger();
			if (indices != null)
				indices.gameObject.SetActive(false);
		}
		#endregion
		
		#region Tween Update
		/// <summary>
		/// Polled every frame so alphaFactor changes from the show/hide tweens and the danger timer
		/// reach the display; the event handlers only give earlier updates.
		/// </summary>
		void Update() {
			UpdateCellColor();
			UpdateIncomingDanger();
		}
		#endregion
		#endregion


		#region IDisplayable members
		void CleanDisplayableTween() {
			if ((displayableTween != null) && displayableTween.IsActive()) {
				displayableTween.Kill(false);
			}
			displayableTween = null;
			
		}
		
		public void StartShowing() {
			CleanDisplayableTween();
			displayableTween = DOTween.Sequence();
			displayableTween.SetUpdate(true);
			displayableHandle.StartShowing();

			// Delay grows with hex distance from the grid's bottom-left corner: a cell 4 steps
			// away waits 4 × 0.05 = 0.2 s, then ramps alphaFactor to 1 over 0.3 s, so the grid
			// appears in a sweep from that corner.
			float delay = HexGrid.Distance(cell.Grid.BottomLeftCoords, cell.Coords) * HexCellUI.SHOWING_DELAY_DURATION_BY_DISTANCE;
			displayableTween.Insert(delay, DOTween.To(() => alphaFactor, (float _factor) => {
				alphaFactor = _factor;
				// Setting the flag on each step makes the next color update apply instantly
				// instead of lagging 0.25 s behind the fade.
				instantColorChange = true;
			}, 1, SHOWING_DURATION));
			displayableTween.OnComplete(displayableHandle.EndShowing);
		}

		public void InstantShow() {
			CleanDisplayableTween();
			displayableTween = DOTween.Sequence();
			displayableTween.SetUpdate(true);
			
			instantColorChange = true;
			alphaFactor = 1;
			displayableHandle.InstantShow();
		}
		public void StartHidding() {
			CleanDisplayableTween();
			displayableTween = DOTween.Sequence();
			displayableTween.SetUpdate(true);
			
			displayableHandle.StartHidding();
			// Reversed sweep: delay is (corner-to-corner distance − this cell's distance from
			// bottom-left) × 0.03, so with a corner distance of 10, a cell 3 steps out waits 0.21
			// s and the farthest cells hide first.
			int closestPermiterDistance = HexGrid.Distance(cell.Grid.BottomLeftCoords, cell.Coords);
			int farestPerimeterDistance = HexGrid.Distance(cell.Grid.BottomLeftCoords, cell.Grid.TopRightCoords) - closestPermiterDistance;
			float delay = farestPerimeterDistance * HexCellUI.HIDING_DELAY_DURATION_BY_DISTANCE;
			displayableTween.Insert(delay, DOTween.To(() => alphaFactor, (float _factor) => {
				alphaFactor = _factor;
				instantColorChange = true;
			}, 0, HIDING_DURATION)).SetUpdate(true);
			displayableTween.OnComplete(() => {
				// The weapon target visual is hidden only once the fade has finished.
				weaponTargetViz.gameObject.SetActive(false);
				displayableHandle.EndHidding();
			});
		}
		
		public void InstantHide() {
			CleanDisplayableTween();
			// Unlike StartHidding, the weapon target visual is hidden immediately.
			weaponTargetViz.gameObject.SetActive(false);
			displayableTween = DOTween.Sequence();
			displayableTween.SetUpdate(true);
			alphaFactor = 0;	
			instantColorChange = true;
			displayableHandle.InstantHide();
		}
		#endregion


	} // HexCellUI class

} // CryingSuns namespace
