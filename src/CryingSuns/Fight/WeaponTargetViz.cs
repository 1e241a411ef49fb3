/*
 * Drives the marker on a target that lists which player weapons are aimed at it, as a string of
 * dock numbers. Add subscribes to a weapon's events and records it. When the weapon fires,
 * OnProjectileCreated moves tracking to the projectile, and the projectile's impact or removal
 * unregisters both the projectile and its origin weapon. Every change ends in RefreshVisibility,
 * which hides the marker when no weapon remains and otherwise rewrites the text. Reset drops every
 * subscription and runs on destroy.
 */
using CryingSuns.Tools;

using System;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public class WeaponTargetViz : MonoBehaviour
    {
        [SerializeField] private TextMeshPro weaponsNumber = null;
        [SerializeField] private GameObject weaponHovered = null;

        private List<Weapon> lockedWeapons = new List<Weapon>();
        private List<Projectile> firedProjectiles = new List<Projectile>();

        /// <summary>
        /// Each pass handles index 0. UnRegisterWeapon removes that entry, and null entries are
        /// removed directly, so the list shrinks. The counter starts at the count, and the loop
        /// breaks once it drops below -1, which allows count + 2 passes. For 3 weapons, that is at
        /// most 5 passes.
        /// </summary>
        public void Reset()
        {
            // Remove all weapons
            var safeCountWeapon = this.lockedWeapons.Count;
            while (this.lockedWeapons.Count > 0)
            {
                if (safeCountWeapon < -1)
                {
                    Assert.IsTrue(false, "Probably an Infinite loop while remove weaponViz from WeaponVizTarget");
                    break;
                }
                if (this.lockedWeapons[0] != null)
                {
                    this.UnRegisterWeapon(this.lockedWeapons[0]);
                }
                else
                {
                    this.lockedWeapons.RemoveAt(0);
                }
                safeCountWeapon--;
            }

            // Remove all projectiles
            var safeCountProjectile = this.firedProjectiles.Count;
            while (this.firedProjectiles.Count > 0)
            {
                if (safeCountProjectile < -1)
                {
                    Assert.IsTrue(false, "Probably an Infinite loop while remove firedProjectile from WeaponVizTarget");
                    break;
                }
                if (this.firedProjectiles[0] != null)
                {
                    this.UnRegisterProjectile(this.firedProjectiles[0]);
                }
                else
                {
                    this.firedProjectiles.RemoveAt(0);
                }
                safeCountProjectile--;
            }

            // Clean
            this.lockedWeapons.Clear();
            this.firedProjectiles.Clear();
        }

        /// <summary>
        /// There is no duplicate check, so adding the same weapon twice subscribes its handlers
        /// twice and lists it twice. Sorting by dock position makes the text follow dock order.
        /// </summary>
        public void Add(Weapon _weapon)
        {
            _weapon.OnProjectileCreated += this.OnProjectileCreated;
            _weapon.OnFiringCanceled += this.Remove;
            _weapon.DeployableWeapon.OnHoveredChanged += OnHoveredChanged;

            this.lockedWeapons.Add(_weapon);

            // Reorder weapons:
            this.lockedWeapons.Sort((a, b) => GetPositionForWeapon(a).CompareTo(GetPositionForWeapon(b)));

            this.weaponHovered.SetActive(false);
            this.RefreshVisibility();
        }
        /// <summary>
        /// A single hover indicator is shared, so the hover of any locked weapon switches it on or
        /// off.
        /// </summary>
        public void OnHoveredChanged(IHoverable _hoverable)
        {
            if (_hoverable.Hovered)
            {
                weaponHovered.SetActive(true);
            }
            else
            {
                weaponHovered.SetActive(false);
            }
        }

        /// <summary>
        /// Starts at 4 and adds one per dock up to and including the weapon's LinkedDock. The first
        /// dock gives 5 and the second gives 6, and a dock that is not found gives 4 plus the dock
        /// count. A null weapon or a missing Battlefield asserts and returns 4.
        /// </summary>
        private int GetPositionForWeapon(Weapon _weapon)
        {
            var yModifier = 4;
            if (_weapon != null)
            {
                if (Battlefield.HasInstance)
                {
                    var deployableWeapon = _weapon.DeployableWeapon;
                    foreach (var dock in Battlefield.Instance.PlayerBattleship.WeaponDocks)
                    {
                        yModifier++;
                        if (dock == deployableWeapon.LinkedDock)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    Assert.IsTrue(false, "Battlefield instance should not be null");
                }
            }
            else
            {
                Assert.IsTrue(false, "_weapon sjould not be null");
            }
            return yModifier;
        }

        /// <summary>
        /// Also serves as the OnFiringCanceled handler, so a cancelled shot drops the weapon from
        /// the marker.
        /// </summary>
        public void Remove(Weapon _weapon)
        {
            this.UnRegisterWeapon(_weapon);
            this.weaponHovered.SetActive(false);
            this.RefreshVisibility();
        }

        public void UnRegisterWeapon(Weapon _weapon)
        {
            _weapon.OnProjectileCreated -= this.OnProjectileCreated;
            _weapon.OnFiringCanceled -= this.Remove;
            _weapon.DeployableWeapon.OnHoveredChanged -= OnHoveredChanged;

            this.lockedWeapons.Remove(_weapon);
        }

        public void UnRegisterProjectile(Projectile _projectile)
        {
            _projectile.OnImpact -= this.OnImpactCb;
            _projectile.OnRemove -= this.OnProjectileRemovedCb;
            this.firedProjectiles.Remove(_projectile);
        }
        public void RegisterProjectile(Projectile _projectile)
        {
            _projectile.OnImpact += this.OnImpactCb;
            _projectile.OnRemove += this.OnProjectileRemovedCb;
            this.firedProjectiles.Add(_projectile);
        }

        /// <summary>
        /// Stops listening for new projectiles and hovers but keeps the weapon in lockedWeapons, so
        /// it stays in the text until its projectile ends. The later UnRegisterWeapon repeats these
        /// unsubscriptions, which is harmless because removing an absent handler does nothing.
        /// </summary>
        public void OnProjectileCreated(Weapon _weapon, Projectile _projectile)
        {
            _weapon.OnProjectileCreated -= this.OnProjectileCreated;
            _weapon.DeployableWeapon.OnHoveredChanged -= OnHoveredChanged;
            this.RegisterProjectile(_projectile);
        }

        private void OnImpactCb(Projectile _projectile, UnityEngine.Vector3 _vec)
        {
            this.CleanAfterProjectileFinished(_projectile);
        }
        private void OnProjectileRemovedCb(IRemovableUpdatable _updatable)
        {
            var projectile = _updatable as Projectile;
            if (projectile != null)
            {
                this.CleanAfterProjectileFinished(projectile);
            }
        }

        /// <summary>
        /// UnRegisterProjectile removes both the impact and removal handlers, so only the first of
        /// those two events triggers this cleanup.
        /// </summary>
        private void CleanAfterProjectileFinished(Projectile _projectile)
        {
            this.UnRegisterProjectile(_projectile);
            this.UnRegisterWeapon(_projectile.WeaponOrigin);
            this.RefreshVisibility();
        }

        /// <summary>
        /// Deactivating the whole GameObject hides the marker. A later Add reactivates it through
        /// this method.
        /// </summary>
        public void RefreshVisibility()
        {
            if (this.lockedWeapons.Count == 0)
            {
                this.weaponHovered.SetActive(false);
                this.gameObject.SetActive(false);
            }
            else
            {
                this.gameObject.SetActive(true);
                this.RefreshText();
            }
        }

        /// <summary>
        /// Dock numbers are concatenated without a separator, so weapons on the first and third
        /// docks give "57".
        /// </summary>
        public void RefreshText()
        {
            var weaponString = "";
            foreach (var weapon in this.lockedWeapons)
            {
                var positionForWeapon = this.GetPositionForWeapon(weapon);
                weaponString += positionForWeapon;
            }
            this.weaponsNumber.text = weaponString;
        }

        /// <summary>
        /// Unsubscribes from every tracked weapon and projectile so their events no longer call
        /// into this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            this.Reset();
        }
    }
}
