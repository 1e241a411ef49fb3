/*
 * Draws a projectile: it either follows a real Projectile set by Init or flies a path of its own
 * set by FakeInit. Init subscribes to the real projectile's remove, impact and hit events; those
 * callbacks spawn hit effects, trigger audio, and on removal start dying and destroy the object.
 * Each frame, Update copies the real position, or moves the fake one toward a jittered target
 * until SetDying. Dying either flags removal at once when the shot was to hit, or fades the
 * sprites first. Once flagged, Update waits for the spawned hit effect to disappear, then
 * deactivates the object, destroying it when there is no source.
 */
using DG.Tweening;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using CryingSuns.Rendering;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;

namespace CryingSuns.Fight
{
    /// <summary>
    /// One viz for each 'real' projectile
    /// </summary>
    public class ProjectileViz : MonoBehaviour, ITeamed, IDefinitionSubItem, IWithPosition
    {
        public event UnityAction<ProjectileViz> OnProjectileDestruction;

        /// <summary>
        /// Seconds taken to fade sprites to transparent when a projectile misses.
        /// </summary>
        public const float FADE_OUT_DURATION = 0.5f;

        public Projectile Projectile { get; private set; }
        
        [SerializeField] private List<SpriteRenderer> spritesToColor = null;
        [SerializeField] private List<SpriteRenderer> spritesToFade = null;
        [SerializeField] private GameObject initEffect = null;
        [SerializeField] private GameObject hitEffect = null;
        [SerializeField] private FakeLight fakeLightToColor = null;
        /// <summary>
        /// When set, hit effects spawn unrotated instead of copying this object's rotation.
        /// </summary>
        [SerializeField] public bool forceIdentityOrientation;
        /// <summary>
        /// Chooses a full 3D look rotation over a rotation that keeps forward on the Z axis.
        /// </summary>
        [SerializeField] public bool use3DLookat;

        private Team team;
        public Team Team { get { return team; } }

        private Vector3 position;
        public Vector3 Position {
            get { return position; }
            // Also moves the transform to the world position that FightController maps from the
            // fight-space position.
            private set {
                // no position bijection for projectile at spatial resolution near unity
                position = value;
                transform.position = FightController.GetWorldPosition(position);
            }
        }

        /// <summary>
        /// True only for visuals started through FakeInit, since Init always assigns a Projectile.
        /// </summary>
        public bool IsFake { get { return Projectile == null; } }

        /// <summary>
        /// Last frame's position; while dying it gives the direction in which the visual keeps
        /// drifting.
        /// </summary>
        private Vector3 previousPosition;
        private IWithPosition source;
        private Vector3 fakeSourcePosition;
        private Vector3 fakeTargetPosition;
        public float DistanceToFakeTarget { get { return Vector3.Distance(Position, fakeTargetPosition); } }
        
        /// <summary>
        /// Decides between immediate death and a fade-out in SetDying; Init always sets it to true.
        /// </summary>
        private bool willHit;
        private bool isDying;
        private bool isDeadAndWaitingForRemoval;
        /// <summary>
        /// Units per second for fake flight and for the dying drift.
        /// </summary>
        private float fakeSpeed;
        private Sequence dyingTween;
        /// <summary>
        /// Update holds off removal until this effect has been destroyed.
        /// </summary>
        private GameObject instantiatedHitEffect;

        /// <summary>
        /// These subscriptions are undone in OnDestroy.
        /// </summary>
        public void Init( Projectile _projectile ) {
            Projectile = _projectile;
            source = _projectile.Source;

            Projectile.OnRemove += OnRealProjectileDiedCb;
            Projectile.OnImpact += OnRealProjectileImpactCb;
            Projectile.OnHit += OnRealProjectileHitCb;
            Position = Projectile.Position;
            team = _projectile.Team;
            willHit = true;
            RefreshColor();
            if ( initEffect != null ) initEffect.SetActive(true);
            IWithPosition target = Projectile.Target;
            Assert.IsNotNull(target, "Projectile should always have a target at init");
            if ( target != null) LookAtDestination(target.Position);
            isDying = false;
        }

