/*
 * A TextMesh Pro dropdown whose list does not get its own Canvas. The blocker that closes the list
 * is built with its own sorting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Exploration {

  public class TMPDropDownWithoutStupidCanvas : TMP_Dropdown {

    protected override GameObject CreateDropdownList(GameObject template) {
      // Strips the raycaster before the canvas, then lets the base class build the list from the
      // changed template.
      DestroyImmediate(template.GetComponent<GraphicRaycaster>());
      DestroyImmediate(template.GetComponent<Canvas>());
      return base.CreateDropdownList(template);
    }

    protected override GameObject CreateBlocker(Canvas rootCanvas) {
      GameObject blocker = new GameObject("Blocker");
      RectTransform blockerRectTransform = blocker.AddComponent<RectTransform>();
      blockerRectTransform.SetParent(rootCanvas.transform, false);

      blockerRectTransform.anchorMin = Vector3.zero;
      blockerRectTransform.anchorMax = Vector3.one;
      blockerRectTransform.sizeDelta = Vector2.zero;

      var parentCanvas = blocker.AddComponent<Canvas>();
      parentCanvas.overrideSorting = true;
      // Sorts against the nearest parent canvas, not the rootCanvas argument. One order below it,
      // the blocker stays under the dropdown.
      var rootCanvas2 = GetComponentInParent<Canvas>();
      parentCanvas.sortingLayerID = rootCanvas2.sortingLayerID;
      parentCanvas.sortingOrder = rootCanvas2.sortingOrder - 1;
      blocker.AddComponent<GraphicRaycaster>();
      // The clear Image gives the blocker a raycast target, so a click anywhere else hits it and
      // closes the list.
      blocker.AddComponent<Image>().color = Color.clear;
      Button component = blocker.AddComponent<Button>();
      component.onClick.AddListener(Hide);
      return blocker;
    }
  }
}
