/*
 * A navigate button whose interactable state is derived from a set of lock flags, and it is
 * clickable only when no flag is set. The Fuel flag follows the player's fuel count through the
 * OnFuelChanged event, and other flags come from callers of Lock and Unlock. The subscription made
 * in Start is removed in OnDestroy. The label reflects which kind of lock is active.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;

namespace CryingSuns.Exploration
{
    /// <summary>
    /// specialized button to navigate from a poi to another.
    /// </summary>
    public class NavigateButton : GenericButton
    {

        /// <summary>
        /// Bit flags of the active lock reasons, combined with bitwise OR.
        /// </summary>
        private NavigateLockContext lockContext;

        protected override void Start()
        {
            base.Start();

            if (GameState.PlayerState != null)
            {
                GameState.PlayerState.OnFuelChanged += OnFuelChanged;

                // The event only reports changes, so a run that starts at zero fuel has to be
                // locked here.
                if (GameState.PlayerState.Fuel == 0)
                {
                    lockContext |= NavigateLockContext.Fuel;
                }
            }

            this.UpdateInteractableStatus();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameState.PlayerState != null)
            {
                GameState.PlayerState.OnFuelChanged -= OnFuelChanged;
            }
        }

        // called when player changes his fuel. if fuel reaches 0, it will disable the navigate button.
        private void OnFuelChanged(int _variation, int _countFuel)
        {
            if (_countFuel == 0)
            {
                this.Lock(NavigateLockContext.Fuel);
                return;
            }
            this.Unlock(NavigateLockContext.Fuel);
        }

        public void Lock(NavigateLockContext _context) { 
            // Locking twice with the same context has the same effect as locking once.
            this.lockContext |= _context;
            this.UpdateInteractableStatus();
        }

        public void Unlock(NavigateLockContext _context) { 
            // Clears only the given bits, so with Fuel and another flag set, Unlock(Fuel) still
            // leaves the button disabled.
            this.lockContext &= ~_context;
            this.UpdateInteractableStatus();
        }

        private void UpdateInteractableStatus()
        {
            this.interactable = lockContext == NavigateLockContext.Nothing;

            // The disabled label is used when any flag other than Fuel is set. The no-fuel label
            // is used only when Fuel is the only active flag.
            bool isFuelLocked      = !this.interactable && (lockContext & ~NavigateLockContext.Fuel) != 0;
            string buttonLabelText = this.interactable ? i18n.t("cs.ui.miniSystem.navigateButton.label") : 
                                     isFuelLocked ? i18n.t("cs.ui.miniSystem.navigateButton.disabledLabel") : 
                                     i18n.t("cs.ui.miniSystem.navigateButton.noFuelLabel");

            this.ButtonLabel.text = buttonLabelText;
        }
    }
}
