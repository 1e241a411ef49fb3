/*
 * Debug panel that lists every production event not tagged special=wip, narrowed by an id
 * substring, and lets a tester launch any of them. Picking an entry or pressing Next or Retry
 * builds a fresh POI in the player's current system, gives it the chosen event, and sends
 * exploration to it. Each entry's number is its index in definitions, which SelectEvent and the
 * toggle callbacks share.
 */
using CryingSuns.Events;
using CryingSuns.Navigation;
using CryingSuns.Tools;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Exploration {
	public class DebugEventSelector : MonoBehaviour {
		[SerializeField] private TMP_Text messageText = null;
		[SerializeField] private GameObject listItemPrefab = null;
		[SerializeField] private ToggleGroup toggleGroup = null;
		[SerializeField] private ScrollRect scrollRect = null;
		[SerializeField] private TMP_InputField filterInput = null;
		[SerializeField] private Toggle isSun = null;
		[SerializeField] private Toggle hasShop = null;

		private List<EventDefinition> definitions = null;
		/// <summary>
		/// Set while SelectInList turns a toggle on, so that toggle's change handler does not start
		/// the event a second time.
		/// </summary>
		private bool programmaticallySettingDropdownValue = false;

		/// <summary>
		/// -1 means nothing is chosen yet, so Next goes to index 0.
		/// </summary>
		private int eventIndex = -1;

		private void Awake() {
			BuildPossibleEventList();
			filterInput.onValueChanged.AddListener(OnInputValueChangedCb);
		}

		private void OnInputValueChangedCb(string _value) {
			// Restarting the named coroutine debounces typing: the list is rebuilt only after 0.3
			// s of real time with no further edits. Stopping by name works only on coroutines
			// started by name, so both calls must use the string form.
			StopCoroutine("BuildPossibleEventListCoroutine");
			StartCoroutine("BuildPossibleEventListCoroutine");
		}

		System.Collections.IEnumerator BuildPossibleEventListCoroutine() {
			yield return new WaitForSecondsRealtime(0.3f);
			BuildPossibleEventList();
		}

		private void OnEnable() {
			StartCoroutine(EnableCoroutine());
		}

		System.Collections.IEnumerator EnableCoroutine() {
			yield return new WaitForEndOfFrame();

			messageText.text = "";

			if (GameState.HasPlayerState && GameState.PlayerState.CurrentPOIInitialized) {
				EventDefinition d = GameState.PlayerState.CurrentPOI.EventDefinition;

				if (definitions.Contains(d)) {
					int currentIndex = definitions.IndexOf(d);
					// Highlights the current POI's event without replaying it.
					SelectEvent(currentIndex, false);
				}
				else {
					messageText.text = "Current poi Event not in list (is it a story event?)";
				}
			}
		}

		/// <summary>
		/// Toggles built for the current list, indexed the same as definitions.
		/// </summary>
		List<Toggle> items = new List<Toggle>();

		private void BuildPossibleEventList() {
			ClearItemList();

			TagFilter tf = (TagFilter)"!special=wip";
			definitions = new List<EventDefinition>();
			items.Clear();

			tf.FilterAndFill(GameConfig.ProdDefinitions.Events, definitions);
		
			if (!string.IsNullOrEmpty(filterInput.text)) {
				// The i-- after RemoveAt re-checks the element that shifted into slot i. The match
				// is case-sensitive.
				for (int i = 0; i < definitions.Count; i++) {
					if (!definitions[i].Id.Contains(filterInput.text)) {
						definitions.RemoveAt(i);
						i--;
					}
				}
			}

			// Sorting before the items are built keeps each item's index equal to its definitions
			// index.
			definitions.Sort((_a, _b) => {
				return _a.Id.CompareTo(_b.Id);
			});

			int count = 0;
			foreach (EventDefinition d in definitions) {
				// A per-iteration copy, so each listener captures its own index rather than the
				// final count.
				int currentIndex = count;

				// Clones are siblings of the template, which ClearItemList leaves in place.
				GameObject newListItem = Instantiate(listItemPrefab, listItemPrefab.transform.parent);

				newListItem.GetComponentInChildren<TMP_Text>(true).text = count + "_" + d.Id;

				if (d.HasStoryTag) {
					newListItem.GetComponentInChildren<TMP_Text>(true).color = Color.blue;
				}

				Toggle newListItemToggle = newListItem.GetComponentInChildren<Toggle>(true);
				items.Add(newListItemToggle);

				newListItemToggle.group = toggleGroup;
				newListItemToggle.onValueChanged.AddListener((_x) => {
					if (_x) OnDropDownValueSelected(currentIndex);
				});

				newListItem.SetActive(true);

				count++;
			}

		}

		private void SelectInList(int _itemToSelect) {
			items[_itemToSelect].isOn = true;

			// Scrolls the selected item roughly into view. Example: a 300-unit view, 30-unit items
			// and 100 events give sizeFraction 0.1. Item 25 then gives p = 0.75, f = 0.025 and a
			// normalized position of 0.775, where 1 is the top.
			float scrollableSize = (scrollRect.transform as RectTransform).sizeDelta.y;
			float itemSize = (listItemPrefab.transform as RectTransform).sizeDelta.y;

			float size = itemSize * definitions.Count;
			float sizeFraction = scrollableSize / size;
			float itemIndexNormalized = Mathf.Clamp01(1f - (float)_itemToSelect / (float)definitions.Count);

			float s = sizeFraction;
			float p = itemIndexNormalized;
			float f = s * (p - 0.5f);

			scrollRect.verticalNormalizedPosition = Mathf.Clamp01(p+f);
		}

		private void ClearItemList() {
			foreach (Transform child in listItemPrefab.transform.parent) {
				if (child != listItemPrefab.transform) {
					Destroy(child.gameObject);
				}
			}
		}

		#region event callbacks
		/// <summary>
		/// Wraps from the last event back to index 0.
		/// </summary>
		public void OnNextButtonClicked() => SelectEvent((eventIndex + 1) % definitions.Count);

		public void OnRetryButtonClicked() => TestEvent(GameState.CurrentRunState.PlayerState.CurrentPOI.EventDefinition);
		public void OnDropDownValueSelected(int _index) {
			if (!programmaticallySettingDropdownValue) SelectEvent(_index);
		}
		#endregion

		public void SelectEvent(int _eventIndex, bool _play = true) {
			// The selection moves only when the index changes; choosing the same index again just
			// replays the event.
			if (_eventIndex != eventIndex) {
				programmaticallySettingDropdownValue = true;
				SelectInList(_eventIndex);
				programmaticallySettingDropdownValue = false;

				eventIndex = _eventIndex;
			}

			if (_play) {
				TestEvent(definitions[eventIndex]);
			}

			messageText.text = _eventIndex + "/" + definitions.Count;
		}

		public void TestEvent(EventDefinition _definition) {
			POICategory category = POICategory.Beacon;
			// The POI is a Sun when the event has the sun background tag or the toggle is on, and
			// a Beacon otherwise.
			if (_definition.HasTag(EventDatabase.TAG_BACKGROUND_SUN_ANY) || isSun.isOn) category = POICategory.Sun;

			POI poi = new POI(
				category,
				GameState.CurrentRunState.PlayerState.CurrentSystem,
				new SeededRandomizer(-1),
				"Test system",
				false);

			if (hasShop.isOn) poi.hasShop = true;

			GameState.CurrentRunState.PlayerState.CurrentSystem.AddPointOfInterest(poi);
			poi.SetEventId(_definition.Id);

			// Keeps repeated tests from piling up. Past four POIs, the entry at index 1 is removed
			// twice, taking out the two entries after the first.
			if (poi.ParentSystem.POICount > 4) {
				poi.ParentSystem.RemovePOI(poi.ParentSystem.PointsOfInterest[1]);
				poi.ParentSystem.RemovePOI(poi.ParentSystem.PointsOfInterest[1]);
			}

			CommandCenterView.Instance.SystemViewController.explorationControllerBehaviour.GoToPOI(poi);
		}

	}
}
