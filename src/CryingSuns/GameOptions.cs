/*
 * Static accessors over PlayerPrefs for audio, visual and skin options. Each getter reads
 * PlayerPrefs on every access, falling back to a default when the key is missing: unmuted, full
 * volume, rim and typewriting on, classic skin. Audio setters write the value and then push the
 * effective music and SFX volumes to Wwise RTPCs.
 */
using UnityEngine;

namespace CryingSuns
{
    public class GameOptions
    {
        public static bool SFXMuted => PlayerPrefs.GetInt("sfx_muted", 0) == 1;
        public static float SFXVolume => PlayerPrefs.GetFloat("sfx_volume", 1);

        public static bool MusicMuted => PlayerPrefs.GetInt("music_muted", 0) == 1;
        public static float MusicVolume => PlayerPrefs.GetFloat("music_volume", 1);

        /// <summary>
        /// The rim effect also requires compute shader support, so it reads as off on hardware
        /// without it, whatever was saved.
        /// </summary>
        public static bool RimEnabled => PlayerPrefs.GetInt("fx_rim_enabled", 1) == 1
                                                && SystemInfo.supportsComputeShaders;

        public static bool TypewritingEnabled => PlayerPrefs.GetInt("typewritingOn", 1) == 1;

        public static string IdahoSkin => PlayerPrefs.GetString("idahoSkinKey", "skin-idaho-classic");
        public static bool IdahoSkinEmperor => IdahoSkin == "skin-idaho-grand-admiral";

        public static void UpdateSoundEngine()
        {
            // Muting sends 0 but keeps the stored volume, so unmuting a saved 0.6 restores 0.6.
            float MusicVolumeGoal = MusicMuted ? 0 : MusicVolume;
            AkSoundEngine.SetRTPCValue("Music_Volume", MusicVolumeGoal);

            float SoundVolumeGoal = SFXMuted ? 0 : SFXVolume;
            AkSoundEngine.SetRTPCValue("SFX_Volume", SoundVolumeGoal);
        }

        public static void SetMusicVolume(float _volume)
        {
            PlayerPrefs.SetFloat("music_volume", _volume);
            UpdateSoundEngine();
        }

        public static void MuteMusic()
        {
            PlayerPrefs.SetInt("music_muted", 1);
            UpdateSoundEngine();
        }

        public static void UnmuteMusic()
        {
            PlayerPrefs.SetInt("music_muted", 0);
            UpdateSoundEngine();
        }

        public static void SetSFXVolume(float _volume)
        {
            PlayerPrefs.SetFloat("sfx_volume", _volume);
            UpdateSoundEngine();
        }

        public static void MuteSFX()
        {
            PlayerPrefs.SetInt("sfx_muted", 1);
            UpdateSoundEngine();
        }

        public static void UnmuteSFX()
        {
            PlayerPrefs.SetInt("sfx_muted", 0);
            UpdateSoundEngine();
        }

        /// <summary>
        /// Only writes the preference; the rim and typewriting setters do not update the sound
        /// engine.
        /// </summary>
        public static void EnableRim(bool _enable)
        {
            PlayerPrefs.SetInt("fx_rim_enabled", _enable ? 1 : 0);
        }

        public static void EnableTypewriting(bool _enable)
        {
            PlayerPrefs.SetInt("typewritingOn", _enable ? 1 : 0);
        }

        public static void EnableIdahoSkinEmperor(bool _enable)
        {
            if (_enable)
            {
                PlayerPrefs.SetString("idahoSkinKey", "skin-idaho-grand-admiral");
            }
            else
            {
                // Deleting the key makes IdahoSkin fall back to its "skin-idaho-classic" default.
                PlayerPrefs.DeleteKey("idahoSkinKey");
                return;
            }
        }
    }
}
