/*
 * Drives an expedition ground view in which a textured mesh and a UI layer scroll, so that a
 * followed marker appears to travel across terrain. SetMarkerPosition tweens the followed marker
 * to a new anchor position and stores the new progress. Every Update, in edit mode as well,
 * compares the marker's position with the point interpolated between the two anchor bounds at that
 * progress, and shifts the displacement texture offset and the UI layer by the gap. While playing,
 * the transform also spins slowly unless StopRotation is set. Hide shrinks the mesh and flattens
 * its displacement in one sequence.
 */
using UnityEngine;
using DG.Tweening;
using CryingSuns.Tools;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns {
    [ExecuteInEditMode]
    public class ExpeditionGround : MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private float groundUISpeedFactor = 1;
        [SerializeField]
        private float groundTextureSpeedFactor = 0.1f;
        [SerializeField]
        private float idleRotationSpeed = 1;

        [Header("Showing Timings")]
        [SerializeField]
        private float showingScaleDuration = 2;
        [SerializeField]
        private float showingDisplacementDuration = 1.5f;
#pragma warning restore 0649

        public UnityAction OnMoveEnded;
#pragma warning disable 0649
        [SerializeField]
        //Displacement UI element. Contains the whole hierarchy for the displacement displayed on screen
        private RectTransform movableGroundUI;

        [SerializeField]
        //The renderer that we'll move across the terrain
        private MeshRenderer groundRenderer;
        public MeshRenderer GroundRenderer { get { return this.groundRenderer; } }

        [SerializeField]
        //The UIElement anchor we'll follow when moving the ground. Follow current target (only used for refreshing position)
        private RectTransform itemToFollow;
        public RectTransform ItemToFollow { get { return this.itemToFollow; } }

        [SerializeField]
        //The UIElement we'll move directly to. Follow the target destination
        private RectTransform destItemToFollow;
        public RectTransform DestItemToFollow { get { return this.destItemToFollow; } }
        
        [SerializeField]
        //Bounds when the ground is at 0%
        private RectTransform anchorPositionInit;
        
        [SerializeField]
        //Bounds when the ground is at 100%
        private RectTransform anchorPositionFinal;

        [SerializeField]
        [Range(0, 1)]
        //the displacement represented in the ground
        private float progressPercent;
#pragma warning restore 0649
        //Tween of the start/end animations
        private Sequence appearingDisapearingSequence;
        //true if Init() was called at least once
        private bool isInitialized = false;

        #region editor useful stuff

        //true when hiding/showing, prevent idle rotation movement to disturb the hiding anim
        public bool StopRotation { get; set; }

        private bool isShowing = false;

        #endregion

        private void EnsureInit() {
            if (!this.isInitialized) {
                this.isInitialized = true;
            }
        }

        /// <summary>
        /// Progress is stored at once, but itemToFollow only reaches _pos when the tween ends. The
        /// per-frame gap in UpdatePosition is therefore what scrolls the ground during the move.
        /// OnMoveEnded fires when the tween completes.
        /// </summary>
        public void SetMarkerPosition(Vector3 _pos, float _percent, float _duration = 0) {
            //Setting to 0 while it transitions (so its hidden)
            this.destItemToFollow.GetComponent<Image>().color = Color.white.EWithAlpha(0);
            itemToFollow
                .DOAnchorPos(_pos, _duration)
                .OnComplete(() => {
                    if (this.OnMoveEnded != null) {
                        this.OnMoveEnded();
                    }
                });
            this.destItemToFollow.anchoredPosition = _pos;
            this.progressPercent = _percent;

        }

        private Vector3 GetTargetPositionFromGroundUI() {
            // Expresses the marker in the space of movableGroundUI's parent, the same space as
            // movableGroundUI.localPosition, so the gap can be subtracted from it directly.
            return movableGroundUI.parent.InverseTransformPoint(this.itemToFollow.position);
        }

        private Vector3 GetExpectedTargetPosition() {
            // progressPercent 0 gives the init anchor, 1 gives the final anchor, and 0.5 the
            // midpoint.
            return Vector3.Lerp(this.anchorPositionInit.localPosition, this.anchorPositionFinal.localPosition, this.progressPercent);
        }

        [ContextMenu("UpdatePosition")]
        private void UpdatePosition() {
            var posFromUI = GetTargetPositionFromGroundUI();
            var posFromLerp = GetExpectedTargetPosition();
            if (posFromUI != posFromLerp) {
                Vector3 posDiff = posFromUI - posFromLerp;
                posDiff.z = 0;
                var matDisplacement = this.groundRenderer.material.GetVector("_DispTex_ST");
                // The z and w of an _ST vector are the texture offset, and y is negated before
                // scaling. Example: a gap of (10, -4) with factor 0.1 subtracts (1, 0.4) from the
                // offset, while the UI layer moves by (-10, 4) at factor 1.
                matDisplacement -= new Vector4(0, 0, posDiff.x, -posDiff.y) * groundTextureSpeedFactor;
                this.groundRenderer.material.SetVector("_DispTex_ST", matDisplacement);
                this.movableGroundUI.localPosition -= posDiff * groundUISpeedFactor;
            }
        }

        private void Update() {
            this.UpdatePosition();
            if (!isShowing && Application.isPlaying && !this.StopRotation) {
                // The z rotation is scaled by deltaTime, so idleRotationSpeed is in degrees per
                // second: a value of 1 turns one degree per second at any frame rate.
                this.transform.localRotation *= Quaternion.Euler(new Vector3(0, 0, idleRotationSpeed * Time.deltaTime));
            }
        }

        public void ClearAppearingSequence() {
            // Kills the sequence only if it is still live, and clears the reference either way so
            // a later Hide starts fresh.
            if (appearingDisapearingSequence != null && appearingDisapearingSequence.IsActive()) {
                appearingDisapearingSequence.Kill();
            }
            appearingDisapearingSequence = null;
        }

        public void Hide(UnityAction _cb = null) {
            this.ClearAppearingSequence();
            // Both tweens start at time 0, so the sequence ends with the longer one, at 2 s with
            // the default timings. Only then is isShowing cleared and _cb invoked.
            appearingDisapearingSequence = DOTween.Sequence()
                .Insert(0, this.groundRenderer.transform.DOScale(0f, showingScaleDuration))
                .Insert(0, this.groundRenderer.material.DOFloat(0f, "_Displacement", showingDisplacementDuration))
                .OnComplete(() => {
                    this.isShowing = false;
                    if (_cb != null) {
                        _cb();
                    }
                });
            // The destination marker disappears immediately, not when the animation ends.
            this.destItemToFollow.gameObject.SetActive(false);
        }
    }
}
