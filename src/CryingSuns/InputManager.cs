/*
 * Wraps Unity's Input class to report number, menu and dialog keys. Almost every query returns
 * false while a user report is in progress. Number keys 1 to 9, from the top row or the keypad,
 * map to dock indices 0 to 8: indices 0 to 3 pick squadron docks and 4 to 8 pick weapon docks, and
 * GetDockHotKeyIndexFromDock gives the inverse digit for a dock. The ThisFrame variants fire only
 * on the frame a key goes down; the others fire while it is held.
 */
using CryingSuns.Fight;
using UnityEngine;

using CryingSuns.PlayerStatus;
using CryingSuns.Tools;

namespace CryingSuns
{
    /// <summary>
    /// Static class to manage all inputs required by user to navigate through the game's interface.
    /// Warning : can be overrided for input specific context (in-fight for example).
    /// </summary>
    public static class InputManager
    {

        /// <summary>
        /// Gates the queries below; while UserReportCSSpecifics.ReportInProgress is true they
        /// return false.
        /// </summary>
        static bool InputsAreEnabled { get { return !UserReportCSSpecifics.ReportInProgress; } }

        #region Public functions

        /// <summary>
        /// Accepts 0 to 9; any other value returns false. True only in the frame the key went down,
        /// on either the keypad or the top row.
        /// </summary>
        public static bool IsNumInputDownThisFrame(int i)
        {
            if (InputsAreEnabled)
            {
                switch (i)
                {
                    case 0:
                        return (Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Alpha0));
                    case 1:
                        return (Input.GetKeyDown(KeyCode.Keypad1) || Input.GetKeyDown(KeyCode.Alpha1));
                    case 2:
                        return (Input.GetKeyDown(KeyCode.Keypad2) || Input.GetKeyDown(KeyCode.Alpha2));
                    case 3:
                        return (Input.GetKeyDown(KeyCode.Keypad3) || Input.GetKeyDown(KeyCode.Alpha3));
                    case 4:
                        return (Input.GetKeyDown(KeyCode.Keypad4) || Input.GetKeyDown(KeyCode.Alpha4));
                    case 5:
                        return (Input.GetKeyDown(KeyCode.Keypad5) || Input.GetKeyDown(KeyCode.Alpha5));
                    case 6:
                        return (Input.GetKeyDown(KeyCode.Keypad6) || Input.GetKeyDown(KeyCode.Alpha6));
                    case 7:
                        return (Input.GetKeyDown(KeyCode.Keypad7) || Input.GetKeyDown(KeyCode.Alpha7));
                    case 8:
                        return (Input.GetKeyDown(KeyCode.Keypad8) || Input.GetKeyDown(KeyCode.Alpha8));
                    case 9:
                        return (Input.GetKeyDown(KeyCode.Keypad9) || Input.GetKeyDown(KeyCode.Alpha9));
                    default:
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Same mapping as IsNumInputDownThisFrame, but true on every frame the key is held.
        /// </summary>
        public static bool IsNumInputDown(int i)
        {
            if (InputsAreEnabled)
            {
                switch (i)
                {
                    case 0:
                        return (Input.GetKey(KeyCode.Keypad0) || Input.GetKey(KeyCode.Alpha0));
                    case 1:
                        return (Input.GetKey(KeyCode.Keypad1) || Input.GetKey(KeyCode.Alpha1));
                    case 2:
                        return (Input.GetKey(KeyCode.Keypad2) || Input.GetKey(KeyCode.Alpha2));
                    case 3:
                        return (Input.GetKey(KeyCode.Keypad3) || Input.GetKey(KeyCode.Alpha3));
                    case 4:
                        return (Input.GetKey(KeyCode.Keypad4) || Input.GetKey(KeyCode.Alpha4));
                    case 5:
                        return (Input.GetKey(KeyCode.Keypad5) || Input.GetKey(KeyCode.Alpha5));
                    case 6:
                        return (Input.GetKey(KeyCode.Keypad6) || Input.GetKey(KeyCode.Alpha6));
                    case 7:
                        return (Input.GetKey(KeyCode.Keypad7) || Input.GetKey(KeyCode.Alpha7));
                    case 8:
                        return (Input.GetKey(KeyCode.Keypad8) || Input.GetKey(KeyCode.Alpha8));
                    case 9:
                        return (Input.GetKey(KeyCode.Keypad9) || Input.GetKey(KeyCode.Alpha9));
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Squadron docks map to list index + 1 (digits 1 to 4) and weapon docks to list index + 5,
        /// so the third weapon dock, at index 2, gets 7. A dock missing from its list yields 0 or 4
        /// because IndexOf returns -1, and other dock types give -1. Needs a player battleship.
        /// </summary>
        public static int GetDockHotKeyIndexFromDock(Dock _dock)
        {
            if (_dock.dockType == DockType.squadron)
            {
                return GameState.PlayerState.Battleship.SquadronDocks.IndexOf(_dock) + 1;
            }
            else if (_dock.dockType == DockType.weapon)
            {
                return GameState.PlayerState.Battleship.WeaponDocks.IndexOf(_dock) + 5;
            }
            return -1;
        }

        /// <summary>
        /// Checks digits 1 to 9 in order, so when several are pressed the lowest wins, and digit 0
        /// is never considered. Returns the digit minus one, or -1 for none.
        /// </summary>
        public static int GetDockIndexFromInputThisFrame()
        {
            for (int i = 1; i < 10; i++)
            {
                if (IsNumInputDownThisFrame(i))
                {
                    return i - 1;
                }
            }
            return -1;
        }

        public static int GetDockIndexFromInput()
        {
            for (int i = 1; i < 10; i++)
            {
                if (IsNumInputDown(i))
                {
                    return i - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Digit 7 gives index 6, which is in the weapon range and selects weapon dock UI 2,
        /// matching GetDockHotKeyIndexFromDock. An index beyond the UI list's count returns null
        /// rather than throwing.
        /// </summary>
        public static DockUI GetDockUIByInputForThisFrame(BattleshipStateUI _battleshipUI)
        {
            int index = GetDockIndexFromInputThisFrame();
            if (index >= 0 && index < 4)
            {
                if (_battleshipUI.SquadronsDockUIGroup.dockUIs.Count > index)
                {
                    return _battleshipUI.SquadronsDockUIGroup.dockUIs[index];
                }
            }
            else if (index >= 4 && index < 9)
            {
                int weaponDockIndex = index - 4;
                if (_battleshipUI.WeaponDockUIGroup.dockUIs.Count > weaponDockIndex)
                {
                    return _battleshipUI.WeaponDockUIGroup.dockUIs[weaponDockIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Held-key counterpart of GetDockUIByInputForThisFrame, with the same index ranges.
        /// </summary>
        public static DockUI GetDockUIByInputFor(BattleshipStateUI _battleshipUI)
        {

            int index = GetDockIndexFromInput();
            if (index >= 0 && index < 4)
            {
                if (_battleshipUI.SquadronsDockUIGroup.dockUIs.Count > index)
                {
                    return _battleshipUI.SquadronsDockUIGroup.dockUIs[index];
                }
            }
            else if (index >= 4 && index < 9)
            {
                int weaponDockIndex = index - 4;
                if (_battleshipUI.WeaponDockUIGroup.dockUIs.Count > weaponDockIndex)
                {
                    return _battleshipUI.WeaponDockUIGroup.dockUIs[weaponDockIndex];
                }
            }
            return null;
        }

        #endregion

        #region Specific Inputs
        public static readonly KeyCode undeployKey = KeyCode.U;
        public static bool IsUndeployKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(undeployKey));
        }
        public static bool HasValidationKeyDown()
        {
            return (InputsAreEnabled && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)));
        }

        public static bool HasOptionKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.Escape));
        }

        /// <summary>
        /// Uses Escape like HasOptionKeyDown, so one press is reported by both.
        /// </summary>
        public static bool HasExitKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.Escape));
        }

        public static bool Option_BackKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.B));
        }

        public static bool Menu_BackToGameKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.G));
        }

        public static bool Menu_OptionKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.O));
        }

        public static bool Menu_RestartKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.R));
        }

        public static bool Menu_MainMenuKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.M));
        }

        public static bool Menu_QuitKeyDown()
        {
            return (InputsAreEnabled && Input.GetKeyDown(KeyCode.Q));
        }

        /// <summary>
        /// True while the left button is held or the debug speed-up flag is set, both only while
        /// inputs are enabled, or while Space is held.
        /// </summary>
        public static bool Dialog_IsSpeedUpActive()
        {
            int mouseButtonIndex = 0; // Left click is index 0
            return (InputsAreEnabled && (Input.GetMouseButton(mouseButtonIndex) || GameConfig.Configuration.SpeedUpforDebug)) || Input.GetKey(KeyCode.Space);
        }

        /// <summary>
        /// Reports Space on the frame it is released, whereas Dialog_IsSpeedUpActive reports it
        /// while it is held.
        /// </summary>
        public static bool Dialog_IsSkipButtonUp()
        {
            return (InputsAreEnabled && Input.GetKeyUp(KeyCode.Space));
        }

        #endregion
    }
}
