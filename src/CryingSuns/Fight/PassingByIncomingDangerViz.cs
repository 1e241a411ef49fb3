/*
 * Flies a projectile into the danger's cell instead of sitting on it. It starts offset from the
 * cell along a fixed diagonal by speed times lifespan, then moves back toward the cell each frame.
 * Once the danger ends, it fades over deathDuration and destroys itself. It is also destroyed when
 * no battlefield exists. Terminate is empty, so apply and remove events do not destroy it early.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class PassingByIncomingDangerViz : IncomingDangerViz
    {
        public static readonly Vector3 PROJECTILE_DIRECTION = new Vector3(1, 0, -1).normalized;

        [SerializeField]
        private SpriteRenderer incomingDangerSprite;

        [SerializeField]
        private float projectileSpeed = 3;
        [SerializeField]
        private float deathDuration = 2;

        private float speed;
        private Vector3 direction;
        private float deathElapsedTime;
        
        private Vector3 position;
        /// <summary>
        /// Assigning this also moves the transform to the matching world position via
        /// FightController.
        /// </summary>
        private Vector3 Position
        {
            get => position;
            set
            {
                position = value;
                transform.position = FightController.GetWorldPosition(position);
            }
        }

        protected override void _Init()
        {
            base._Init();

            if (IncomingDanger != null)
            {
                speed = projectileSpeed;
                // Example: speed 3 and lifespan 2 place the start 6 units from the cell along
                // PROJECTILE_DIRECTION.
                Position = IncomingDanger.Cell.Position + (PROJECTILE_DIRECTION * speed) * (IncomingDanger.TotalLifeSpan);
                // Points from the start back to the cell, opposite to PROJECTILE_DIRECTION.
                direction = (IncomingDanger.Cell.Position - Position).normalized;
            }
        }

        protected override void _Refresh()
        {
            if (IncomingDanger != null)
            {
                Position += direction * speed * Time.deltaTime;
                transform.localRotation = Quaternion.LookRotation(direction, Vector3.forward);

                if (DangerExists == false)
                {
                    deathElapsedTime += Time.deltaTime;
                    // Example: with deathDuration 2 and 0.5 seconds elapsed, alpha is 1 - 0.25 =
                    // 0.75.
                    RefreshDeath(1 - (deathElapsedTime / deathDuration));

                    if (deathElapsedTime >= deathDuration)
                    {
                        Destroy(gameObject);
                    }
                }
                
            }

            if (Battlefield.HasInstance == false)
                Destroy(gameObject);
        }

        /// <summary>
        /// Every child sprite takes incomingDangerSprite's color with the given alpha. Particle
        /// emission is switched off, so no new particles spawn.
        /// </summary>
        private void RefreshDeath(float _percent)
        {
            var sprites = GetComponentsInChildren<SpriteRenderer>();

            foreach (var sprite in sprites)
            {
                sprite.color = incomingDangerSprite.color.EWithAlpha(_percent);
            }

            var particles = GetComponentsInChildren<ParticleSystem>();

            foreach(var pSys in particles)
            {
                var emitter = pSys.emission;
                emitter.enabled = false;
            }
        }

        protected override void Terminate() { }

        /// <summary>
        /// Refresh is called each frame, which drives movement and fading.
        /// </summary>
        protected override void Update()
        {
            Refresh();
        }
    }
}
