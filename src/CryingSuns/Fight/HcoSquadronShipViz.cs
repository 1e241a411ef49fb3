/*
 * Animates one ship of a squadron on the battlefield and controls how it looks. Each frame, Update
 * refreshes the team colour and stealth alpha. Unless the squadron is being repelled, Update then
 * runs cosmetic burst fire, picks a target point and heading, rebuilds a Bezier path when that
 * target changes, moves the ship along the path with a speed ramp, and turns the turret. Init must
 * run before Update, because almost every step reads Squadron through squadronViz. DestroyShip
 * hands the transform to a DOTween sequence that glides the ship, fades it and then destroys the
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using DG.Tweening;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Rendering;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Unity adds a TrailRenderer to this object when one is missing, but the code uses the
    /// serialized trailRenderer field and null-checks it at every use.
    /// </summary>
    [RequireComponent(typeof(TrailRenderer))]
    public class HcoSquadronShipViz : MonoBehaviour, IDefinitionSubItem, IWithPosition, PlayerStatus.ITeamed
    {
        /// <summary>
        /// Distance below which ShouldStabilize may take over from the Bezier movement; Stabilize
        /// moves and turns at twice the two drifting speeds below.
        /// </summary>
        [SerializeField] private float maxDriftingAmount = 0.1f;
        [SerializeField] private float driftingDisplacementSpeed = 0.1f;
        [SerializeField] private float driftingRotationSpeed = 50f;
        /// <summary>
        /// startingSpeedPerSec is the speed the ship returns to whenever it shows no movement;
        /// accelerationPerSec is added each second while it moves; maxMovementSpeedFactor raises
        /// the speed cap when the squadron has no target.
        /// </summary>
        [SerializeField] private float startingSpeedPerSec = 0.02f;
        [SerializeField] private float accelerationPerSec = 1.5f;
        [SerializeField] private float maxMovementSpeedFactor = 2.7f;
        /// <summary>
        /// Optional; when null, Rotation reads and writes this object's own local rotation.
        /// </summary>
        [SerializeField] private Transform objectToRotate;
        /// <summary>
        /// The turret turns only when this is set; see UpdateTurretOrientation.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("rangedTurretTransform")] private Transform rotativeTurretTransform;
        [SerializeField] private Transform rangedProjectileAnchor;
        [SerializeField] private Transform cacProjectileAnchor;
        [SerializeField] private HcoSquadronViz squadronViz;
        [SerializeField] private TrailRenderer trailRenderer;
        /// <summary>
        /// Holds the trail width set in the inspector, read once in Init, so that Update can
        /// restore it after shrinking it toward zero.
        /// </summary>
        private float trailWidthMultiplier;
        /// <summary>
        /// Offset of this ship from the squadron centre; a formation or skirmish orientation
        /// rotates it before it is added to a position.
        /// </summary>
        private Vector3 formationOffset;
        private SquadronFormationType formationType;

        public HcoSquadronViz SquadronViz => squadronViz;
        public HcoSquadronShipVizState state { get; private set; }
        public HcoSquadron Squadron => squadronViz.Squadron;
        public Transform CacProjectileAnchor => cacProjectileAnchor;
        /// <summary>
        /// Every heading calculation reads and writes this value, so the sprite child can turn
        /// without turning the root transform.
        /// </summary>
        Quaternion Rotation
        {
            get
            {
                return objectToRotate != null ? objectToRotate.localRotation : transform.localRotation;
            }
            set
            {
                if (objectToRotate != null)
                {
                    objectToRotate.localRotation = value;
                }
                else
                {
                    transform.localRotation = value;
                }
            }
        }

        /// <summary>
        /// UpdateTargetForFormation and UpdateTargetForSkirmish save the old target here before
        /// they overwrite it.
        /// </summary>
        public Vector3 PreviousTargetPosition { get; private set; }
        public Vector3 TargetPosition { get; private set; }
        public Quaternion TargetOrientation { get; private set; }
        /// <summary>
        /// showMoveFeedback is true while the ship is visibly travelling; it drives the speed ramp
        /// and the trail width. hasDelayedMovement records that a start delay was already rolled
        /// for the current move, so the delay is not rolled again every frame.
        /// </summary>
        private bool showMoveFeedback;
        private bool hasDelayedMovement;
        /// <summary>
        /// UpdateBezier rebuilds this path only when TargetPosition no longer matches its end
        /// point.
        /// </summary>
        private Bezier bezierPath;
        public Bezier BezierPath => bezierPath;
        private Vector3 position;
        /// <summary>
        /// Position is in fight coordinates. The setter converts it with
        /// FightController.GetWorldPosition, so assigning the property keeps the transform in sync.
        /// </summary>
        public Vector3 Position
        {
            get => position;
            private set
            {
                position = value;
                transform.position = FightController.GetWorldPosition(position);
            }
        }
        /// <summary>
        /// Position before the latest step; it gives the direction of motion for heading and for
        /// the destruction glide.
        /// </summary>
        private Vector3 previousPosition;
        /// <summary>
        /// Each non-skirmish move waits a random time in [0, startDelayMax) before it starts, and
        /// startDelay counts that time down.
        /// </summary>
        [SerializeField] private float startDelayMax;
        private float startDelay;
        [SerializeField] private SpriteColorReplacement[] spriteLayers;
        [SerializeField] private ShipVizDestructionParams destructionParams;
        [SerializeField] private GameObject destructionEffects;
        /// <summary>
        /// Searches the children on every access; nothing caches the result.
        /// </summary>
        private SquadronSpriteChanger[] SquadronsSprites => GetComponentsInChildren<SquadronSpriteChanger>();
        /// <summary>
        /// Finds the first collider in the children, inactive ones included, and caches it in
        /// shipCollider.
        /// </summary>
        private Collider ShipCollider
        {
            get
            {
                if (shipCollider == null)
                {
                    shipCollider = GetComponentInChildren<Collider>(true);
                }
                return shipCollider;
            }
        }
        /// <summary>
        /// Distance per second along the current Bezier path; TryMovingTowardTarget recomputes it
        /// every frame.
        /// </summary>
        public float speedPerSec;
        /// <summary>
        /// Arc distance already covered on the current path; it goes back to zero whenever the path
        /// is rebuilt.
        /// </summary>
        private float bezierAmountAlreadyMoved;
        public float DelayBetweenShot => Squadron.Definition.SkirmishFireCosmetics.delayBetweenShot;
        public int ShotByFire => Squadron.Definition.SkirmishFireCosmetics.shotByFire;

        [Header("Materials")]
        [SerializeField] private Material opaqueMaterial;
        [SerializeField] private Material transparentMaterial;

        public PlayerStatus.Team Team => Squadron.Team;
        public bool IsActiveOnBattlefield => isActiveOnBattlefield;

        /// <summary>
        /// Pool of fake-fire projectiles. They are created under this ship's parent, not under the
        /// ship, so OnDestroy destroys them explicitly.
        /// </summary>
        private List<ProjectileViz> skirmishProjectiles = new List<ProjectileViz>();

        private Collider shipCollider;
        /// <summary>
        /// fireTimer uses -1 to mean "left skirmish; roll a new phase on re-entry". fireCounter
        /// counts the shots fired in the current burst.
        /// </summary>
        private float fireTimer = 0;
        private int fireCounter = 0;
        private float fireDelay = 0;
        private bool isActiveOnBattlefield = false;
        private Sequence dyingTween;
        /// <summary>
        /// Init sets this to -1, so the first RefreshStealthFeedback always sees a change and
        /// starts a fade.
        /// </summary>
        private float shipAlpha;

        /// <summary>
        /// Must be called before the first Update. Position and TargetPosition start equal so the
        /// ship begins at rest, and UpdateTarget may then move the target at once. When the
        /// squadron has a base ranged weapon, the weapon's projectile source is bound to the ranged
        /// anchor.
        /// </summary>
        public virtual void Init(HcoSquadronViz _squadronViz, Vector3 _offset, SquadronFormationType _formationType)
        {
            shipAlpha = -1f;
            squadronViz = _squadronViz;
            formationOffset = _offset;
            formationType = _formationType;
            Squadron.OnTeleported += OnTeleportedCb;
            Position = squadronViz.Position + formationOffset;
            TargetPosition = Position;
            isActiveOnBattlefield = true;
            UpdateTarget();

            if (Squadron.HasBaseRangedWeapon())
            {
                if (rangedProjectileAnchor != null)
                {
                    Squadron.RangedWeapon.source = new PositionTransform(rangedProjectileAnchor);
                }
                else
                {
                    Assert.IsTrue(false, "Squadron with ranged must have a ranged projectile anchor");
                }
            }
            if (destructionEffects != null)
            {
                destructionEffects.SetActive(false);
            }

            if (trailRenderer != null)
            {
                trailWidthMultiplier = trailRenderer.widthMultiplier;
            }

            fireDelay = Squadron.Definition.SkirmishFireCosmetics.RealFireDelay;
            // Staggers the first shot between ships. For example, with fireDelay 2 the timer
            // starts in [-1, 1], so the first shot comes 1 to 3 seconds into a skirmish.
            fireTimer = UnityEngine.Random.Range(-fireDelay * 0.5f, fireDelay * 0.5f);

            RefreshSquadronColor();
            RefreshStealthFeedback();
        }

        /// <summary>
        /// Kill(false) stops the sequence without completing it, so the OnComplete in GlideAndFade
        /// that destroys the ship does not run.
        /// </summary>
        public void CleanDyingTween()
        {
            if (dyingTween != null && dyingTween.IsActive())
            {
                dyingTween.Kill(false);
            }
            dyingTween = null;
        }

        /// <summary>
        /// Stops both sequences so no tween touches renderers or transforms that are being
        /// destroyed, then destroys the pooled projectiles, because they live beside the ship
        /// rather than under it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            CleanAlphaTween();
            CleanDyingTween();

            if (Squadron != null)
            {
                Squadron.OnRemove -= OnRemoveCb;
                Squadron.OnTeleported -= OnTeleportedCb;
            }
            foreach (var proj in skirmishProjectiles)
            {
                if (proj != null)
                {
                    Destroy(proj.gameObject);
                }
            }
        }

        /// <summary>
        /// Written at the end of each active Update as Position minus the squadron position, so
        /// teleports and repelling keep the ship's place in the formation.
        /// </summary>
        private Vector3 lastOffsetFromHcoSquadronViz;
        /// <summary>
        /// Snaps the ship to the squadron's new position plus its last offset. The target is set to
        /// the new position, so the ship does not travel back along a path toward the old spot.
        /// </summary>
        private void OnTeleportedCb(HexCellObject _hco, Vector3 _previousPosition)
        {
            Position = Squadron.Position + lastOffsetFromHcoSquadronViz;
            TargetPosition = Position;
            TargetOrientation = transform.localRotation;
        }

        /// <summary>
        /// Runs every frame. A deactivated squadron uses the team colour darkened by half. The
        /// trail fades from that colour to fully transparent, and each sprite layer maps black to
        /// the team colour.
        /// </summary>
        private void RefreshSquadronColor()
        {
            Color squadronColor = PlayerStatus.TeamExtensions.GetTeamColor(Squadron.Team);
            if (Squadron.IsDeactivated)
            {
                squadronColor = squadronColor.EDarken(0.5f);
            }
            if (trailRenderer != null)
            {
                trailRenderer.startColor = squadronColor;
                trailRenderer.endColor = squadronColor.EWithAlpha(0f);
            }
            foreach (var layer in spriteLayers)
            {
                layer.MaxColor = squadronColor;
                layer.MinColor = Color.black;
            }
        }

        private void OnRemoveCb(IRemovableUpdatable _hco)
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Slides straight toward the target instead of following the Bezier path.
        /// </summary>
        private void Stabilize(float _deltaTime)
        {
            previousPosition = Position;
            Position = Vector3.MoveTowards(Position, TargetPosition, 2f * driftingDisplacementSpeed * _deltaTime);
            Rotation = Quaternion.RotateTowards(Rotation, TargetOrientation, 2f * driftingRotationSpeed * _deltaTime);
        }
        /// <summary>
        /// True only when the target is nearby (0 &lt; distance &lt; maxDriftingAmount), the ship's
        /// up vector is more than 60 degrees away from the target direction (dot product below
        /// 0.5), and the squadron is moving. Example: target 0.05 away, maxDriftingAmount 0.1, ship
        /// facing 90 degrees off: the dot product is 0, so the ship stabilizes.
        /// </summary>
        public bool ShouldStabilize()
        {
            float distance = Vector3.Distance(TargetPosition, Position);
            Vector3 pos = (Rotation * Vector3.up).normalized;
            Vector3 target = (TargetPosition - Position).normalized;
            var difPosTarget = Vector3.Dot(pos, target);
            bool isNotInGoodOrientation = difPosTarget < 0.5f;
            return distance > 0f && distance < maxDriftingAmount && isNotInGoodOrientation && Squadron.Speed > 0f;
        }

        /// <summary>
        /// While the squadron still has a path, this stays false even when the ship sits on its
        /// target, so the ship keeps moving.
        /// </summary>
        private bool IsTargetDestinationReached()
        {
            float dist = Vector3.Distance(TargetPosition, Position);
            float epsilon = 0.001f;

            bool isOk = !Squadron.HasAPathToFollow() && dist <= epsilon;
            return isOk;
        }

        /// <summary>
        /// Skirmish placement also needs a Battlefield instance; without one, the ship keeps its
        /// formation slot.
        /// </summary>
        private void UpdateTarget()
        {
            if (Squadron.HasSkirmishTarget() && Battlefield.HasInstance)
            {
                UpdateTargetForSkirmish();
            }
            else
            {
                UpdateTargetForFormation();
            }
        }

        private bool IsTooFar()
        {
            const double distanceThreshold = 0.7;
            float distance = Vector3.Distance(Position, TargetPosition);
            return distance > distanceThreshold;
        }

        /// <summary>
        /// Cosmetic bursts. The timer grows each frame; the first shot fires once the timer passes
        /// fireDelay, and each later shot fires after another DelayBetweenShot. Example: fireDelay
        /// 2, DelayBetweenShot 0.1, ShotByFire 3 gives shots at timer 2, 2.1 and 2.2; then the
        /// timer and counter reset and fireDelay is rolled again. At most one shot fires per frame.
        /// Outside a skirmish, or when the ship is more than 0.7 from its target, the timer is set
        /// to -1 and later rolled again in [0, fireDelay).
        /// </summary>
        private void UpdateFakeFire()
        {
            if (Squadron.HasSkirmishTarget() && Battlefield.HasInstance && fireDelay > 0f && !IsTooFar())
            {
                if (fireTimer == -1)
                {
                    fireTimer = UnityEngine.Random.Range(0f, fireDelay);
                }
                fireTimer += Time.deltaTime;
                if (fireTimer > fireDelay && fireTimer > fireDelay + fireCounter * DelayBetweenShot)
                {
                    IWithPosition chosenTarget = FindRandomTarget();
                    FakeFire(chosenTarget);
                    fireCounter++;
                    if (fireCounter >= ShotByFire)
                    {
                        fireTimer = 0;
                        fireCounter = 0;
                        fireDelay = Squadron.Definition.SkirmishFireCosmetics.RealFireDelay;
                    }
                }
            }
            else
            {
                fireTimer = -1;
            }
        }

        /// <summary>
        /// Aims at a random ship of the engaged squadron (Random.Range with int bounds excludes the
        /// count). It falls back to the engaged object itself when that object is not a squadron or
        /// no ship visuals are found.
        /// </summary>
        private IWithPosition FindRandomTarget()
        {
            IWithPosition chosenTarget = null;

            var targetSquadron = Squadron.EngagedTargetHco as HcoSquadron;
            HcoSquadronViz squadronViz = BattlefieldUI.Instance.GetSquadronVizFromSquadron(targetSquadron);
            if (squadronViz != null && squadronViz.squadronShipVizList != null && squadronViz.squadronShipVizList.Count > 0)
            {
                chosenTarget = squadronViz.squadronShipVizList[UnityEngine.Random.Range(0, squadronViz.squadronShipVizList.Count)];
            }
            else
            {
                chosenTarget = Squadron.EngagedTargetHco;
            }
            return chosenTarget;
        }

        /// <summary>
        /// Reuses the first inactive pooled projectile, or creates a new one and adds it to the
        /// pool.
        /// </summary>
        private void FakeFire(IWithPosition _choosenTarget)
        {
            ProjectileViz projectileViz = null;
            foreach (var proj in skirmishProjectiles)
            {
                if (proj.gameObject.activeSelf == false)
                {
                    projectileViz = proj;
                    projectileViz.gameObject.SetActive(true);
                    break;
                }
            }
            if (projectileViz == null)
            {
                projectileViz = Instantiate(Squadron.SkirmishWeapon.projectileData.projectilePrefab, transform.position, Quaternion.identity, transform.parent);
                skirmishProjectiles.Add(projectileViz);
            }

            // Divides the squadron's real fire rate by the total cosmetic fire rate of all its
            // ships. Example: real rate 1, cosmetic rate 2, 4 ships gives 1 / 8 = 0.125, which the
            // doesHit roll below compares against.
            float chanceToHit = Squadron.SkirmishWeapon.FireBySecond / (Squadron.Definition.SkirmishFireCosmetics.FireBySeconds * squadronViz.squadronShipVizList.Count);

            // Uses the close-combat anchor as the muzzle when it is set; otherwise the ship
            // itself.
            IWithPosition source = cacProjectileAnchor != null ? new PositionTransform(cacProjectileAnchor) : this;
            bool doesHit = UnityEngine.Random.value > chanceToHit;
            projectileViz.FakeInit(source, _choosenTarget, Squadron.Definition.SkirmishFireCosmetics.projectileSpeed, doesHit, Squadron.Team);

            string weaponSoundKey = "skirmishWeapon";
            WwiseEventLinks.TriggerContextualLink(Squadron.Definition, weaponSoundKey);
        }

        /// <summary>
        /// While the squadron follows a path, the slot follows the squadron's logical position and
        /// orientation; otherwise it follows the squadron visual's transform. Example: offset (0.2,
        /// 0, 0) with a 90-degree turn about z puts the target at the centre plus (0, 0.2, 0).
        /// </summary>
        private void UpdateTargetForFormation()
        {
            PreviousTargetPosition = TargetPosition;
            if (Squadron.HasAPathToFollow())
            {
                TargetOrientation = Squadron.Orientation;
                TargetPosition = TargetOrientation * formationOffset + Squadron.Position;
            }
            else
            {
                TargetPosition = squadronViz.transform.localRotation * formationOffset + squadronViz.Position;
            }
        }

        /// <summary>
        /// Line formation faces the enemy with rotated offsets. Circle formation stacks every ship
        /// on the squadron centre, facing 90 degrees away from the enemy direction. Any other
        /// formation picks a new random point only after the previous one has been reached.
        /// </summary>
        private void UpdateTargetForSkirmish()
        {
            PreviousTargetPosition = TargetPosition;
            if (formationType == SquadronFormationType.line)
            {
                Vector3 towardEnemy = (Squadron.EngagedTargetHco.Position - Squadron.Position).normalized;
                TargetOrientation = Quaternion.LookRotation(Vector3.forward, towardEnemy);
                TargetPosition = Squadron.Position + TargetOrientation * formationOffset;
                TargetOrientation *= Quaternion.Euler(0f, 0f, 22.5f); //Orient ship sprite to 0 rotation
            }
            else if (formationType == SquadronFormationType.circle)
            {
                TargetPosition = Squadron.Position;
                Vector3 towardEnemy = (Squadron.EngagedTargetHco.Position - Squadron.Position).normalized;
                towardEnemy = Vector3.Cross(towardEnemy, Vector3.forward);
                TargetOrientation = Quaternion.LookRotation(Vector3.forward, towardEnemy);
            }
            else
            {
                if (IsTargetDestinationReached()) //Change target to attack
                {
                    var hexCell = Battlefield.Instance.HexGrid.GetCellAt((Vector2)Position);
                    // Ships nearer the enemy's main cell take the enemy cell; the others take
                    // their own squadron's main cell.
                    var distFromMainCell = Vector3.Distance(Position, Squadron.MainCell.Position);
                    var distFromEngagedTargetMainCell = Vector3.Distance(Position, Squadron.EngagedTargetHco.MainCell.Position);
                    if (distFromMainCell > distFromEngagedTargetMainCell)
                    {
                        hexCell = Squadron.EngagedTargetHco.MainCell;
                    }
                    else
                    {
                        hexCell = Squadron.MainCell;
                    }
                    HexCell engagedCell;
                    float width = 1f;
                    float height = 1f;
                    // Chooses a point two thirds of the way from the own cell to the enemy cell,
                    // shifted at random along a perpendicular. Example: own cell (0,0), enemy
                    // (3,0): middle is (2,0), the perpendicular is (0,-1), and the target lies
                    // between (2,1) and (2,-1).
                    if (hexCell == Squadron.MainCell)
                    {
                        engagedCell = Squadron.EngagedTargetHco.MainCell;
                        var posA = Squadron.MainCell.Position;
                        var posB = engagedCell.Position;
                        var middle = posA + posB * 2;
                        middle /= 3f;
                        var towardsAAndB = (middle - posA);
                        var perpendicular = Vector3.Cross(towardsAAndB, Vector3.forward) * (width / 2f);
                        TargetPosition = middle - perpendicular + perpendicular * 2.0f * UnityEngine.Random.value;
                    }
                    else
                    {
                        // Ships at the enemy cell pick a random point in a 1 by 1 square around
                        // their own squadron's main cell.
                        engagedCell = Squadron.MainCell;

                        float x = UnityEngine.Random.Range(0f, width) - width / 2f;
                        float y = UnityEngine.Random.Range(0f, height) - height / 2f;
                        Vector2 inSeed2d = new Vector2(x, y);
                        TargetPosition = engagedCell.Position + (Vector3)inSeed2d;
                    }

                    // Faces across the line from the squadron centre to the new point, with a
                    // random choice of side.
                    Vector2 cross = Vector3.Cross((TargetPosition - Squadron.Position).normalized, Vector3.forward);
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        cross *= -1f;
                    }
                    TargetOrientation = Quaternion.LookRotation(Vector3.forward, cross);
                }
                
            }
        }

        /// <summary>
        /// The first control point extends along the current heading and the second sits behind the
        /// target along the target heading, so the path leaves the way the ship faces and arrives
        /// facing the target orientation. factor is 0.2 in a skirmish; otherwise it is distance / 3
        /// clamped to [0, 0.4]. Example: distance 0.9 gives 0.3, and 1.5 gives 0.4.
        /// </summary>
        private void UpdateBezier()
        {
            float distance = Vector3.Distance(TargetPosition, Position);
            if (TargetPosition != bezierPath.endPoint)
            {
                float factor;
                if (Squadron.State == HcoState.skirmish)
                {
                    factor = 0.2f;
                }
                else
                {
                    factor = Mathf.Clamp(distance / 3, 0f, 0.4f);
                }
                Vector3 anchor2Direction = TargetOrientation * Vector3.up;
                Vector3 startPoint = Position;
                Vector3 startRotation = Rotation * Vector3.up;
                Vector3 anchor0 = startPoint + startRotation * factor;
                Vector3 anchor1 = TargetPosition - anchor2Direction * factor;
                bezierPath.UpdatePath(startPoint, anchor0, anchor1, TargetPosition);
                bezierAmountAlreadyMoved = 0f;
            }
        }

        /// <summary>
        /// Samples the path at the distance covered so far plus this frame's step.
        /// </summary>
        private void MoveAlongBezier()
        {
            previousPosition = Position;
            float frameDistance = speedPerSec * Time.deltaTime;
            bezierPath.GetPointAtDistance(bezierAmountAlreadyMoved + frameDistance, out Vector3 sample);
            bezierAmountAlreadyMoved += frameDistance;
            Position = sample;
        }

        /// <summary>
        /// First snaps to the real direction of motion, then turns at most 60 degrees per second
        /// toward the target point.
        /// </summary>
        private void OrientFromDisplacement()
        {
            if (Squadron.Speed > 0f)
            {
                var diff = (Position - previousPosition);
                if (diff.sqrMagnitude > 0f)
                {
                    Rotation = Quaternion.LookRotation(Vector3.forward, diff);
                }
            }
            Vector3 distance = TargetPosition - Position;
            if (distance.sqrMagnitude > 0f)
            {
                var lookAtPathRotation = Quaternion.LookRotation(Vector3.forward, distance);
                float headingFactor = 60f;
                Rotation = Quaternion.RotateTowards(Rotation, lookAtPathRotation, headingFactor * Time.deltaTime);
            }
        }

        /// <summary>
        /// Turns up to 360 degrees per second toward the final heading once the ship has arrived.
        /// </summary>
        private void OrientFromTargetOrientation()
        {
            float headingFactor = 360;
            Rotation = Quaternion.RotateTowards(Rotation, TargetOrientation, headingFactor * Time.deltaTime);
        }

        /// <summary>
        /// States are checked in priority order: stabilize, count down the start delay, move along
        /// the path, or turn in place. The speed is then updated based on whether the ship showed
        /// movement.
        /// </summary>
        public void TryMovingTowardTarget()
        {
            float deltaTime = Time.deltaTime;
            if (ShouldStabilize())
            {
                Stabilize(deltaTime);
                showMoveFeedback = Squadron.HasAPathToFollow();
                hasDelayedMovement = false;
                state = HcoSquadronShipVizState.Stabilizing;
            }
            else if (startDelay > 0)
            {
                startDelay -= deltaTime;
                showMoveFeedback = false;
                hasDelayedMovement = true;
                state = HcoSquadronShipVizState.Delayed;
            }
            else if (!IsTargetDestinationReached())
            {
                // On the first frame of a non-skirmish move, this rolls a start delay and does not
                // move. The Delayed branch counts it down, and the ship moves once it runs out,
                // because hasDelayedMovement is still true.
                if (!showMoveFeedback && !hasDelayedMovement && Squadron.State != HcoState.skirmish)
                {
                    startDelay = UnityEngine.Random.value * startDelayMax;
                    showMoveFeedback = false;
                    hasDelayedMovement = true;
                }
                else
                {
                    MoveAlongBezier();
                    OrientFromDisplacement();
                    showMoveFeedback = true;
                }
                state = HcoSquadronShipVizState.Moving;
            }
            else
            {
                OrientFromTargetOrientation();
                showMoveFeedback = false;
                // The flag is cleared only once the squadron has no path, so a brief arrival in
                // the middle of a path does not trigger a new delay.
                if (!Squadron.HasAPathToFollow())
                {
                    hasDelayedMovement = false;
                }

                state = HcoSquadronShipVizState.Orienting;
            }

            // Example for a skirmish: starting speed 0.02 and acceleration 1.5 give 0.47, which a
            // squadron speed of 0.6 caps at 0.3.
            float maxMoveSpeed = Squadron.Speed / 2f;
            if (showMoveFeedback)
            {
                if (Squadron.State == HcoState.skirmish)
                {
                    speedPerSec = startingSpeedPerSec + accelerationPerSec * 0.3f; // No sudden startup when in skirmish
                    speedPerSec = Mathf.Clamp(speedPerSec, 0f, maxMoveSpeed);
                }
                else
                {
                    speedPerSec += accelerationPerSec * deltaTime;
                    //If the squadrons is not moving to something, inertia must be longer (especially when it is looping in circle)
                    if (!Squadron.HasTarget())
                    {
                        // Example: squadron speed 1 gives a cap of 0.5; with no target the cap
                        // becomes 1.35, and if the ship is also more than 0.7 from its target the
                        // cap becomes 4.05.
                        maxMoveSpeed *= maxMovementSpeedFactor;
                    }
                    if (IsTooFar())
                    {
                        speedPerSec = Mathf.Clamp(speedPerSec, 0f, maxMoveSpeed * 3f);
                    }
                    else
                    {
                        speedPerSec = Mathf.Clamp(speedPerSec, 0f, maxMoveSpeed);
                    }
                }
            }
            else
            {
                speedPerSec = startingSpeedPerSec;
            }
        }

        /// <summary>
        /// Runs only while the ship is still active. DestroyShip clears the flag after calling
        /// this, so a second call does not swap sprites again.
        /// </summary>
        private void SwitchToDestroyedShip()
        {
            if (isActiveOnBattlefield)
            {
                foreach (var sprite in SquadronsSprites)
                {
                    sprite.ChangeToDestroyedSprite();
                }
            }
        }

        /// <summary>
        /// Spawns the explosion under the ship's parent and picks one of four variants: unflipped,
        /// flipped on X, flipped on Y, or both.
        /// </summary>
        private void SpawnDestruction()
        {
            SquadronDestructionColor destructionEffect = Instantiate(destructionParams.DestructionPrefab, transform.position, transform.rotation, transform.parent).GetComponent<SquadronDestructionColor>();
            if (destructionEffect != null)
            {
                var destructionSpriteRenderer = destructionEffect.GetComponent<SpriteRenderer>();
                if (destructionSpriteRenderer != null)
                {
                    int randomVariant = Random.Range(0, 4);
                    switch(randomVariant)
                    {
                        case 1:
                            {
                                destructionSpriteRenderer.flipX = true;
                            }
                            break;
                        case 2:
                            {
                                destructionSpriteRenderer.flipY = true;
                            }
                            break;
                        case 3:
                            {
                                destructionSpriteRenderer.flipX = true;
                                destructionSpriteRenderer.flipY = true;
                            }
                            break;
                    }
                }
            }
        }

        private void ActivateDestructionEffects()
        {
            if (destructionEffects != null && UnityEngine.Random.value < destructionParams.DestructionObjectsProbability)
            {
                destructionEffects.SetActive(true);
            }
        }

        /// <summary>
        /// Glides the ship opposite to its last step, or in a random direction when it did not
        /// move, over a random duration. The fade starts after DelayBeforeFade and ends with the
        /// glide. Example: duration 2 and delay 0.5 give a 1.5-second fade from 0.5 s to 2 s. If
        /// the delay is longer than the duration, the fade takes zero time.
        /// </summary>
        private void GlideAndFade()
        {
            float duration = destructionParams.RandomGlideDuration;
            var opositeDirection = (previousPosition - Position).normalized;
            var randomPosVariation = opositeDirection.magnitude < Mathf.Epsilon ? UnityEngine.Random.insideUnitSphere * destructionParams.RandomGlideDistance : opositeDirection * destructionParams.RandomGlideDistance;
            Vector3 randomPosition = FightController.GetWorldPosition(Position + randomPosVariation + Vector3.forward * destructionParams.RandomHeightVariation);

            CleanDyingTween();
            CleanAlphaTween();
            dyingTween = DOTween.Sequence();
            dyingTween
                .Append(transform.DOMove(randomPosition, duration))
                .Insert(0, transform.DORotateQuaternion(FightController.GetWorldRotation(destructionParams.RandomGlideRotation), duration));
            float maxDelay = Mathf.Max(0, duration - destructionParams.DelayBeforeFade);
            dyingTween.Insert(0, CreateSetAlphaSequence(0f, maxDelay, destructionParams.DelayBeforeFade));
            dyingTween
                .OnComplete(() =>
                {
                    Destroy(gameObject);
                });
        }

        /// <summary>
        /// Lets the destruction be triggered from the component's context menu in the Unity editor.
        /// </summary>
        [ContextMenu("Destroy Ship")]
        void ContextMenuDestroyShip()
        {
            DestroyShip();
        }

        /// <summary>
        /// The destroyed sprites must be applied before isActiveOnBattlefield is cleared, because
        /// SwitchToDestroyedShip checks that flag. Clearing the flag also stops Update from moving
        /// the ship, leaving the transform to the dying sequence.
        /// </summary>
        public virtual void DestroyShip()
        {
            if (ShipCollider != null)
            {
                ShipCollider.enabled = false;
            }
            SwitchToDestroyedShip();
            isActiveOnBattlefield = false;
            if (trailRenderer != null)
            {
                trailRenderer.gameObject.SetActive(false);
            }
            foreach (var layer in spriteLayers)
            {
                layer.MinColor = GameConfig.Configuration.ColorsConfiguration.DefaultDeactivated;
                layer.MaxColor = GameConfig.Configuration.ColorsConfiguration.DefaultDeactivated;
            }

            SpawnDestruction();
            ActivateDestructionEffects();
            GlideAndFade();
        }

        /// <summary>
        /// A ranged target takes precedence over a close-combat one. Slerp with t = 4 * deltaTime
        /// closes about 6.7 percent of the angle each frame at 60 fps.
        /// </summary>
        private void UpdateTurretOrientation()
        {
            bool hasEngagedRangeTarget = Squadron.HasRangedTarget();
            bool isEngagedCac = Squadron.HasSkirmishTarget();
            if (rotativeTurretTransform != null && (isEngagedCac || hasEngagedRangeTarget))
            {
                var lookAtTurretRotation = Rotation;
                Vector3 distance;
                if (hasEngagedRangeTarget)
                {
                    distance = Squadron.CurrentRangedTarget.Position - Position;
                }
                else
                {
                    distance = Squadron.EngagedTargetHco.Position - Position;
                }

                lookAtTurretRotation = Quaternion.LookRotation(Vector3.forward, distance);

                rotativeTurretTransform.localRotation = Quaternion.Slerp(
                    rotativeTurretTransform.localRotation,
                    lookAtTurretRotation,
                    4f * Time.deltaTime
                    );
            }
        }

        /// <summary>
        /// Alpha is 1 when the squadron is visible, 0.35 when it is stealthed but shown, and 0
        /// otherwise. A new 0.3-second fade starts only when that value changes.
        /// </summary>
        private void RefreshStealthFeedback()
        {
            bool hideFleet = !Squadron.IsVisible;
            float alpha = 1f;
            if (hideFleet)
            {
                bool stealthedButVisible = SquadronViz.IsStealthedButVisible;
                if (stealthedButVisible)
                {
                    alpha = 0.35f;
                }
                else
                {
                    alpha = 0f;
                }
            }

            if (!Mathf.Approximately(alpha, shipAlpha))
            {
                CleanAlphaTween();
                alphaTween = CreateSetAlphaSequence(alpha, 0.3f);
                shipAlpha = alpha;
            }
        }

        /// <summary>
        /// Tracks only the stealth fade; the destruction fade is nested inside dyingTween.
        /// </summary>
        private Sequence alphaTween;
        private void CleanAlphaTween()
        {
            if (alphaTween != null && alphaTween.IsActive())
            {
                alphaTween.Kill(false);
            }
        }
        /// <summary>
        /// The opaque material is used only at full alpha. The trail is hidden right away for any
        /// other alpha and shown again at the end of a fade to 1. Renderers are enabled up front
        /// unless fading to 0, and disabled by an appended callback that runs after all fades when
        /// the target is 0.
        /// </summary>
        private Sequence CreateSetAlphaSequence(float _alpha, float _fadeDuration, float _delay = 0f)
        {
            Sequence alphaSeq = null;
            alphaSeq = DOTween.Sequence();
            var materialToApply = Mathf.Approximately(_alpha, 1f) ? opaqueMaterial : transparentMaterial;
            var squadronShipVizRenderers = GetComponentsInChildren<SpriteRenderer>();
            if (!Mathf.Approximately(_alpha, 1f) && trailRenderer != null)
            {
                trailRenderer.gameObject.SetActive(false);
            }
            foreach (var renderer in squadronShipVizRenderers)
            {
                if (!Mathf.Approximately(_alpha, 0f))
                {
                    renderer.enabled = true;
                }
                alphaSeq.InsertCallback(_delay, () =>
                {
                    renderer.material = materialToApply;
                });
                alphaSeq.Insert(_delay, renderer.DOFade(_alpha, _fadeDuration));
                alphaSeq.AppendCallback(() =>
                {
                    if (Mathf.Approximately(_alpha, 0f))
                    {
                        renderer.enabled = false;
                    }
                });
            }
            if (trailRenderer != null)
            {
                alphaSeq.AppendCallback(() =>
                {
                    if (Mathf.Approximately(_alpha, 1f))
                    {
                        trailRenderer.gameObject.SetActive(true);
                    }
                });
            }
            return alphaSeq;
        }

        /// <summary>
        /// While repelled, the ship follows the squadron rigidly at its last offset, with its
        /// target cleared, so nothing is left to catch up on afterwards.
        /// </summary>
        private void UpdateFromRepelling()
        {
            showMoveFeedback = false;
            Position = Squadron.Position + lastOffsetFromHcoSquadronViz;
            TargetPosition = Position;
            TargetOrientation = transform.localRotation;
        }

        /// <summary>
        /// state falls back to Idle unless TryMovingTowardTarget sets it. The movement block is
        /// skipped while the game is paused (deltaTime 0).
        /// </summary>
        protected virtual void Update()
        {
            state = HcoSquadronShipVizState.Idle;
            RefreshSquadronColor();
            RefreshStealthFeedback();

            if (isActiveOnBattlefield && UnityEngine.Time.deltaTime > 0)
            {
                if (!Squadron.IsBeingRepelled)
                {
                    UpdateFakeFire();
                    UpdateTarget();
                    UpdateBezier();
                    TryMovingTowardTarget();
                    UpdateTurretOrientation();
                }
                else
                {
                    UpdateFromRepelling();
                }
                
                if (!showMoveFeedback)
                {
                    const float trailFadeDuration = 0.5f;
                    if (trailRenderer != null)
                    {
                        // Shrinks the trail while the ship is not moving. At 60 fps each frame
                        // multiplies the width by about 0.967, leaving roughly 0.36 of it after
                        // half a second.
                        trailRenderer.widthMultiplier *= Mathf.Max(0f, (trailFadeDuration - Time.deltaTime) / trailFadeDuration);
                    }
                }
                else if (trailRenderer != null)
                {
                    trailRenderer.widthMultiplier = trailWidthMultiplier;
                }

                lastOffsetFromHcoSquadronViz = Position - Squadron.Position;
            }
        }
    }
}
