/*
 * Drives clicks through an EventSystem and a GraphicRaycaster on UI built in code. One test checks
 * that TMPDropDownWithoutStupidCanvas opens its list with a blocker one sorting order below the
 * canvas, and that only a left click on an interactable blocker closes it. The other checks that a
 * click on a GenericButton's child label reaches the button, calling its listeners and playing the
 * validate sound only while the button is interactable.
 */
using CryingSuns.Exploration;
using CryingSuns.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.UI
{
	[Collection("Engine")]
	public class ClickTests
	{
		[Fact]
		public void ClickOnTheDropdownOpensItsListAndAClickOnTheGameBlockerClosesItUnlessTheBlockerIsNotInteractable()
		{
			Engine.Reset();
			EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
			RectTransform canvas = NewUI("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
			canvas.GetComponent<Canvas>().sortingOrder = 5;
			RectTransform dropdownRect = NewUI("Dropdown", canvas, typeof(Image));
			dropdownRect.gameObject.SetActive(false);
			TMPDropDownWithoutStupidCanvas dropdown = dropdownRect.gameObject.AddComponent<TMPDropDownWithoutStupidCanvas>();
			RectTransform template = NewUI("Template", dropdownRect, typeof(Image));
			template.gameObject.SetActive(false);
			// m_Template is assigned while the dropdown is inactive, so it is in place when the
			// component starts.
			Engine.SetSerialized(dropdown, "m_Template", template);
			dropdownRect.gameObject.SetActive(true);

			Assert.True(events.Click(dropdownRect.gameObject));
			Transform list = dropdownRect.Find("Dropdown List");
			Transform blocker = canvas.Find("Blocker");
			Assert.NotNull(list);
			// The canvas sorts at 5, so the blocker sits one below it at 4.
			Assert.Equal(4, blocker.GetComponent<Canvas>().sortingOrder);

			// A right click does not close the list, and neither does a left click while the
			// blocker is not interactable.
			events.Click(blocker.gameObject, PointerEventData.InputButton.Right);
			blocker.GetComponent<Button>().interactable = false;
			events.Click(blocker.gameObject);
			Engine.Step();
			// Unity's overloaded == reports destroyed objects as null; Engine.Step lets any
			// pending destruction happen before the check.
			Assert.True(list != null);

			blocker.GetComponent<Button>().interactable = true;
			events.Click(blocker.gameObject);
			Engine.Step();
			Assert.True(list == null);
			Assert.True(blocker == null);
		}

		[Fact]
		public void ClickOnTheLabelOfAGameButtonCallsItsListenersAndPlaysItsSoundOnlyWhenInteractable()
		{
			Engine.Reset();
			EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
			RectTransform canvas = NewUI("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
			RectTransform buttonRect = NewUI("Button", canvas, typeof(Image), typeof(GenericButton));
			RectTransform label = NewUI("Label", buttonRect, typeof(Image));
			GenericButton button = buttonRect.GetComponent<GenericButton>();
			int clicks = 0;
			int gameClicks = 0;
			button.onClick.AddListener(() => clicks++);
			button.onPointerClicked += _ => gameClicks++;

			// The label has only an Image, so the click passes up to the button that handles it.
			events.Click(label.gameObject);
			Assert.Equal(1, clicks);
			Assert.Equal("Play_UI_Validate_Gen", AkSoundEngine.Posted[AkSoundEngine.Posted.Count - 1].eventName);

			button.interactable = false;
			events.Click(label.gameObject);
			Assert.Equal(1, clicks);
			// onPointerClicked counts every click, interactable or not, while onClick stays at 1;
			// the posted sound switches to the impossible-action one.
			Assert.Equal(2, gameClicks);
			Assert.Equal("Play_UI_Action_Impossible_Gen", AkSoundEngine.Posted[AkSoundEngine.Posted.Count - 1].eventName);
		}

		private static RectTransform NewUI(string _name, Transform _parent, params System.Type[] _components)
		{
			RectTransform rect = new GameObject(_name).AddComponent<RectTransform>();
			rect.SetParent(_parent, false);
			// A 100 by 100 size gives raycasts from Click an area to hit.
			rect.sizeDelta = new Vector2(100f, 100f);
			foreach (System.Type component in _components)
			{
				rect.gameObject.AddComponent(component);
			}
			return rect;
		}
	}
}
