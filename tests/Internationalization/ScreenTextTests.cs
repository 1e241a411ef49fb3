/*
 * Builds the defeat screen, the loading screen's chapter display and the options menu in the test
 * engine, and checks the English text each one shows. It then checks that some keys used only
 * during a run or a fight exist in the loaded pack. NewPart creates a UI child, attaches a
 * component, and writes it into the named serialized field of its owner, the way a scene wires its
 * references. Objects stay inactive while their fields are set, so each component first runs with
 * all its references in place.
 */
using System.Linq;
using CryingSuns.GameOver;
using CryingSuns.Host;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Internationalization
{
	[Collection("Engine")]
	public class ScreenTextTests
	{
		/// <summary>
		/// The RectTransform is added before the component, so UI components sit on a UI transform.
		/// The child is named after the field it fills, which is how buttonPanel is found again
		/// below.
		/// </summary>
		private static T NewPart<T>(object _owner, string _field, Transform _parent) where T : Component
		{
			GameObject part = new GameObject(_field);
			part.AddComponent<RectTransform>();
			part.transform.SetParent(_parent, false);
			T component = part.AddComponent<T>();
			Engine.SetSerialized(_owner, _field, component);
			return component;
		}

		[Fact]
		public void TheDefeatChapterAndOptionsScreensReadTheirEnglishTexts()
		{
			Engine.Reset();
			i18n.CleanSingleton();
			// The defeat screen opened on its own (the game's confined mode): the game's configuration and a new save.
			GameObject defeatScene = new GameObject("Defeat");
			defeatScene.SetActive(false);
			Configuration configuration = Resources.Load<Configuration>("Configuration");
			Engine.SetSerialized(defeatScene.AddComponent<ConfigurationHolder>(), "gameConfig", configuration);
			// (The start data is not shipped yet: a new save needs a story configuration, empty.)
			Engine.SetSerialized(configuration, "normalStoryConfiguration", ScriptableObject.CreateInstance<StoryConfiguration>());
			DefeatController defeat = defeatScene.AddComponent<DefeatController>();
			NewPart<UIGroupManager>(defeat, "defeatPanel", defeatScene.transform).gameObject.AddComponent<CanvasGroup>();
			TMP_Text defeatText = NewPart<TextMeshProUGUI>(defeat, "defeatFeedbackText", defeatScene.transform);
			foreach (string part in new[] { "buttonPanel", "demoSpecificContent", "betaSpecificContent" })
			{
				NewPart<RectTransform>(defeat, part, defeatScene.transform);
			}
			// The restart button is placed inside buttonPanel, found by the name NewPart gave it.
			GameObject restart = new GameObject("restartAfterDefeatButton");
			restart.transform.SetParent(defeatScene.transform.Find("buttonPanel"), false);
			Engine.SetSerialized(defeat, "restartAfterDefeatButton", restart);
			defeatScene.SetActive(true);
			// The save is created after activation and before the step; the feedback text is read
			// only after that step.
			GameState.NewSaveState();
			Engine.Step();
			Assert.Equal("Your ship is lost. The run is over.", defeatText.text);

			// BuildRootScene creates the loading controller that FindObjectOfType picks up next.
			Program.BuildRootScene();
			LoadingController loading = Object.FindObjectOfType<LoadingController>();
			TMP_Text Text(string _name) => loading.transform.Find(_name).GetComponent<TMP_Text>();

			// With 1 and 2, the chapter line reads Chapter 2 and the sector line starts with
			// Sector 1 /. The title is checked against the translated chapter-two name in upper
			// case, not a fixed string.
			loading.ShowSector(1, 2, null, true);
			Assert.Equal("Chapter 2", Text("chapterText").text);
			Assert.Equal(i18n.t("cs.chapter.two.name").ToUpper(), Text("chapterTitle").text);
			Assert.StartsWith("Sector 1 / ", Text("nextSectorText").text);

			// The options menu as the menus hold it: its panel, its dropdowns and its toggles.
			GameObject menuObject = new GameObject("GameOptionsMenu");
			menuObject.SetActive(false);
			GameOptionsMenu menu = menuObject.AddComponent<GameOptionsMenu>();
			NewPart<UIGroupManager>(menu, "panelMenu", menuObject.transform).gameObject.AddComponent<CanvasGroup>();
			NewPart<Image>(menu, "overlayImage", menuObject.transform);
			NewPart<GenericButton>(menu, "resetAllData", menuObject.transform);
			foreach (string toggle in new[] { "rimToggle", "soundToggle", "musicToggle", "typewritingToggle", "idahoEmperorSkin", "fullscreenToggle" })
			{
				NewPart<Toggle>(menu, toggle, menuObject.transform);
			}
			NewPart<Slider>(menu, "soundSlider", menuObject.transform);
			NewPart<Slider>(menu, "musicSlider", menuObject.transform);
			TMP_Dropdown[] dropdowns = new[] { "languageDropdown", "fpsLimiterDropdown", "aspectRatioDropdown", "resolutionDropdown" }
				.Select(_field => NewPart<TMP_Dropdown>(menu, _field, menuObject.transform)).ToArray();
			menuObject.SetActive(true);

			menu.Show(true);
			// English is the only language offered, and the frame-rate choices are exactly these
			// four, in this order.
			Assert.Equal(new[] { "English" }, dropdowns[0].options.Select(_option => _option.text));
			Assert.Equal(new[] { "30 FPS", "60 FPS", "120 FPS", "Unlimited" }, dropdowns[1].options.Select(_option => _option.text));
			// The third aspect ratio is the recommended 16:9, and every option must begin with two
			// integers around a colon.
			Assert.Equal("16:9 (recommended)", dropdowns[2].options[2].text);
			Assert.All(dropdowns[2].options, _option => Assert.Matches(@"^\d+:\d+", _option.text));

			// The star map's first and last systems and the fight's feedback need a run or a fight: their texts read as text.
			foreach (string key in new[] { "cs.navigation.system.entry.sector.1", "cs.navigation.system.exit.sector.4", "cs.fight.feedback.resist", "cs.fight.feedback.noeffect" })
			{
				// HasT only checks that the key exists in the pack; the wording is not compared.
				Assert.True(i18n.HasT(key), key);
			}
		}
	}
}
