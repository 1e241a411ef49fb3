/*
 * Animates the player's marker on the navigation map. While idle, Update keeps the marker on the
 * attached system object and spins the circle and arrow. StartMovingTo spends fuel through the
 * controller, then plays one DOTween sequence. The sequence grows and fades the circle, aims the
 * arrow, raises the alert level of the system being left, moves the marker and restores the
 * visuals. On completion the model's current system changes, the marker attaches to the
 * destination and OnMoveEnded fires. Init must run first, because it creates Player.
 */
using CryingSuns.Outcomes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Navigation {

	public class NavigationPlayerControllerViz : MonoBehaviour {

		[SerializeField]
		private float prepareMovementDuration;

		[SerializeField]
		private float movementDuration;

		[SerializeField]
		private float rotationSpeed = 10f;

		[SerializeField]
		private SpriteRenderer circleSprite;

		[SerializeField]
		private Transform arrowHolder;

		[SerializeField]
		private Transform arrowSprite;

		private NavigationSystemViz destinationSystemViz;

		private NavigationSystemViz playerSystemViz;

		private Sequence moveSequence;

		public event UnityAction OnMoveEnded;

		public NavigationPlayerController Player {
			get;
			private set;
		}

		/// <summary>
		/// A destination is set only between StartMovingTo and the completion of its sequence.
		/// </summary>
		public bool IsMoving {
			get {
				return destinationSystemViz != null;
			}
		}

		public void Init() {
			Player = new NavigationPlayerController();
			destinationSystemViz = null;
		}

		private void Update() {
			if (!IsMoving) {
				if (playerSystemViz != null) {
					transform.position = playerSystemViz.transform.position;
				}
				// The circle and arrow turn in opposite directions, the circle at half speed. For
				// example, a speed of 10 gives 5 and 10 degrees per second.
				circleSprite.transform.localRotation *= Quaternion.AngleAxis(-Time.deltaTime * rotationSpeed / 2, Vector3.forward);
				arrowHolder.localRotation *= Quaternion.AngleAxis(Time.deltaTime * rotationSpeed, Vector3.forward);
			}
		}

		private void CleanMoveSequence() {
			if (moveSequence != null && moveSequence.IsActive()) {
				// Killed without completing, so an interrupted move never calls
				// FinalizeMovementTo.
				moveSequence.Kill();
			}
		}

		public Sequence StartMovingTo(NavigationSystemViz _destinationSystemViz) {
			destinationSystemViz = _destinationSystemViz;
			Player.StartMoving();

			CleanMoveSequence();

			moveSequence = DOTween.Sequence();
			moveSequence.Append(circleSprite.transform.DOScale(4, prepareMovementDuration));
			moveSequence.Insert(0, DOTween.To(() => circleSprite.color, (c) => circleSprite.color = c,
				new Color(1, 1, 1, 0), prepareMovementDuration).SetOptions(true));
			moveSequence.Insert(0, arrowSprite.DOLocalMove(Vector3.zero, prepareMovementDuration));
			// Runs at the end of the prepare phase. The model's current system is still the one
			// being left, because it only changes on completion.
			moveSequence.AppendCallback(() => {

				GameState.PlayerState.CurrentSystem.IncreaseAlertLevelWhenVisitingSystem();
				playerSystemViz.RefreshSystemVisibleAlertLevel(true);
			});
			// Computed once, at call time, from the arrow's world position toward the destination.
			var look = Quaternion.LookRotation(Vector3.forward, _destinationSystemViz.transform.position - arrowSprite.position);

			moveSequence.Insert(0, arrowHolder.DORotateQuaternion(look, prepareMovementDuration));

			moveSequence.Insert(prepareMovementDuration, transform.DOLocalMove(destinationSystemViz.transform.localPosition, movementDuration));

			// For example, with prepare 0.5 and movement 1: the move runs from 0.5 to 1.5, the
			// circle snaps to zero at 1.0, and the restore runs from 1.5 to 2.0.
			moveSequence.Insert(movementDuration, circleSprite.transform.DOScale(0, 0));
			// localPosition is read now, so the arrow returns to its offset from before the move.
			moveSequence.Insert(movementDuration + prepareMovementDuration, arrowSprite.DOLocalMove(arrowSprite.localPosition, prepareMovementDuration));

			moveSequence.Insert(movementDuration + prepareMovementDuration, circleSprite.transform.DOScale(1, prepareMovementDuration));
			moveSequence.Insert(movementDuration + prepareMovementDuration, arrowHolder.DORotateQuaternion(Quaternion.identity, prepareMovementDuration));
			moveSequence.Insert(movementDuration + prepareMovementDuration, DOTween.To(() => circleSprite.color, (c) => circleSprite.color = c,
				new Color(1, 1, 1, 1), prepareMovementDuration).SetOptions(true));

			moveSequence.OnComplete(() => {
				// The model is updated before the view attaches. Clearing the destination makes
				// IsMoving false, so Update follows the new system before OnMoveEnded fires.
				Player.FinalizeMovementTo(destinationSystemViz.SystemModel);
				playerSystemViz = destinationSystemViz;
				destinationSystemViz = null;
				if (OnMoveEnded != null) {
					OnMoveEnded();
				}
			});

			return moveSequence;
		}

		public void AttachTo(NavigationSystemViz _playerSystemViz) {
			playerSystemViz = _playerSystemViz;
		}

		private void OnDestroy() {
			CleanMoveSequence();
		}
	}

}
