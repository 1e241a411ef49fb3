/*
 * Ship view for an EMP tower. Each frame it sets the Charging animation to the tower's charge
 * ratio, spawns the blast prefab whenever the tower fires, and switches to Die once destroyed. It
 * subscribes to the blast event in Init and unsubscribes in OnDestroy, skipping both when the
 * squadron is not an EMP tower.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    public class HcoEmpTowerViz : HcoSquadronShipViz
    {
        [SerializeField] private GameObject empBlastPrefab;
        [SerializeField] private Animator animator;

        public HcoEmpTower HcoEmpTower => Squadron as HcoEmpTower;

        private bool destroyed;

        public override void Init(HcoSquadronViz _squadronViz, Vector3 _offset, SquadronFormationType _formationType)
        {
            base.Init(_squadronViz, _offset, _formationType);
            if(HcoEmpTower != null)
            {
                HcoEmpTower.OnEmpBlasted += OnEmpBlastedCb;
            }
        }

        protected override void Update()
        {
            base.Update();
            if(HcoEmpTower != null && !destroyed)
            {
                // Playing Charging at a normalised time equal to the charge makes the animation
                // show progress. It stops after DestroyShip so Die is not overridden.
                animator.Play("Charging", 0, HcoEmpTower.ChargingPercent);
            }
        }

        protected override void OnDestroy()
        {
            if (HcoEmpTower != null)
            {
                HcoEmpTower.OnEmpBlasted -= OnEmpBlastedCb;
            }
        }

        private void OnEmpBlastedCb()
        {
            // The blast is parented to this ship's parent and placed at its local position, so
            // destroying the ship does not destroy the blast.
            GameObject empBlast = Instantiate(empBlastPrefab, transform.parent);
            empBlast.transform.localPosition = transform.localPosition;
        }

        public override void DestroyShip()
        {
            base.DestroyShip();
            destroyed = true;
            animator.Play("Die", 0, 0);
        }
    }
}
