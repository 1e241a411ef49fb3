/*
 * Sets game-wide state at startup through two methods Unity runs on load. One picks the language
 * from PlayerPrefs or the system language and configures DOTween. The other builds a version
 * string from the application version, the play mode and, when present, the cloud build manifest.
 */
using UnityEngine;
using System;
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections.Generic;
using MiniJSON;

namespace CryingSuns {
    public static class GlobalGameSettings {
        private static string versionId;
        public static string VersionId {
            get {
                return versionId;
            }
        }

        [RuntimeInitializeOnLoadMethod()]
        private static void GlobalSettingsInitializer() {
            // The detected language is computed even when a saved choice exists, because it is
            // evaluated as the default argument.
            var defaultLanguage = PlayerPrefs.GetString("SelectedLanguage", GetDetectedDefaultLanguage());
            RootScene.ChangeGameLanguage(defaultLanguage);
            var tweenSettings = Resources.Load<DOTweenSettings>("DOTweenSettings");
            // Safe mode is on in builds and off in the editor. Capacity is raised to 2048 tweeners
            // and 2048 sequences.
            tweenSettings.useSafeMode = !Application.isEditor;
            DOTween.SetTweensCapacity(2048, 2048);
        }

        [RuntimeInitializeOnLoadMethod()]
        private static void InitVersionId() {
            versionId = Application.version;
            if (GameConfig.Configuration.PlayMode != PlayMode.Normal) {
                versionId += " - " + GameConfig.Configuration.PlayMode + " - ";
            }

            // Without the manifest the id ends in .local: version 1.0 in Normal mode gives
            // "1.0.local".
            TextAsset cloudManifestAsset = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");
            if (cloudManifestAsset == null) {
                versionId += ".local";
                return;
            }
            Dictionary<string, object> parsedResult = Json.Deserialize(cloudManifestAsset.text) as Dictionary<string, object>;
            // Target name and build number are appended in the order the parsed dictionary yields
            // them, for example "1.0.win.42".
            foreach (var pair in parsedResult) {
                string value = pair.Value != null ? pair.Value.ToString() : "";
                if (pair.Key == "cloudBuildTargetName") {
                    versionId += "." + value;
                }

                if (pair.Key == "buildNumber") {
                    versionId += "." + value;
                }
            }        
        }


        private static string GetDetectedDefaultLanguage() {
            var selectedLanguage = SupportedLanguages.UNKNOWN;

            if(selectedLanguage == SupportedLanguages.UNKNOWN) {
                switch (Application.systemLanguage) {
                    case SystemLanguage.ChineseSimplified:
                        selectedLanguage = SupportedLanguages.ZH;
                        break;
                    case SystemLanguage.French:
                        selectedLanguage = SupportedLanguages.FR;
                        break;
                    case SystemLanguage.German:
                        selectedLanguage = SupportedLanguages.DE;
                        break;
                    case SystemLanguage.Spanish:
                        selectedLanguage = SupportedLanguages.ES;
                        break;
                    case SystemLanguage.Russian:
                        selectedLanguage = SupportedLanguages.RU;
                        break;
                    case SystemLanguage.English:
                    case SystemLanguage.ChineseTraditional:
                        selectedLanguage = SupportedLanguages.EN;
                        break;
                }
            }

            // Traditional Chinese is already mapped to EN above. Any unmapped system language, or
            // one missing from LanguagesInGame, also ends as EN, so a German system without DE
            // gives "EN".
            if (selectedLanguage == SupportedLanguages.UNKNOWN || !GameConfig.ProdConfiguration.LanguagesInGame.Contains(selectedLanguage)) {
                selectedLanguage = SupportedLanguages.EN;
            }

            return selectedLanguage.ToString();
        }
    }
}
