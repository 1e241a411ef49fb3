/*
 * Runs the options menu: it shows stored player preferences in its controls and writes the
 * player's changes back to PlayerPrefs and GameOptions. Show sets initialized to false, fills the
 * toggles, sliders and dropdowns, then sets initialized to true; every change callback checks that
 * flag, so the change events raised while filling are ignored. Each resolution is cropped to the
 * chosen aspect ratio by GetFixedResolution. The raw size and the cropped size are stored under
 * separate keys. At Start, the static FixResolutionIfNeeded and FixFrameLimiterIfNeeded read those
 * keys and apply them to Screen and Application. Time is paused while the menu is open only when
 * it was not opened from the game menu, and Hide restores it.
 */
using System;
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.UITools;
using TMPro;
using CryingSuns.Tools;
using System.Collections.Generic;
using CryingSuns.UI;
using UnityEngine.Events;
using DG.Tweening;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using System.Text.RegularExpressions;

namespace CryingSuns
{
    /// <summary>
    /// Behaviour controlling the launch of the game options menu.
    /// </summary>
    public class GameOptionsMenu : MonoBehaviour
    {
        /// <summary>
        /// The smallest cropped size allowed, together with the height below. Smaller sizes are
        /// left out of the resolution dropdown unless AllowAllResolution is set.
        /// FixResolutionIfNeeded replaces a smaller size with a windowed size built from these
        /// values.
        /// </summary>
        private const int TARGET_MIN_SCREEN_WIDTH = 1280;
        private const int TARGET_MIN_SCREEN_HEIGHT = 720;

        /// <summary>
        /// When true, RefreshResolutionDropdown lists every reported resolution, whatever its
        /// cropped size.
        /// </summary>
        public static bool AllowAllResolution;
        /// <summary>
        /// Reads the fullscreen choice from two keys stored under Unity's Screenmanager names.
        /// </summary>
        public static bool IsSetToFullScreen
        {
            get
            {
                // Both keys default to -1 so that a missing key can be told apart from a stored 0.
                int _isFullScreen = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", -1);
                int _fullScreen = PlayerPrefs.GetInt("Screenmanager Fullscreen mode", -1);
                bool _ret = true;

                // The mode key takes precedence, and any mode other than 3
                // (FullScreenMode.Windowed) counts as fullscreen. ToggleFullscreenMode writes 1 or
                // 3 here. The boolean key is used only when the mode key is absent. With neither
                // key the result is true. Example: mode 3 gives false; mode absent and the boolean
                // key 0 also gives false.
                if (_fullScreen >= 0)
                {
                    _ret = _fullScreen != 3;
                }
                else if (_isFullScreen >= 0)
                {
                    _ret = _isFullScreen == 1;
                }

                return _ret;
            }
        }
        #region INSPECTOR FIELDS

        /// <summary>
        /// The game options menu's UI group manager.
        /// </summary>
        [SerializeField] private UIGroupManager panelMenu = default;

        /// <summary>
        /// The screen overlay (used to ensure readability in game and make the game background appear more in the background).
        /// </summary>
        [SerializeField] private Image overlayImage = default;

        #region EXTRA

        /// <summary>
        /// The hide extra texts toggle.
        /// </summary>
        [Header("Extra")]
        [SerializeField] private Toggle hideExtraTextsToggle = default;
        /// <summary>
        /// Shown by RefreshExtraSection only in beta play mode or while debug shortcuts are active.
        /// </summary>
        [SerializeField] private GameObject extraTextContainer = default;
        
        /// <summary>
        /// The toggle is set from GameOptions in Show. Its container is shown only when the current
        /// save has the "skin-idaho-grand-admiral" unlock.
        /// </summary>
        [SerializeField] private Toggle idahoEmperorSkin = default;
        [SerializeField] private GameObject idahoEmperorSkinContainer = default;

        /// <summary>
        /// Shown when either the beta/debug condition or the skin unlock holds.
        /// </summary>
        [SerializeField] GameObject[] extraSectionItems = default;

        /// <summary>
        /// Button allowing to remove all analytics data.
        /// </summary>
        [SerializeField] private Button optoutButton = default;

        /// <summary>
        /// Hidden when the menu was opened from the game menu; see OnResetPlayerSaveButtonClicked.
        /// </summary>
        [SerializeField] private GenericButton resetAllData = default;

        #endregion // EXTRA

        #region DROPDOWNS

