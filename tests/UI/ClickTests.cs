using CryingSuns.Exploration;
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
			Engine.SetSerialized(dropdown, "m_Template", template);
			dropdownRect.gameObject.SetActive(true);

			Assert.True(events.Click(dropdownRect.gameObject));
			Transform list = dropdownRect.Find("Dropdown List");
			Transform blocker = canvas.Find("Blocker");
			Assert.NotNull(list);
			Assert.Equal(4, blocker.GetComponent<Canvas>().sortingOrder);

			events.Click(blocker.gameObject, PointerEventData.InputButton.Right);
			blocker.GetComponent<Button>().interactable = false;
			events.Click(blocker.gameObject);
			Engine.Step();
			Assert.True(list != null);

			blocker.GetComponent<Button>().interactable = true;
			events.Click(blocker.gameObject);
			Engine.Step();
			Assert.True(list == null);
			Assert.True(blocker == null);
		}

		[Fact]
		public void ClickOnAChildGraphicReachesTheGameClickTriggerAbove()
		{
			Engine.Reset();
			EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
			RectTransform canvas = NewUI("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
			RectTransform button = NewUI("SoundButton", canvas, typeof(WwiseTriggerPointerClick));
			RectTransform icon = NewUI("Icon", button, typeof(Image));
			int triggers = 0;
			button.GetComponent<WwiseTriggerPointerClick>().triggerDelegate = _ => triggers++;

			Assert.True(events.Click(icon.gameObject));
			Assert.Equal(1, triggers);
		}

		private static RectTransform NewUI(string _name, Transform _parent, params System.Type[] _components)
		{
			RectTransform rect = new GameObject(_name).AddComponent<RectTransform>();
			rect.SetParent(_parent, false);
			rect.sizeDelta = new Vector2(100f, 100f);
			foreach (System.Type component in _components)
			{
				rect.gameObject.AddComponent(component);
			}
			return rect;
		}
	}
}
