/*
 * Shows a shield bar built from three rows of pip objects: base pips up to the maximum shield,
 * extra pips for shield above the maximum, and empty pips for missing base shield. It is fed
 * either a live hex object, whose current shield is read again on each refresh, or a definition,
 * whose maximum is shown as full. Init picks the source, DefaultInit resets the pips, and
 * RefreshShield switches them on and off. The whole container is hidden when there is nothing to
 * show.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Fight {
  public class ShieldUI : MonoBehaviour
  {
    [SerializeField]
    private List<GameObject> initialShields;
    [SerializeField]
    private List<GameObject> additionnalShields;
    [SerializeField]
    private List<GameObject> emptyShields;

    [SerializeField]
    private GameObject container;

    private int initialShield = 0;
    private int aditionnalShield = 0;
    private int maxShield = 0;
    private bool hasShieldStart = false;
    private HexCellObject hexCellObject = null;
    private HcoDefinition hcoDefinition = null;

    public void Init(HexCellObject _hco) {
      hexCellObject = _hco;
      hcoDefinition = null;

      initialShield = (int)_hco.CurrentShield;
      maxShield = (int)_hco.MaxShield;
      // Shield above the maximum counts as extra. For example, a current shield of 5 with a
      // maximum of 3 gives 2 extra pips, while any current value below the maximum gives 0.
      aditionnalShield = Mathf.Clamp(initialShield - maxShield, 0, initialShield);
      hasShieldStart = maxShield > 0;
      DefaultInit();
    }

    public void Init(HcoDefinition _hcoDefinition) {
      hcoDefinition = _hcoDefinition;
      hexCellObject = null;

      initialShield = (int)hcoDefinition.Shield.maxValue;
      aditionnalShield = 0;
      maxShield = initialShield;
      hasShieldStart = initialShield > 0;
      DefaultInit();
    }

    public void Init(ISquadron _squadron) {
      if(_squadron is HexCellObject) {
        Init(_squadron as HexCellObject);
      } else {
        // Anything that is not a hex object is treated as a squadron whose definition is an
        // HcoDefinition; the cast throws otherwise.
        Init((HcoDefinition)_squadron.GetDefinition());
      }
    }

    public void DefaultInit() {
      foreach(GameObject emptyShield in emptyShields) {
        emptyShield.SetActive(false);
      }

      for(int i = 0; i < initialShields.Count; i++) {
        if(i >= maxShield) {
          initialShields[i].SetActive(false);
        } else {
          initialShields[i].SetActive(true);
        }
      }

      RefreshShield();
    }

    public void RefreshShield() {
      bool hasHco = hexCellObject != null;
      bool hasHcoDefinition = hcoDefinition != null;
      int hcoShield = 0;

      if(hasHco) {
        hcoShield = (int)hexCellObject.CurrentShield;
      } else if(hasHcoDefinition) {
        hcoShield = (int)hcoDefinition.Shield.maxValue;
      }

      // The bar is hidden when there is no base or extra shield, or when the unit starts without
      // shield and has none now. A unit with a non-zero maximum but an empty shield keeps the bar,
      // so its empty pips show.
      if((maxShield == 0 && aditionnalShield == 0) || (hcoShield == 0 && aditionnalShield == 0 && !hasShieldStart)) {
        container.SetActive(false);
        return;
      } else {
        container.SetActive(true);
      }

      // This loops up to maxShield rather than the list count, so maxShield must not exceed the
      // number of base pips.
      for(int i = 0; i < maxShield; i++) {
        if(i < hcoShield) {
          initialShields[i].SetActive(true);
        } else {
          initialShields[i].SetActive(false);
        }
      }

      // A live object works out its extra shield again from its current value, while a definition
      // keeps the count set by Init or UpdateNumber.
      int currentAditionnalShield = hasHco ? Mathf.Clamp(hcoShield - maxShield, 0, hcoShield) : aditionnalShield;
      for(int i = 0; i < additionnalShields.Count; i++) {
        if(i < currentAditionnalShield) {
          additionnalShields[i].SetActive(true);
        } else {
          additionnalShields[i].SetActive(false);
        }
      }

      for(int i = 0; i < emptyShields.Count; i++) {
        // Empty pips fill the gap below the maximum: a maximum of 4 with a current shield of 1
        // shows 3. When the shield exceeds the maximum the difference is negative, so no empty pip
        // shows.
        if(i < maxShield - hcoShield) {
          emptyShields[i].SetActive(true);
        } else {
          emptyShields[i].SetActive(false);
        }
      }
    }

    /// <summary>
    /// The count set here only shows while a definition is bound, because a live hex object has its
    /// extra count worked out again in RefreshShield.
    /// </summary>
    public void UpdateNumber(int _additionnalShield) {
      aditionnalShield = _additionnalShield;

      RefreshShield();
    }
  }
}