        /// <summary>
        /// Each axis offset is 2·s·f(r) − s, with s = 0.05 on a hit and 0.2 on a miss and r random;
        /// for example f(r) = 0.5 gives 0 and f(r) = 1 gives s, so misses scatter wider.
        /// </summary>
        public void FakeInit(IWithPosition _source, IWithPosition _target, float _speed, bool _hit, Team _team ) {
            willHit = _hit;
            source = _source;
            fakeSourcePosition = _source.Position;
            float hitSpreadFactor = 0.2f;
            if ( _hit ) hitSpreadFactor = 0.05f;
            float targetDeltaFactorX = (2f * hitSpreadFactor * Bijector.DoubleOddPolynomialSeat( Random.value ) - hitSpreadFactor);
            float targetDeltaFactorY = (2f * hitSpreadFactor * Bijector.DoubleOddPolynomialSeat( Random.value ) - hitSpreadFactor);
            float targetDeltaFactorZ = (2f * hitSpreadFactor * Bijector.DoubleOddPolynomialSeat( Random.value ) - hitSpreadFactor);
            fakeTargetPosition = _target.Position + new Vector3(targetDeltaFactorX, targetDeltaFactorY, targetDeltaFactorZ);
            fakeSpeed = _speed;
            Position = fakeSourcePosition;
            team = _team;
            RefreshColor();
            LookAtDestination(fakeTargetPosition);
            isDying = false;
        }

        /// <summary>
        /// Needs team assigned first, which is why both init paths set it before calling.
        /// </summary>
        private void RefreshColor() {
            foreach ( SpriteRenderer sprite in spritesToColor ) {
                sprite.color = team.GetTeamColor();
            }
            if ( fakeLightToColor != null ) fakeLightToColor.color = team.GetTeamColor();
        }

        /// <summary>
        /// Killing without completing keeps the fade's OnComplete from calling Die.
        /// </summary>
        private void CleanDyingTween() {
            if ( dyingTween != null && dyingTween.IsActive() ) dyingTween.Kill(false);
            dyingTween = null;
        }

        /// <summary>
        /// Unsubscribing stops the real projectile from calling back into a destroyed visual.
        /// </summary>
        private void OnDestroy() {
            CleanDyingTween();
            if ( Projectile != null ) {
                Projectile.OnRemove -= OnRealProjectileDiedCb;
                Projectile.OnImpact -= OnRealProjectileImpactCb;
                Projectile.OnHit -= OnRealProjectileHitCb;
            }
            if ( OnProjectileDestruction != null ) OnProjectileDestruction(this);
        }

        private void OnRealProjectileDiedCb( IRemovableUpdatable _projectile ) {
            SetDying();
            Destroy(gameObject);
        }

        /// <summary>
        /// Fake or unit-only projectiles place the effect at this visual; cell-impact projectiles
        /// place it at the reported cell's world position.
        /// </summary>
        private void CreateHit( Vector3 _position) {
            if ( hitEffect != null ) {
                Quaternion rotation = forceIdentityOrientation ? Quaternion.identity : transform.rotation;
                if ( IsFake || Projectile.Data.damageUnitOnly ) {
                    instantiatedHitEffect = Instantiate(hitEffect, transform.position, rotation, transform.parent);
                } else {
                    instantiatedHitEffect = Instantiate(hitEffect, FightController.GetWorldPosition(_position), rotation, transform.parent);
                }
            }
        }

