/*
 * Drives the top-down view of one battleship. Init binds it to a BattleshipState and its
 * BattleshipLife, assigns weapon doors and extra weapon-module holders to the current weapon
 * docks, and replays the stored destroyed-module choices without animation. After that it listens
 * for new docks, which re-run the door layout, and for lost hull parts, which damage one intact
 * module and record which one. Death happens in stages: Die staggers the destruction of the
 * remaining modules and may fire the animator's die trigger, and FinalDestruction spawns the
 * explosion that later hides the ship. Reset unhooks both handlers and must run before re-binding
 * or destroying the ship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Fight;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Rendering;

namespace CryingSuns.Battleships
{
    [RequireComponent(typeof(Animator))]
    public class BattleshipTopViz : MonoBehaviour, IStellarSystemForegroundItem, IDefinitionSubItem, IFadable
    {
        /// <summary>
        /// Raised when the final explosion's main blow completes. FinalDestruction raises it at
        /// once when no prefab or anchor is set, so listeners are never left waiting.
        /// </summary>
        public event UnityEngine.Events.UnityAction FinalDeathExplosionMainBlowCompleted;

        public BattleshipWeaponsDoorController[] WeaponsDoors => weaponsDoors;

        /// <summary>
        /// Stays null until Init runs. DestroyNextModules checks for null before recording damage.
        /// </summary>
        private PlayerStatus.BattleshipLife battleshipLife;
        [SerializeField] private BattleshipDoorController squadronDoors;
        [SerializeField] private BattleshipModuleViz[] battleshipModules;
        [SerializeField] private bool isBoss;
        [Header("Rendering"), SerializeField]
        private LayerMask fakeLightAutoDetectionLayerMask = -1;
        /// <summary>
        /// Door order matters: InitWeaponDoorsAndModules hands docks to doors in this array order.
        /// </summary>
        [SerializeField, Tooltip("Should be inserted from ship back to front")]
        private BattleshipWeaponsDoorController[] weaponsDoors;
        /// <summary>
        /// Holders are hidden starting from the end of this array, so the order decides which
        /// module graphics disappear first.
        /// </summary>
        [SerializeField, Tooltip("Should be inserted from ship back to front")]
        private GameObject[] extraWeaponModuleHolders;
        [SerializeField] private float alpha = 1;
        
        [SerializeField] private Transform finalDeathExplosionAnchor;
        [SerializeField] private FinalDeathExplosion finalDeathExplosionPrefab;
        private FinalDeathExplosion finalDeathExplosion;

        [Header("Editor Only"), SerializeField] private Material spriteDamagedMaterial;
        [SerializeField] private Material spriteIntactMaterial;

        private PlayerStatus.BattleshipState battleshipState;
        private Quaternion baseRotation;

        private int TotalNumberOfWeaponSlots => WeaponsDoors.Length;
        private int NumberOfSlotsForWeaponModules => extraWeaponModuleHolders.Length;
        /// <summary>
        /// Example: 4 doors and 3 module holders leave 1 slot that needs no weapon module.
        /// </summary>
        private int NumberOfSlotsForWeaponsWithoutModules => TotalNumberOfWeaponSlots - NumberOfSlotsForWeaponModules;
        private int NumberOfWeaponDocksOnShips => battleshipState.WeaponDocks.Count;
        
        public int ModulesCount => battleshipModules.Length;

        /// <summary>
        /// Recounted with a full scan on every read, so the value reflects any damage applied since
        /// the last read. BrokenModulesCount is derived from it.
        /// </summary>
        public int IntactModulesCount
        {
            get
            {
                int _count = 0;
                foreach (BattleshipModuleViz _module in battleshipModules)
                {
                    if (_module.IsIntact)
                    {
                        _count++;
                    }
                }
                return _count;
            }
        }

        private BattleshipCosmeticsDefinition cosmetics;

        private Animator animator;

        /// <summary>
        /// Fetched lazily and cached, so it also works when called before Init.
        /// </summary>
        public Animator Animator
        {
            get
            {
                if (animator == null)
                {
                    animator = GetComponent<Animator>();
                }

                return animator;
            }
        }

        public int BrokenModulesCount => ModulesCount - IntactModulesCount;

        public float Alpha => alpha;

        public void Init(PlayerStatus.BattleshipState _battleshipState, BattleshipCosmeticsDefinition _cosmetics)
        {
            // The fields still hold the previous state at this point, so Reset unhooks the old
            // handlers. Without it, re-initialising would leave stale or duplicate subscriptions.
            Reset();
            // Captured before InitDamagedModules, because RestoreAllModules writes this rotation
            // back.
            baseRotation = transform.rotation;
            battleshipState = _battleshipState;
            battleshipLife = _battleshipState.BattleshipLife;
            // Must be set before InitWeaponDoorsAndModules, which reads the faction color from it.
            cosmetics = _cosmetics;
            battleshipState.OnDockAdded += OnDockAddedCb;
            InitWeaponDoorsAndModules();
            InitDamagedModules(battleshipLife);
            battleshipLife.OnHullPartDestroyed += OnHullPartDestroyedCb;
            // Includes inactive children. Each proxy keeps its own strategy and own-light flag;
            // only the layer mask is replaced by this component's mask.
            FakeLightConsumerProxy[] _proxies = GetComponentsInChildren<FakeLightConsumerProxy>(true);
            for (int _i = 0; _i < _proxies.Length; _i++)
            {
                FakeLightConsumerProxy _proxy = _proxies[_i];
                _proxy.ConfigureDetectionStrategy(_proxy.DetectionStrategy, _proxy.ExcludeOwnLights, fakeLightAutoDetectionLayerMask);
            }
            
            // The animator stays off until LaunchDeathDestruction enables it for the death
            // animation.
            if (Animator != null)
            {
                Animator.enabled = false;
            }
        }

        /// <summary>
        /// Re-runs the whole layout over every dock instead of configuring just the new one.
        /// </summary>
        private void OnDockAddedCb(Dock _newBattleshipDock)
        {
            InitWeaponDoorsAndModules();
        }

        /// <summary>
        /// Safe to call before Init, since both references are null-checked.
        /// </summary>
        public void Reset()
        {
            if (battleshipLife != null)
            {
                battleshipLife.OnHullPartDestroyed -= OnHullPartDestroyedCb;
            }

            if (battleshipState != null)
            {
                battleshipState.OnDockAdded -= OnDockAddedCb;
            }
        }

        [ContextMenu("Set As Damaged")]
        public void DisplayAsDamaged()
        {
            foreach (var _module in battleshipModules)
            {
                _module.DamageModule(false, false, false, true);
            }
        }

        /// <summary>
        /// Must be called each time the battlestate composition is changed so that weapon doors can be updated
        /// </summary>
        public void InitWeaponDoorsAndModules()
        {
            string _message = $"Battleship {name} has less weapondoors ({weaponsDoors.Length}) than weapon docks ({battleshipState.WeaponDocks.Count}) ";
            Assert.IsTrue(NumberOfWeaponDocksOnShips <= TotalNumberOfWeaponSlots, _message);
           
           // Weapon modules are assigned to the last weapon dock
           // There are two configurations :
           //  - 4 dock weapon : 3 docks WM, 1 dock weapon, weapon doors
           //  - 3 dock weapon : 3 docks WM, 0 dock weapon, no weapon doors
           int _numberOfWeaponModulesToSlot = Mathf.Max(0, NumberOfWeaponDocksOnShips - NumberOfSlotsForWeaponsWithoutModules);
           // Example: 4 doors, 3 holders and 2 docks. Modules to slot = max(0, 2 - 1) = 1, and
           // holders to hide = 3 - 1 = 2.
           int _extraModuleHoldersToHide = Mathf.Max(0, NumberOfSlotsForWeaponModules - _numberOfWeaponModulesToSlot);

            // Counts docks already given a door and doubles as the index into WeaponDocks. When
            // docks outnumber doors, the extra docks get no door because the loop walks doors.
            int _slotIndex = 0;
           // Configure the actual weapon doors
           foreach (var _weaponsDoor in WeaponsDoors)
           {
               // If we're done with our slots, stop trying to configure door
               if (_slotIndex >= NumberOfWeaponDocksOnShips)
                   break;
               
               // Doors on a weapon module are only used while weapon modules remain to be slotted
               if (_numberOfWeaponModulesToSlot > 0 || !_weaponsDoor.IsOnWeaponModule) 
               {
                   _weaponsDoor.SetDoorColor(cosmetics.FactionColor);
                   _weaponsDoor.Init(battleshipState.WeaponDocks[_slotIndex]);
                   _slotIndex++;
                   if (_weaponsDoor.IsOnWeaponModule)
                   {
                       _numberOfWeaponModulesToSlot--;
                   }
               }
           }
           
           // We need to hide extra modules
           for (int _i = 0; _i < NumberOfSlotsForWeaponModules; _i++)
           {
               // Walks from the last holder backwards. In the 3-holder, hide-2 example, indices 2
               // and 1 are hidden and index 0 is shown.
               int _displayIndex = NumberOfSlotsForWeaponModules - 1 - _i;
               if (_i < _extraModuleHoldersToHide)
               {
                   extraWeaponModuleHolders[_displayIndex].SetActive(false);
               }
               else
               {
                   extraWeaponModuleHolders[_displayIndex].SetActive(true);
               }

           }
        }

        /// <summary>
        /// Tests only the upper bound against the module count and asserts on failure.
        /// </summary>
        private bool CheckIndex(int _moduleIndex)
        {
            bool _result = _moduleIndex < battleshipModules.Length;
            Assert.IsTrue(_result, "Inconsistent Module index !");
            return _result;
        }

        /// <summary>
        /// The hull-part index is not used; a random intact module is chosen instead. Nothing is
        /// marked when the hit leaves the ship dead.
        /// </summary>
        private void OnHullPartDestroyedCb(PlayerStatus.BattleshipLife _battleshipLife, int _destroyedHullPartIndex)
        {
            if (_battleshipLife.IsAlive())
            {
                // Without a battlefield, for example while building the fleet in a menu, damage
                // shows instantly.
                bool _withAnimation = Fight.Battlefield.HasInstance; // Prevent anim if destruction when building fleet in menu
                DestroyNextModules(-1, _withAnimation);
            }
        }

        private void InitDamagedModules(PlayerStatus.BattleshipLife _battleshipLife)
        {
            // Restores every module first, so that replayed counters select modules as they did on
            // a fresh ship.
            RestoreAllModules();
            
            foreach (int _hullIndex in _battleshipLife.DestroyedVisualModuleIndex)
            {
                // Each stored value is a 1-based position among the modules that were intact at
                // that moment. Replaying them in order reproduces the same picks.
                DestroyNextModules(_hullIndex, false);
            }
        }

        // battleshipModules must be populated with the AK modules in order from right to left.
        private void DestroyNextModules(int _destroyedHullPartIndex = -1, bool _withAnimation = true)
        {
            // The counter is a 1-based position among the modules that are still intact, not an
            // array index.
            int _moduleToDestroyCounter;
            if (_destroyedHullPartIndex == -1)
            {
                // Random.Range with ints excludes the upper bound. With 3 intact modules this
                // yields 1 or 2, and with exactly 1 intact module the special case forces 1.
                _moduleToDestroyCounter = (IntactModulesCount == 1) ? 1 : UnityEngine.Random.Range(1, IntactModulesCount);
            }
            else
            {
                _moduleToDestroyCounter = _destroyedHullPartIndex;
            }

            if (battleshipLife != null) // BattleshipLife is NULL in menu when displaying battleship preview
            {
                // Stored before the pass so that InitDamagedModules can replay the same choice
                // later.
                battleshipLife.StoreDamagedHullModuleIndex(_moduleToDestroyCounter);
            }
            // Example: modules A intact, B broken, C intact, D intact, counter 2. A drops it to 1
            // and C to 0, so C is damaged; D then takes it to -1, so nothing more breaks. A
            // counter of 0, or one above the intact count, damages nothing.
            foreach (BattleshipModuleViz _moduleViz in battleshipModules)
            {
                if (_moduleViz.IsIntact)
                {
                    _moduleToDestroyCounter--;
                    if (_moduleToDestroyCounter == 0)
                    {
                        _moduleViz.DamageModule(false, _withAnimation, false, false);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Unhooks the state events so they do not call into a destroyed object.
            Reset();
        }

        [ContextMenu("Restore all Modules")]
        private void RestoreAllModules()
        {
            foreach (BattleshipModuleViz _battleshipModule in battleshipModules)
            {
                _battleshipModule.RestoreModule();
            }
            // Also undoes any rotation applied since Init.
            transform.rotation = baseRotation;
        }

        /// <summary>
        /// Starts the staggered module destruction.
        /// </summary>
        [ContextMenu("Die")]
        public void Die()
        {
            StartCoroutine(DestroyAllModules(true));
            
            // Ship destruction animation (if not already playing, cf. some dialog bosses)
            if (CommandCenterController.Instance != null && CommandCenterController.Instance.DialogController != null &&
                CommandCenterController.Instance.DialogController.CurrentDialog != null &&
                !CommandCenterController.Instance.DialogController.CurrentDialog.CurrentClonedDefinition.HasTag("special=no-auto-destruction"))
            {
                // Reached only when a dialog is active and its cloned definition lacks the
                // no-auto-destruction tag. With no current dialog, this method does not start the
                // animation.
                LaunchDeathDestruction();
            }
        }

        public void LaunchDeathDestruction()
        {
            if (Animator != null)
            {
                // Init disabled the animator, so it has to be enabled before the trigger can take
                // effect.
                Animator.enabled = true;

                // NOTE: this execute DyingExplosionController methods as Animation Event (see DyingExplosionController + BattleshipShell_LTD DyingExplosion anim)
                Animator.SetTrigger("trigger_Die");
            }
        }
        
        /// <summary>
        /// In play mode, intact modules explode one at a time in random order with a pause between
        /// each.
        /// </summary>
        public IEnumerator DestroyAllModules(bool _force = false)
        {
            if (Application.isPlaying)
            {
                var _indices = PoolList<int>.Reserve();
                for (int _i = 0; _i < battleshipModules.Length; _i++)
                {
                    _indices.Add(_i);
                }
                // A comparer that returns -1, 0 or 1 at random gives a loose shuffle of the
                // indices.
                _indices.Sort((a, b) => UnityEngine.Random.Range(-1, 2));
                foreach (int _i in _indices)
                {
                    // The list is a permutation of 0..n-1, so using its values as indices into
                    // itself still visits each module exactly once.
                    BattleshipModuleViz _module = battleshipModules[_indices[_i]];
                    if (_module.IsIntact)
                    {
                        _module.DamageModule(true, true, _force, false);
                        // Waits only after a module that was still intact, so already broken
                        // modules add no delay.
                        yield return new WaitForSeconds(UnityEngine.Random.Range(0.75f, 1.25f));
                    }
                }

                PoolList<int>.Free(_indices);
            }
            else
            {
                // Outside play mode, every module is damaged at once without any waits.
                foreach (BattleshipModuleViz _item in battleshipModules)
                {
                    _item.DamageModule(true, true, true, false);
                }
            }
        }

        /// <summary>
        /// Passes the camera tag on to each module.
        /// </summary>
        public void UpdateLookAts(string _cameraTag)
        {
            foreach (BattleshipModuleViz _item in battleshipModules)
            {
                _item.UpdateLookAts(_cameraTag);
            }
        }

        [ContextMenu("Final Destruction")]
        public void FinalDestruction()
        {
            if (finalDeathExplosionPrefab != null && finalDeathExplosionAnchor != null)
            {
                finalDeathExplosion = Instantiate(finalDeathExplosionPrefab, finalDeathExplosionAnchor.transform.position, Quaternion.identity);
                // Copies only the anchor's scale; rotation is identity regardless of the anchor.
                finalDeathExplosion.transform.localScale = finalDeathExplosionAnchor.transform.localScale;
                // Since it's the buildings destroyed that take the popup and the black out, 
                // it shouldn't be disabled right after the events are raised, we need a separate buildingsExplosionCompleted event
                UnityEngine.Events.UnityAction _disappearanceRequestedCb = null;
                // The lambda is declared as null first so it can unsubscribe itself, which makes
                // the handler fire once.
                _disappearanceRequestedCb = () =>
                {
                    finalDeathExplosion.BattleshipDisappearanceRequested -= _disappearanceRequestedCb;
                    // Deactivating the whole ship also stops any coroutines running on this
                    // component.
                    gameObject.SetActive(false);
                };
                finalDeathExplosion.BattleshipDisappearanceRequested += _disappearanceRequestedCb;
                UnityEngine.Events.UnityAction _mainBlowCompletedCb = null;
                _mainBlowCompletedCb = () =>
                {
                    finalDeathExplosion.MainBlowCompleted -= _mainBlowCompletedCb;
                    FinalDeathExplosionMainBlowCompleted?.Invoke();
                };
                finalDeathExplosion.MainBlowCompleted += _mainBlowCompletedCb;

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.BossFinalExplosionStart);
            }
            else
            {
                // Raised immediately so that code waiting on the main blow still continues.
                FinalDeathExplosionMainBlowCompleted?.Invoke();
            }
        }
        
        public void SetVariantTo(string _variant)
        {
            // Only "destroyed" is handled; it damages all modules without animation.
            if (_variant == "destroyed")
            {
                foreach (BattleshipModuleViz _item in battleshipModules)
                {
                    _item.DamageModule(false, false, false, false);
                }

                return;
            }
            // Any other variant leaves the modules unchanged and fails the assertion.
            Assert.IsFalse(true, "Variant " + _variant + " not implemented");
        }
    }
}