        /// <summary>
        /// The UI selector used to select the game's language.
        /// </summary>
        [Header("Dropdowns")]
        [SerializeField] private TMP_Dropdown languageDropdown = default;
        [SerializeField] private TMP_Dropdown fpsLimiterDropdown = default;
        [SerializeField] private TMP_Dropdown aspectRatioDropdown = default;
        /// <summary>
        /// Its options line up index for index with selectableResolutions.
        /// </summary>
        [SerializeField] private TMP_Dropdown resolutionDropdown = default;
        /// <summary>
        /// Synced from IsSetToFullScreen at the end of RefreshResolutionDropdown rather than in
        /// Show.
        /// </summary>
        [SerializeField] private Toggle fullscreenToggle = default;

        #endregion //DROPDOWNS

        #region FX

        [Header("FX")]
        [SerializeField] private Toggle rimToggle = default;

        #endregion //FX

        #region SOUND

        [Header("SFX")]
        [SerializeField] private Toggle soundToggle = default;
        [SerializeField] private Slider soundSlider = default;

        #endregion //SOUND

        #region MUSIC

        [Header("Music")]
        [SerializeField] private Toggle musicToggle = default;
        [SerializeField] private Slider musicSlider = default;

        #endregion //MUSIC

        [Header("Dialog")]
        [SerializeField] private Toggle typewritingToggle = default;

        #endregion //INSPECTOR FIELDS

        #region PRIVATE ATTRIBUTES

        /// <summary>
        /// True when the menu has completed its initialization, false otherwise.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Rebuilt by RefreshResolutionDropdown in the same order as the dropdown options.
        /// OnResolutionDropdownValueChanged indexes it with the dropdown index, so the two must
        /// stay the same length.
        /// </summary>
        private List<Resolution> selectableResolutions = new List<Resolution>();

        #endregion //PRIVATE ATTRIBUTES

        #region PUBLIC ATTRIBUTES
        /// <summary>
        /// True when the menu has been opened from the game (false if it was opened from the title screen).
        /// </summary>
        public bool openedFromGameMenu;
        #endregion PUBLIC ATTRIBUTES

        #region PRIVATE ATTRIBUTES
        /// <summary>
        /// Saved by Show before time is paused, and put back by Hide.
        /// </summary>
        private float previousTimeScale = 1f;
        #endregion PRIVATE ATTRIBUTES

        #region BUILT-IN METHODS

        /// <summary>
        /// Called once at start.
        /// </summary>
        private void Start()
        {
            // Starts with the panel hidden; Show brings it up.
            panelMenu.InstantHide(false);
            // At Start initialized is still false, so syncing the toggle here does not write the
            // preference back.
            RefreshHideExtraTextsStatus();
            RefreshOptOutButton();
            GameOptions.UpdateSoundEngine();
            // Applies the stored resolution and frame limit at launch. The dropdown index returned
            // by FixFrameLimiterIfNeeded is not needed here; only its setting of targetFrameRate
            // matters.
            FixResolutionIfNeeded();
            FixFrameLimiterIfNeeded();
        }

        /// <summary>
        /// Event method invoked each frame.
        /// </summary>
        private void Update()
        {
            // Escape and back keys are handled only while the panel is fully shown.
            if (panelMenu.State == UIGroupManagerState.shown)
            {
                HandleKeyDownInMenu();
            }
            // Runs every frame, even while hidden, so the extra items follow unlocks and
            // debug-state changes.
            RefreshExtraSection();
        }

        #endregion //BUILT-IN METHODS

        /// <summary>
        /// Activate the game options menu.
        /// </summary>
        /// <param name="_fromGameMenu">
        /// True if launched from the game menu, false if launched from the title screen.
        /// </param>
        public void Show(bool _fromGameMenu)
        {
            // Cleared first because assigning isOn or value on the controls below raises their
            // change callbacks. With the flag false, those callbacks return without touching
            // preferences.
            initialized = false;
            openedFromGameMenu = _fromGameMenu;

            // The overlay and the reset-all-data button appear only when the menu was not opened
            // from the game menu.
            overlayImage.gameObject.SetActive(!openedFromGameMenu);
            resetAllData.gameObject.SetActive(!openedFromGameMenu);

            // Time.timeScale is set to 0 in this case. The previous value is kept so that Hide can
            // restore it.
            if (!openedFromGameMenu)
            {
                previousTimeScale = Time.timeScale;
                Time.timeScale = 0;
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuEnter);
            }
            panelMenu.Show();
            // Closes any language list left open from a previous display.
            languageDropdown.Hide();

            // The rim option is hidden on systems without compute shader support. Its isOn state
            // is still set from GameOptions below.
            if (!SystemInfo.supportsComputeShaders)
            {
                rimToggle.gameObject.SetActive(false);
            }
            rimToggle.isOn = GameOptions.RimEnabled;
            soundToggle.isOn = !GameOptions.SFXMuted;
            soundSlider.value = GameOptions.SFXVolume;
            musicToggle.isOn = !GameOptions.MusicMuted;
            musicSlider.value = GameOptions.MusicVolume;
            typewritingToggle.isOn = GameOptions.TypewritingEnabled;

