/*
 * Central list of PlayerPrefs key names and option tables for display, frame rate, audio, language
 * and UX flags, plus helpers that flush and reset preferences. DeleteAllUserPreferences forwards
 * to DeleteUXRelatedPrefs.
 */
using CryingSuns;
using UnityEngine;

/// Keep all hardcoded paths in 1 file.
public static class PlayerPrefsTools {

    public const string FX_RIM_PREFNAME = "fx_rim_enabled";

    public const string SCREEN_WIDTH_PREFNAME = "Screenmanager Resolution Width";
    public const string SCREEN_HEIGHT_PREFNAME = "Screenmanager Resolution Height";
    public const string SCREEN_FULLSCREEN_2017_PREFNAME = "Screenmanager Is Fullscreen mode";
    public const string SCREEN_FULLSCREEN_PREFNAME = "Screenmanager Fullscreen mode";
    public const string SCREEN_RESOLUTION_SET_PREFNAME = "screenResolutionSet";
    public const string SCREEN_RESOLUTION_SELECTED_OPTION_WIDTH_PREFNAME = "screenResolutionOptionWidth";
    public const string SCREEN_RESOLUTION_SELECTED_OPTION_HEIGHT_PREFNAME = "screenResolutionOptionHeight";

    public const string SCREEN_ASPECT_RATIO_PREFNAME = "screenAspectRatio";
    /// <summary>
    /// RECOMMENDED_ASPECT_RATIO_INDEX points into this array; index 2 is 16:9.
    /// </summary>
    public static Vector2Int[] supportedAspectRatios = {
        new Vector2Int(4, 3),
        new Vector2Int(16, 10),
        new Vector2Int(16, 9),
        new Vector2Int(21, 9),
        new Vector2Int(32, 9),
    };
    public const int RECOMMENDED_ASPECT_RATIO_INDEX = 2;

    public const string FPS_LIMITER_PREFNAME = "fps_limiter";
    public static int[] fpsLimiterAcceptableValues = { 30, 60, 120, -1 };
    public const int FPS_LIMITER_PROD_VALUE = 60;
    public const int FPS_LIMITER_INTEL_VALUE = 30;

    public const string SFX_MUTED_PREFNAME = "sfx_muted";
    public const string SFX_VOLUME_PREFNAME = "sfx_volume";

    public const string MUSIC_MUTED_PREFNAME = "music_muted";
    public const string MUSIC_VOLUME_PREFNAME = "music_volume";

    ////////////////////////////////

    public const string PREFNAME_LANG = "SelectedLanguage";

    public const string PLAYER_PREFS_DISCLAIMER_SEEN = "dataDisclaimerSeen";
    public const string HIDE_EXTRA_TEXTS_PREFNAME = "cryingsuns.options.hideExtraTexts";
    public const string DEBUG_ACTIVATION_KEY = "cs.debug.activation";
    public const string TYPEWRITING_KEY = "typewritingOn";

    public const string IDAHO_SKIN_KEY = "idahoSkinKey";

    // Methods.

    public static void Save()
    {
        // Writes changed preferences to disk, including deletions made by the methods below.
        PlayerPrefs.Save();
    }

    public static void DeleteAllUserPreferences () {
        DeleteUXRelatedPrefs();
    }

    /// <summary>
    /// Removes only the listed keys. Others, such as the aspect ratio, FPS limiter, typewriting,
    /// skin and selected resolution option keys, keep their values.
    /// </summary>
    public static void DeleteUXRelatedPrefs () {
        PlayerPrefs.DeleteKey(PLAYER_PREFS_DISCLAIMER_SEEN);
        PlayerPrefs.DeleteKey(DEBUG_ACTIVATION_KEY);
        PlayerPrefs.DeleteKey(HIDE_EXTRA_TEXTS_PREFNAME);
        PlayerPrefs.DeleteKey(PREFNAME_LANG);
        
        PlayerPrefs.DeleteKey(FX_RIM_PREFNAME);

        PlayerPrefs.DeleteKey(SCREEN_WIDTH_PREFNAME);
        PlayerPrefs.DeleteKey(SCREEN_HEIGHT_PREFNAME);
        PlayerPrefs.DeleteKey(SCREEN_FULLSCREEN_2017_PREFNAME);
        PlayerPrefs.DeleteKey(SCREEN_RESOLUTION_SET_PREFNAME);

        PlayerPrefs.DeleteKey(SFX_MUTED_PREFNAME);
        PlayerPrefs.DeleteKey(SFX_VOLUME_PREFNAME);

        PlayerPrefs.DeleteKey(MUSIC_MUTED_PREFNAME);
        PlayerPrefs.DeleteKey(MUSIC_VOLUME_PREFNAME);
    }
}
