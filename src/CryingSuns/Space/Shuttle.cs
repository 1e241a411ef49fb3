/*
 * Plays the shuttle's send and return animations at the player's chosen speed-up. Each frame it
 * turns the shuttle to face its direction of travel. Any trigger contact starts a landing that
 * shows the effect, hides the shuttle and deactivates it after a scaled delay, then raises
 * OnShuttleLanded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Space
{
    public class Shuttle : MonoBehaviour
    {
        [SerializeField]
        Animator animator;
        [SerializeField]
        GameObject landingEffect;
        [SerializeField]
        TrailRenderer trail;
        [SerializeField]
        Renderer shuttleVisual;

        public event UnityEngine.Events.UnityAction OnShuttleLanded;

        public void SendShuttle()
        {
            animator.speed = TimeManager.Instance.UserSpeedupTimeFactor;

            // Resetting to the local origin and clearing the trail keeps a streak from being drawn
            // from where the last flight ended.
            transform.localPosition = Vector3.zero;
            trail.Clear();
            gameObject.SetActive(true);
            shuttleVisual.gameObject.SetActive(true);
            animator.SetTrigger("SendShuttle");
        }

        public void ReturnShuttle()
        {
            animator.speed = TimeManager.Instance.UserSpeedupTimeFactor;
            gameObject.SetActive(true);
            shuttleVisual.gameObject.SetActive(true);
            animator.SetTrigger("ReturnShuttle");
        }

        Vector3 previousPosition;
        /// <summary>
        /// Uses world Z as forward and the movement delta as up, so the shuttle's up axis points
        /// along its travel. It skips the turn when it has not moved, which would give a zero
        /// direction.
        /// </summary>
        private void LookAhead()
        {
            if (transform.position != previousPosition)
            {
                transform.rotation = Quaternion.LookRotation(Vector3.forward, transform.position - previousPosition);
            }

            previousPosition = transform.position;
        }

        #region Landing management
        void OnTriggerEnter(Collider other)
        {
            TriggerLandingEffect();
        }

        public void TriggerLandingEffect()
        {
            StartCoroutine(LandingAcknowledgeCoroutine());
        }

        private IEnumerator LandingAcknowledgeCoroutine()
        {
            landingEffect.SetActive(true);
            shuttleVisual.gameObject.SetActive(false);
            // The half-second wait is divided by the speed-up, so at factor 2 the shuttle
            // disappears after 0.25 s of scaled time.
            yield return new WaitForSeconds(0.5f / TimeManager.Instance.UserSpeedupTimeFactor);
            gameObject.SetActive(false);
            if (OnShuttleLanded != null)
                OnShuttleLanded();
        }
        #endregion

        void Update()
        {
            LookAhead();
        }
    }
}
