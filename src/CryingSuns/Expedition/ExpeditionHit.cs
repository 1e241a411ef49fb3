using UnityEngine;

namespace CryingSuns.Expedition {

  /// <summary>
  /// Script to control the display of a unit hit. attached to a prefab on screen.
  /// The hit display displays which team member is hit and if its dead + random graphic
  /// </summary>
  public class ExpeditionHit : MonoBehaviour {
    [SerializeField] private GameObject commandoHit = null;
    [SerializeField] private GameObject officerHit = null;
    [SerializeField] private GameObject death = null;

    /// <summary>
    /// The commando and officer markers are mutually exclusive, while the death graphic is toggled
    /// independently of both.
    /// </summary>
    public void Init(bool _hitOfficer, bool _isDeath) {
      commandoHit.SetActive(!_hitOfficer);
      officerHit.SetActive(_hitOfficer);
      death.SetActive(_isDeath);
    }
  }
}
