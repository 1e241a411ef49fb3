/*
 * Shows two tutorials and pages through each one by clicking its panel, checking every page's text
 * and its step counter. The root scene, an empty story configuration and a new save are set up
 * first. An EventSystem and a GraphicRaycaster on the canvas let the simulated click reach the
 * panel. BuildTutorialPanel is internal, so other test classes can build the same panel.
 */
using System.Collections.Generic;
using CryingSuns.Host;
using CryingSuns.Tests.NewGame;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tutorial;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Internationalization
{
	[Collection("Engine")]
	public class TutorialTests
	{
		// The tutorial panel as the game's scenes hold it: a clickable group over a dialog window, its texts, and one
		// item (a mask and an anchor) for each tutorial it shows.
		internal static TutorialController BuildTutorialPanel(Transform _canvas, params TutorialKey[] _keys)
		{
			// The panel stays inactive until every field and item is set, so the controller first
			// runs with its references in place.
			RectTransform panel = Scenes.Ui<RectTransform>("Tutorial", _canvas);
			panel.gameObject.SetActive(false);
			panel.gameObject.AddComponent<Image>();
			panel.gameObject.AddComponent<UIGroupManager>();
			TutorialController tutorial = panel.gameObject.AddComponent<TutorialController>();
			Engine.SetSerialized(tutorial, "dialogWindow", Scenes.Ui<UIGroupManager>("DialogWindow", panel));
			Engine.SetSerialized(tutorial, "tutorialText", Scenes.Ui<TextMeshProUGUI>("Text", panel));
			Engine.SetSerialized(tutorial, "stepsText", Scenes.Ui<TextMeshProUGUI>("Steps", panel));
			Engine.SetSerialized(tutorial, "clickIndicator", Scenes.Ui<RectTransform>("ClickIndicator", panel).gameObject);
			Image image = Scenes.Ui<Image>("Image", panel);
			// One Image fills two fields: its GameObject as the container and the component as the
			// picture.
			Engine.SetSerialized(tutorial, "tutorialImageContainer", image.gameObject);
			Engine.SetSerialized(tutorial, "tutorialImage", image);
			List<TutorialItem> items = new List<TutorialItem>();
			foreach (TutorialKey key in _keys)
			{
				// Masks and anchors hang from the canvas, not the panel. Each item gets an empty
				// image array rather than null.
				items.Add(new TutorialItem { tutorialKey = key, mask = Scenes.Ui<UIGroupManager>("Mask-" + key, _canvas), anchor = Scenes.Ui<RectTransform>("Anchor-" + key, _canvas), images = new Sprite[0] });
			}
			Engine.SetSerialized(tutorial, "tutorialItems", items);
			panel.gameObject.SetActive(true);
			return tutorial;
		}

		[Fact]
		public void TwoTutorialsShowTheirPagesOneClickAtATimeWithTheStepCounter()
		{
			Engine.Reset();
			i18n.CleanSingleton();
			Program.BuildRootScene();
			// The start data (story configuration) is not shipped yet: a new save needs one, empty.
			Engine.SetSerialized(GameConfig.Configuration, "normalStoryConfiguration", ScriptableObject.CreateInstance<StoryConfiguration>());
			GameState.NewSaveState();
			EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
			Transform canvas = Scenes.Ui<Canvas>("Canvas", null).transform;
			canvas.gameObject.AddComponent<GraphicRaycaster>();
			TutorialController tutorial = BuildTutorialPanel(canvas, TutorialKey.navigation_all, TutorialKey.pause);
			TMP_Text text = tutorial.transform.Find("Text").GetComponent<TMP_Text>();
			TMP_Text steps = tutorial.transform.Find("Steps").GetComponent<TMP_Text>();

			foreach (TutorialKey key in new[] { TutorialKey.navigation_all, TutorialKey.pause })
			{
				// Both keys must start; the second starts only after the first has closed.
				Assert.True(TutorialController.TryStartTutorial(key));
				List<string> pages = new List<string>();
				List<string> counters = new List<string>();
				// Each pass runs 200 steps, records the page and counter, then clicks the panel.
				// The cap of 10 ends the loop even if the panel never closes.
				while (tutorial.TutorialIsVisible && pages.Count < 10)
				{
					Engine.Run(200);
					pages.Add(text.text);
					counters.Add(steps.text);
					events.Click(tutorial.gameObject);
				}

				// Between 2 and 9 pages means at least one click turned a page and the tutorial
				// closed before the cap.
				Assert.InRange(pages.Count, 2, 9);
				for (int i = 0; i < pages.Count; i++)
				{
					// Page i uses key cs.tutorial.<key>.<i>, and its counter reads i + 1 / total;
					// for example, 1 / 3 on the first of three pages.
					Assert.Equal(i18n.t("cs.tutorial." + key + "." + i), pages[i]);
					Assert.DoesNotContain("MT:", pages[i]);
					Assert.Equal((i + 1) + " / " + pages.Count, counters[i]);
				}
				// Once its last page is clicked away, the tutorial counts as seen.
				Assert.True(TutorialController.HasSeenTutorial(key));
			}
		}
	}
}