            idahoEmperorSkin.isOn = GameOptions.IdahoSkinEmperor;

            RefreshLangageDropdown();
            RefreshFPSLimiterDropdown();
            RefreshAspectRatioDropdown();
            RefreshResolutionDropdown();
            // Set only after every control is filled, so later changes come from the player.
            initialized = true;
        }

        private void RefreshExtraSection()
        {
            // Extra items show for beta or debug sessions, or when the current save has unlocked
            // the Idaho skin. A null save counts as not unlocked.
            bool hasBetaOrDebug = GameConfig.Configuration.PlayMode == PlayMode.Beta || DebugShortcuts.IsActive;
            bool hasUnlockedIdaho = GameState.CurrentSaveState != null &&
                                    GameState.CurrentSaveState.UnlocksModel.IsUnlocked("skin-idaho-grand-admiral");
            bool showExtra = hasBetaOrDebug || hasUnlockedIdaho;

            for (int _iExtraIt = 0; _iExtraIt < extraSectionItems.Length; _iExtraIt++)
            {
                extraSectionItems[_iExtraIt].SetActive(showExtra);
            }

            idahoEmperorSkinContainer.SetActive(hasUnlockedIdaho);
            extraTextContainer.SetActive(hasBetaOrDebug);
        }

        /// <summary>
        /// Update the list of available languages.
        /// </summary>
        private void RefreshLangageDropdown()
        {
            // Options follow the order of LanguagesInGame. A language without a translation key
            // gets a null label from GetTranslatedEntryForLang.
            languageDropdown.ClearOptions();
            List<string> _labels = new List<string>();
            foreach (SupportedLanguages _lang in GameConfig.Configuration.LanguagesInGame)
            {
                _labels.Add(GetTranslatedEntryForLang(_lang.ToString()));
            }
            languageDropdown.AddOptions(_labels);
            // Selects the stored language by comparing the translated labels.
            languageDropdown.value = GetPrefNameLangIndex();
        }