        /// <summary>
        /// Only single-visual or unit-only projectiles show their hit here; the others show one hit
        /// per cell through the hit callback. Direct weapon shots trigger the weapon's impact
        /// audio, while chain links on HcoChain weapons trigger the chain-reaction sound. A
        /// projectile fired by the squadron definition named here uses the impact audio of the
        /// fixed weapon definition instead.
        /// </summary>
        private void OnRealProjectileImpactCb( Projectile _projectile, Vector3 _position ) {
            if ( _projectile.Data.oneCentralVizOnly || _projectile.Data.damageUnitOnly ) {
                CreateHit(_position);
            }
            if ( _projectile.WeaponOrigin != null && _projectile.WeaponOrigin.DeployableWeapon != null && ! (_projectile.Source is Projectile) ) WwiseEventLinks.TriggerContextualLink(_projectile.WeaponOrigin.DeployableWeapon.GetDefinition(), "weapon_impact");
            else if ( _projectile.WeaponOrigin != null && _projectile.WeaponOrigin.DeployableWeapon != null && _projectile.Source is Projectile && _projectile.Data.propagationType == ProjectilePropagationType.HcoChain) WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Wea_Cannon_ChainReaction_Impact);
            else if ( _projectile.Source != null && _projectile.Source is HcoSquadron && (_projectile.Source as HcoSquadron).Definition.Id == "cruiser-mk4-superLongRange" ) {
                BattleshipWeaponDefinition myWeapon = GameConfig.GetDefinition<BattleshipWeaponDefinition>(DatabaseType.BattleshipWeapons, "basic-3");
                WwiseEventLinks.TriggerContextualLink(myWeapon, "weapon_impact");
            }
        }

        /// <summary>
        /// A per-cell hit is shown when something was damaged or field damage is allowed.
        /// </summary>
        private void OnRealProjectileHitCb(Projectile _projectile, Vector3 _position, bool _damagedSomething) {
            if ( !_projectile.Data.oneCentralVizOnly && ( _damagedSomething || !_projectile.Data.noFieldDamage )) {
                CreateHit(_position);
            }
        }

        /// <summary>
        /// On a hit the visual is flagged at once, and fake shots also play an explosion. On a miss
        /// all fade sprites lose alpha in parallel over 0.5 s before it is flagged. Meanwhile
        /// Update keeps it drifting along its last direction.
        /// </summary>
        public void SetDying() {
            isDying = true;
            if ( willHit ) {
                Die();
                if ( IsFake ) {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Sfx_Fight_Explosion);
                }
            } else {
                CleanDyingTween();
                dyingTween = DOTween.Sequence();
                foreach ( SpriteRenderer _sprite in spritesToFade ) {
                    Color c = _sprite.color;
                    c.a = 0f;
                    dyingTween.Insert(0f, _sprite.DOColor(c, FADE_OUT_DURATION));
                }
                dyingTween.OnComplete(delegate {
                    Die();
                });
            }
        }

        public void Die() {
            isDeadAndWaitingForRemoval = true;
        }

        /// <summary>
        /// Objects without a source are destroyed; those with one are only deactivated.
        /// </summary>
        private void Remove() {
            if ( source == null ) {
                ResetForReuse();
                Destroy(gameObject);
            } else {
                ResetForReuse();
            }
        }

        public void ResetForReuse() {
            isDeadAndWaitingForRemoval = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The 2D variant turns the object's up axis toward the destination while forward stays on
        /// Z.
        /// </summary>
        private void LookAtDestination(Vector3 _destination) {
            Quaternion lookAtRotation = Quaternion.identity;
            if (use3DLookat) {
                lookAtRotation = Quaternion.LookRotation(_destination - Position);
            } else {
                lookAtRotation = Quaternion.LookRotation(Vector3.forward, _destination - Position);
            }
            transform.localRotation = lookAtRotation;
        }

        private void Update() {
            // The object is removed only once its spawned hit effect is gone.
            if ( isDeadAndWaitingForRemoval ) {
                if ( instantiatedHitEffect == null ) Remove();
            }
            else {
                if ( isDying ) {
                    // previousPosition is not updated while dying, and each step follows the same
                    // line, so the drift direction stays constant.
                    Vector3 dir = (Position - previousPosition).normalized;
                    Position += dir * fakeSpeed * Time.deltaTime;
                    LookAtDestination(Position + dir);
                } else if ( IsFake ) {
                    previousPosition = Position;
                    Position = Vector3.MoveTowards(Position, fakeTargetPosition, Time.deltaTime * fakeSpeed);
                    // Reaching within 0.0001 of the jittered target starts dying.
                    if ( Vector3.Distance(Position, fakeTargetPosition) <= 0.0001f ) SetDying();
                    else LookAtDestination(fakeTargetPosition);
                } else {
                    previousPosition = Position;
                    Position = Projectile.Position;
                    // Projectile.Target must be non-null here.
                    LookAtDestination(Projectile.Target.Position);                    
                }
            }
        }
    }
}