        /// <summary>
        /// Function called when the player clicks on the exit cross
        /// </summary>
        public void Hide(bool _forcedSound = true)
        {
            // Cleared so that callbacks raised while the panel closes are ignored.
            initialized = false;

            // Time restore and the exit sounds both need the menu to have been opened outside the
            // game menu and _forcedSound to be true. Calling Hide(false) leaves Time.timeScale as
            // it is.
            if (!openedFromGameMenu && _forcedSound)
            {
                Time.timeScale = previousTimeScale;
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuExit);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.GameMenuButtonReturnToGame);
            }
            panelMenu.Hide();
        }

        /// <summary>
        /// Function called when the player clicks on the back button
        /// </summary>
        public void BackToGame()
        {
            // Returns to the game menu when the options were opened from it; Hide then runs with
            // its default _forcedSound of true.
            if (openedFromGameMenu)
            {
                RootScene.ActivateGameMenu(true);
            }
            Hide();
        }

        /// <summary>
        /// Watch for relevant key events, such as the player pressing ESCAPE.
        /// </summary>
        private void HandleKeyDownInMenu()
        {
            // Either the exit key or the option back key closes the menu the same way as the back
            // button.
            if (InputManager.HasExitKeyDown() || InputManager.Option_BackKeyDown())
            {
                BackToGame();
            }
        }

        /// <summary>
        /// Get the translated entry for a given language.
        /// </summary>
        /// <param name="_lang">The language for which to retrieve the translated entry.</param>
        /// <returns>The translated entry of the given language, null if the entry could not be found.</returns>
        private string GetTranslatedEntryForLang(string _lang)
        {
            // Looks up the key "cs.menu.language.selection.label." followed by the language code.
            // It returns null rather than a placeholder when the key is missing.
            string _translated = null;
            if (i18n.HasT("cs.menu.language.selection.label." + _lang))
            {
                _translated = i18n.t("cs.menu.language.selection.label." + _lang);
            }
            return _translated;
        }

        /// <summary>
        /// Get the index of the currently selected language within the dropdown items.
        /// </summary>
        /// <returns>The index of the currently selected language within the dropdown items.</returns>
        private int GetPrefNameLangIndex()
        {
            // Stays 0 when no option label matches the stored language.
            int _langIndex = 0;
            // The stored language code defaults to EN when the preference is absent.
            string _selectedLang = PlayerPrefs.GetString("SelectedLanguage", SupportedLanguages.EN.ToString());
            // The loop does not break, so if several options share the label, the last one is
            // selected.
            for (int _iOptIt = 0; _iOptIt < languageDropdown.options.Count; _iOptIt++)
            {
                // Each pass translates the stored code again and compares it with the option text.
                if (languageDropdown.options[_iOptIt].text == GetTranslatedEntryForLang(_selectedLang))
                {
                    _langIndex = _iOptIt;
                }
            }
            return _langIndex;
        }

        /// <summary>
        /// Callback to the language selection dropdown allowing to switch the game's current language.
        /// </summary>
        /// <param name="_value">The index of the selected value within the dropdown.</param> 
        public void OnLanguageChangedCB(int _value)
        {
            // Ignores the event raised when RefreshLangageDropdown sets the value.
            if (initialized)
            {
                // The enum is found again by matching the option's label against each known
                // language's translated label, in the order FR, DE, RU, ES, ZH.
                string _selectedEntry = languageDropdown.options[_value].text;
                SupportedLanguages _selectedLang;

                // FRENCH
                if (_selectedEntry == GetTranslatedEntryForLang(SupportedLanguages.FR.ToString()))
                {
                    _selectedLang = SupportedLanguages.FR;
                }
                // GERMAN
                else if (_selectedEntry == GetTranslatedEntryForLang(SupportedLanguages.DE.ToString()))
                {
                    _selectedLang = SupportedLanguages.DE;
                }
                // RUSSIAN
                else if (_selectedEntry == GetTranslatedEntryForLang(SupportedLanguages.RU.ToString()))
                {
                    _selectedLang = SupportedLanguages.RU;
                }
                // SPANISH
                else if (_selectedEntry == GetTranslatedEntryForLang(SupportedLanguages.ES.ToString()))
                {
                    _selectedLang = SupportedLanguages.ES;
                }
                // MANDARIN
                else if (_selectedEntry == GetTranslatedEntryForLang(SupportedLanguages.ZH.ToString()))
                {
                    _selectedLang = SupportedLanguages.ZH;
                }
                // ENGLISH as a failsafe fallback
                else
                {
                    // Any label that matches none of them, including a missing translation,
                    // becomes EN.
                    _selectedLang = SupportedLanguages.EN;
                }

                // The language is switched only when it differs from the current one; the
                // validation sound plays either way.
                if (_selectedLang != GameConfig.Configuration.CurrentLanguage)
                {
                    RootScene.ChangeLanguageFromMenu(_selectedLang.ToString());
                }

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen_Meta);
            }
        }

        public static bool ShouldHideExtraText()
        {
            // Extra texts are hidden when the preference is 1, and always in demo play mode.
            return PlayerPrefs.GetInt("cryingsuns.options.hideExtraTexts", 0) == 1 || GameConfig.Configuration.PlayMode == PlayMode.Demo;
        }

        private void RefreshOptOutButton()
        {
            // The opt-out button is hidden unconditionally.
            optoutButton.gameObject.SetActive(false);
        }
        public void OnResetPlayerSaveButtonClicked()
        {
            // Subscribes before displaying, so the closing of this panel reaches
            // OnResetDataPanelClosed.
            ConfirmPanel.OnPanelClosed += OnResetDataPanelClosed;
            ConfirmPanel.Display(i18n.t("cs.ui.warning"), i18n.t("cs.ui.menu.confirmation.panel.reset.all.data"),
                i18n.t("global.labels.continueAndLoseSavedRun"), i18n.t("global.buttons.cancel.label"));
        }

        private void OnResetDataPanelClosed(bool _confirmed)
        {
            // Unsubscribes first, so the handler runs once per request and later confirm panels do
            // not trigger a reset.
            ConfirmPanel.OnPanelClosed -= OnResetDataPanelClosed;
            if (_confirmed)
            {
                // Closes the menu, deletes the save, reloads state from files, then ends the run
                // with returnToMenu.
                BackToGame();
                GameState.DeleteSave();
                GameState.LoadFromFiles();
                RootScene.EndRunAndRestart(RunState.GameOverType.returnToMenu, false);
            }
        }

        #region EXTRA

        private void RefreshHideExtraTextsStatus()
        {
            bool _isHidden = ShouldHideExtraText();
            // The toggle is assigned only when it differs, which avoids raising its change event
            // needlessly.
            if (hideExtraTextsToggle.isOn != _isHidden)
            {
                hideExtraTextsToggle.isOn = _isHidden;
            }
            // Applied whether or not the toggle changed, so the debug visuals match the preference
            // at Start.
            ApplyHideExtraTexts(_isHidden);
        }

        private void ApplyHideExtraTexts(bool _hidden)
        {
            // Hiding extra texts turns the debug visuals off, and showing them turns the visuals
            // back on.
            DebugShortcuts.IsVisualActive = !_hidden;
        }

        public void OnHideExtraTextsToggle(bool _isOn)
        {
            if (initialized)
            {
                // Stored as 1 or 0, the values ShouldHideExtraText reads.
                PlayerPrefs.SetInt("cryingsuns.options.hideExtraTexts", _isOn ? 1 : 0);
                ApplyHideExtraTexts(_isOn);
            }
        }

        public void OnSkinIdahoEmperorToggle(bool _isOn)
        {
            if (initialized)
            {
                GameOptions.EnableIdahoSkinEmperor(_isOn);
            }
        }

        #endregion // EXTRA

        #region FX

        public void ToggleRim(bool _isOn)
        {
            if (initialized)
            {
                GameOptions.EnableRim(_isOn);
            }
        }

        #endregion //FX

        #region SOUND

        public void ToggleSound(bool _isOn)
        {
            if (initialized)
            {
                if (_isOn)
                {
                    GameOptions.UnmuteSFX();
                }
                else
                {
                    GameOptions.MuteSFX();
                }
            }
        }

        /// <summary>
        /// Callback to the sound volume slider allowing to change the SFX volume of the game.
        /// </summary>
        /// <param name="_volume">The new sound volume to set.</param>
        public void OnSoundVolumeChanged(float _volume)
        {
            if (initialized)
            {
                GameOptions.SetSFXVolume(_volume);
            }
        }

        #endregion //SOUND

        #region MUSIC

        public void ToggleMusic(bool _isOn)
        {
            if (initialized)
            {
                if (_isOn)
                {
                    GameOptions.UnmuteMusic();
                }
                else
                {
                    GameOptions.MuteMusic();
                }
            }
        }

        /// <summary>
        /// Callback to the music volume slider allowing to change the music volume of the game.
        /// </summary>
        /// <param name="_volume">The new music volume to set.</param>
        public void OnMusicVolumeChanged(float _volume)
        {
            if (initialized)
            {
                GameOptions.SetMusicVolume(_volume);
            }
        }

        #endregion //MUSIC

        #region DIALOG

        public void ToggleTypewriting(bool _isOn)
        {
            if (initialized)
            {
                GameOptions.EnableTypewriting(_isOn);
            }
        }

        #endregion //DIALOG

        #region RESOLUTION

        public void OnFPSLimiterDropdownValueChanged(int _value)
        {
            if (initialized)
            {
                // The dropdown index maps straight into fpsLimiterAcceptableValues because
                // RefreshFPSLimiterDropdown builds its labels in that order. The value is saved
                // and applied at once.
                int _selectedFPSLimit = PlayerPrefsTools.fpsLimiterAcceptableValues[_value];
                PlayerPrefs.SetInt("fps_limiter", _selectedFPSLimit);
                Application.targetFrameRate = _selectedFPSLimit;
            }
        }

        public void OnAspectRatioDropdownValueChanged(int _value)
        {
            if (initialized)
            {
                Vector2Int _selectedAspect = PlayerPrefsTools.supportedAspectRatios[_value];
                // Stored as "W:H", the format GetCurrentSupportedAspectRatioIndex parses; for
                // example, the pair (16, 9) is stored as "16:9".
                PlayerPrefs.SetString("screenAspectRatio", $"{_selectedAspect.x}:{_selectedAspect.y}");
                // Cropped sizes depend on the aspect ratio, so the resolution list is rebuilt
                // before the confirmation message.
                RefreshResolutionDropdown();
                ConfirmResolutionChange();
            }
        }

        public void OnResolutionDropdownValueChanged(int _value)
        {
            if (initialized)
            {
                // The dropdown index selects from selectableResolutions, whose entries follow the
                // dropdown options in order.
                Resolution _selectedResolution = selectableResolutions[_value];
                Resolution _fixedResolution = GetFixedResolution(_selectedResolution.width, _selectedResolution.height, TargetAspect);
                // The raw choice is kept so it can be selected again in the dropdown, and the
                // cropped size goes to the Screenmanager keys. The screen itself is not changed
                // here; FixResolutionIfNeeded reads these keys when Start runs.
                PlayerPrefs.SetInt("screenResolutionOptionWidth", _selectedResolution.width);
                PlayerPrefs.SetInt("screenResolutionOptionHeight", _selectedResolution.height);
                PlayerPrefs.SetInt("Screenmanager Resolution Width", _fixedResolution.width);
                PlayerPrefs.SetInt("Screenmanager Resolution Height", _fixedResolution.height);
                PlayerPrefs.SetInt("screenResolutionSet", 1);
                ConfirmResolutionChange();
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen_Meta);
            }
        }

        public void ToggleFullscreenMode(bool _isOn)
        {
            if (initialized)
            {
                // Writes 1 or 3, the values IsSetToFullScreen tells apart.
                PlayerPrefs.SetInt("Screenmanager Fullscreen mode", _isOn ? 1 : 3);
                // Marks the resolution as chosen, so FixResolutionIfNeeded uses the stored sizes
                // instead of the current screen.
                PlayerPrefs.SetInt("screenResolutionSet", 1);
                ConfirmResolutionChange();
            }
        }

        private void ConfirmResolutionChange()
        {
            // Shows an information panel with only a continue button (the second label is null).
            // No close handler is registered.
            ConfirmPanel.Display(i18n.t("cs.ui.warning"), i18n.t("cs.options.resolutionchange.message"),
    i18n.t("global.labels.continue"), null);
        }

        private void RefreshFPSLimiterDropdown()
        {
            fpsLimiterDropdown.ClearOptions();
            
            List<string> _labels = new List<string>();
            foreach (int _fps in PlayerPrefsTools.fpsLimiterAcceptableValues)
            {
                // A zero or negative limit gets the "unlimited" label; a positive one has its
                // value put into the COUNT placeholder.
                if (_fps > 0)
                {
                    _labels.Add(i18n.t("cs.ui.limitfps.option", "COUNT", _fps.ToString()));
                }
                else
                {
                    _labels.Add(i18n.t("cs.ui.limitfps.unlimited"));
                }
            }
            
            fpsLimiterDropdown.AddOptions(_labels);
            // FixFrameLimiterIfNeeded also applies targetFrameRate, so opening the menu re-applies
            // the stored limit.
            fpsLimiterDropdown.value = FixFrameLimiterIfNeeded();
        }
        public static int FixFrameLimiterIfNeeded()
        {
            int _fps;
            // A stored limit is used as it is. Without one, the default production value is used,
            // or the alternative value when the lower-cased graphics device name contains the
            // checked substring. Nothing is written to PlayerPrefs here.
            if (PlayerPrefs.HasKey("fps_limiter"))
            {
                _fps = PlayerPrefs.GetInt("fps_limiter", PlayerPrefsTools.FPS_LIMITER_PROD_VALUE);
            }
            else
            {
                _fps = PlayerPrefsTools.FPS_LIMITER_PROD_VALUE;
                if (SystemInfo.graphicsDeviceName.ToLowerInvariant().Contains("intel"))
                {
                    _fps = PlayerPrefsTools.FPS_LIMITER_INTEL_VALUE;
                }
            }

            // A stored value not in the acceptable list is replaced by the production default, so
            // the returned index refers to a listed value.
            if (Array.IndexOf(PlayerPrefsTools.fpsLimiterAcceptableValues, _fps) < 0)
            {
                _fps = PlayerPrefsTools.FPS_LIMITER_PROD_VALUE;
            }

            int _fpsDropdownIndex = Array.IndexOf(PlayerPrefsTools.fpsLimiterAcceptableValues, _fps);
            Application.targetFrameRate = _fps;
            return _fpsDropdownIndex;
        }

        private static int GetCurrentSupportedAspectRatioIndex()
        {
            // Accepts only digits, a colon and digits. A missing key, a malformed string or
            // numbers too large for int lead to the fallback below.
            var _aspectRegex = new Regex(@"^(\d+):(\d+)$");
            string _currentAspectRatioStr = PlayerPrefs.GetString("screenAspectRatio");
            Match _aspectMatch = _aspectRegex.Match(_currentAspectRatioStr);
            int _currentAspectIndex = -1;
            if (_aspectMatch.Success)
            {
                // The non-short-circuit & runs both TryParse calls.
                if (int.TryParse(_aspectMatch.Groups[1].Captures[0].Value, out int _currentW) &
                   int.TryParse(_aspectMatch.Groups[2].Captures[0].Value, out int _currentH))
                {
                    for (int _i = 0; _i < PlayerPrefsTools.supportedAspectRatios.Length; _i++)
                    {
                        Vector2Int _supported = PlayerPrefsTools.supportedAspectRatios[_i];
                        if (_supported.x == _currentW && _supported.y == _currentH)
                        {
                            _currentAspectIndex = _i;
                            break;
                        }
                    }
                }
            }

            // Falls back to the recommended ratio when nothing matched, so callers always get a
            // valid index into supportedAspectRatios.
            if (_currentAspectIndex < 0)
            {
                _currentAspectIndex = PlayerPrefsTools.RECOMMENDED_ASPECT_RATIO_INDEX;
            }

            return _currentAspectIndex;
        }

        private static float TargetAspect
        {
            get
            {
                int _currentAspectIndex = GetCurrentSupportedAspectRatioIndex();
                Vector2Int currentSupported = PlayerPrefsTools.supportedAspectRatios[_currentAspectIndex];
                // Float ratio of the pair, for example 16:9 gives about 1.7778 and 4:3 about
                // 1.3333.
                return currentSupported.x / (float)currentSupported.y;
            }
        }

        private void RefreshAspectRatioDropdown()
        {
            aspectRatioDropdown.ClearOptions();
            
            List<string> _labels = new List<string>();
            for (int _i = 0; _i < PlayerPrefsTools.supportedAspectRatios.Length; _i++)
            {
                // The recommended ratio uses its own translation key. Both keys fill the WIDTH and
                // HEIGHT placeholders.
                string _optionType = (_i == PlayerPrefsTools.RECOMMENDED_ASPECT_RATIO_INDEX) ? "cs.ui.aspectRatio.recommendedOption" : "cs.ui.aspectRatio.option";
                Vector2Int _supported = PlayerPrefsTools.supportedAspectRatios[_i];
                string _label = i18n.t(_optionType, "WIDTH", _supported.x.ToString(), "HEIGHT", _supported.y.ToString());
                _labels.Add(_label);
            }
            
            aspectRatioDropdown.AddOptions(_labels);
            aspectRatioDropdown.value = GetCurrentSupportedAspectRatioIndex();
        }

        private void RefreshResolutionDropdown()
        {
            // Read once, so every entry is cropped against the same ratio.
            float _targetAspect = TargetAspect;

            resolutionDropdown.Hide();
            List<string> _labels = new List<string>();
            selectableResolutions.Clear();
            Resolution[] _resolutions = Screen.resolutions;
            Resolution _current = Screen.currentResolution;
            // The stored raw choice defaults to the current screen size when none is saved.
            int _selectedWidth = PlayerPrefs.GetInt("screenResolutionOptionWidth", _current.width);
            int _selectedHeight = PlayerPrefs.GetInt("screenResolutionOptionHeight", _current.height);
            int _selectedDropdownIndex = 0;
            foreach (Resolution _res in _resolutions)
            {
                Resolution _fixedRes = GetFixedResolution(_res.width, _res.height, _targetAspect);
                // Entries whose cropped size is below the minimum are skipped unless
                // AllowAllResolution is set.
                if (AllowAllResolution ||
                    (_fixedRes.width >= TARGET_MIN_SCREEN_WIDTH &&
                    _fixedRes.height >= TARGET_MIN_SCREEN_HEIGHT))
                {
                    // The label is plain when cropping changes nothing. Otherwise the cropped size
                    // follows in grey; for example, at 16:9 a 1680 x 1050 entry shows
                    // "(1680x952)".
                    string _label = "";
                    if (_fixedRes.width == _res.width && _fixedRes.height == _res.height)
                    {
                        _label = $"{_res.width} x {_res.height}";
                    }
                    else
                    {
                        _label = $"{_res.width} x {_res.height} <color=#888>({_fixedRes.width}x{_fixedRes.height})</color>";
                    }

                    // Entries that differ only in something the label does not show, such as
                    // refresh rate, give the same label, and only the first is kept. This keeps
                    // selectableResolutions aligned with the labels.
                    if (!_labels.Contains(_label))
                    {
                        _labels.Add(_label);
                        selectableResolutions.Add(_res);
                        // Selects the entry whose raw size equals the stored choice; the first
                        // entry is selected when none matches.
                        if (_res.width == _selectedWidth && _res.height == _selectedHeight)
                        {
                            _selectedDropdownIndex = _labels.Count - 1;
                        }
                    }
                }
            }
            resolutionDropdown.ClearOptions();
            resolutionDropdown.AddOptions(_labels);
            resolutionDropdown.value = _selectedDropdownIndex;
            fullscreenToggle.isOn = IsSetToFullScreen;
        }

        public static void FixResolutionIfNeeded()
        {
            float _targetAspect = TargetAspect;
            bool _gotSetResolution = PlayerPrefs.HasKey("screenResolutionSet");
            bool _isFullScreen = IsSetToFullScreen;
            // Starts from the current screen resolution and replaces its size with the stored raw
            // size only after an explicit choice.
            Resolution _pickedResolution = Screen.currentResolution;
            int _pickedWidth = PlayerPrefs.GetInt("screenResolutionOptionWidth", _pickedResolution.width);
            int _pickedHeight = PlayerPrefs.GetInt("screenResolutionOptionHeight", _pickedResolution.height);
            if (_gotSetResolution)
            {
                _pickedResolution.width = _pickedWidth;
                _pickedResolution.height = _pickedHeight;
            }

            // Cropping runs on first launch, or when the chosen size does not match the target
            // ratio. A chosen size that already matches is applied unchanged.
            if (!_gotSetResolution || !MatchTargetAspect(_pickedResolution.width, _pickedResolution.height, _targetAspect))
            {
                Resolution _fixedRes = GetFixedResolution(_pickedResolution.width, _pickedResolution.height, _targetAspect);
                // When the cropped size is below 1280x720, a minimum window at the target ratio is
                // used instead. Ratios narrower than 16:9 keep a width of 1280; for 4:3 the height
                // is floor(1280 / 1.3333) = 960, giving 1280x960. Wider ratios keep a height of
                // 720 and scale the width.
                if (_fixedRes.width < TARGET_MIN_SCREEN_WIDTH || _fixedRes.height < TARGET_MIN_SCREEN_HEIGHT)
                {
                    float _minAspect = 16f / 9f;
                    if (_targetAspect < _minAspect)
                    {
                        _fixedRes = GetFixedResolution(TARGET_MIN_SCREEN_WIDTH, Mathf.FloorToInt(TARGET_MIN_SCREEN_WIDTH / _targetAspect), _targetAspect);
                    }
                    else
                    {
                        _fixedRes = GetFixedResolution(Mathf.FloorToInt(TARGET_MIN_SCREEN_HEIGHT * _targetAspect), TARGET_MIN_SCREEN_HEIGHT, _targetAspect);
                    }
                    // Only the call below becomes windowed; the fullscreen preference is not
                    // rewritten.
                    _isFullScreen = false;
                }

                if (_fixedRes.width != _pickedResolution.width || _fixedRes.height != _pickedResolution.height)
                {
                    // The raw size is kept as the option value, and the cropped size goes to the
                    // Screenmanager keys and is applied.
                    PlayerPrefs.SetInt("screenResolutionOptionWidth", _pickedResolution.width);
                    PlayerPrefs.SetInt("screenResolutionOptionHeight", _pickedResolution.height);
                    PlayerPrefs.SetInt("Screenmanager Resolution Width", _fixedRes.width);
                    PlayerPrefs.SetInt("Screenmanager Resolution Height", _fixedRes.height);
                    _pickedResolution = _fixedRes;
                }

                // Marks the choice as made, so later launches take the stored-size path.
                PlayerPrefs.SetInt("screenResolutionSet", 1);
            }

            Screen.SetResolution(_pickedResolution.width, _pickedResolution.height, _isFullScreen);
            // Fullscreen uses FullScreenWindow mode rather than exclusive mode.
            Screen.fullScreenMode = _isFullScreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        private static bool MatchTargetAspect(int _width, int _height, float _targetScreenAspect)
        {
            // Mathf.Approximately has a very small tolerance, so 1366x768 (about 1.7786) does not
            // count as 16:9 (about 1.7778).
            return Mathf.Approximately(_width / (float)_height, _targetScreenAspect);
        }

        /// <summary>
        /// Crops the given size to the largest size of the target ratio that fits inside it. The
        /// refresh rate is taken from the current screen.
        /// </summary>
        private static Resolution GetFixedResolution(int _width, int _height, float _targetScreenAspect)
        {
            int _origW = _width;
            int _origH = _height;
            float _preferredTargetAspect = _width / (float)_height;
            if (!MatchTargetAspect(_width, _height, _targetScreenAspect))
            {
                // A wider size keeps its height and loses width: 1366x768 at 16:9 gives floor(768
                // * 1.7778) = 1365, so the result is 1365x768. A taller size keeps its width and
                // loses height.
                if (_preferredTargetAspect > _targetScreenAspect)
                {
                    _origW = Mathf.FloorToInt(_height * _targetScreenAspect);
                }
                else
                {
                    _origH = Mathf.FloorToInt(_width / _targetScreenAspect);
                }
                // Kept so the rounding below can be undone if it ever goes past the original
                // height.
                int _prev = _origH;

                // An odd cropped height is raised to the next multiple of 8, but never beyond the
                // original height. For 1680x1050 at 16:9 the cropped height is 945, which is
                // raised to 952, so the result is 1680x952. In the width-cropping branch the
                // height is the original one, so the loop stops at once.
                if (_origH % 2 != 0)
                {
                    while (_origH < _height && _origH % 8 != 0)
                    {
                        ++_origH;
                    }
                }
                if (_origH > _height)
                {
                    _origH = _prev;
                }
            }

            Resolution _fixedRes = new Resolution()
            {
                width = _origW,
                height = _origH,
                refreshRate = Screen.currentResolution.refreshRate
            };
            return _fixedRes;
        }

        #endregion //RESOLUTION
    }
}
