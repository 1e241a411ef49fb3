using UnityEngine;

namespace CryingSuns.Exploration {

  /// <summary>
  /// Points scattered on the place, signs that the visible place is just drawn, that something was there and disappeared
  /// </summary>
  public class NeonCube : MonoBehaviour {

    /// <summary>
    /// animator with the "StartFlush" and "Flush" trigger and state, for completion
    /// </summary>
    private Animator animator = null;
    /// <summary>
    /// The Animator is looked up in children on first use and cached, so Start and FlushNeoNCube
    /// both work without an Awake step.
    /// </summary>
    private Animator Animator {
      get {
        if (animator == null) {
          animator = GetComponentInChildren<Animator>();
        }
        return animator;
      }
    }

    void Start() {
      if (GameState.PlayerState.CurrentPOI.HasGeneratedFuel) {
        SetAsEmptyInstantly();
      }
    }

    /// <summary>
    /// Trigger the animation, when generated fuel is collected
    /// </summary>
    public void FlushNeoNCube() {
      Animator.SetTrigger("StartFlush");
    }

    private void SetAsEmptyInstantly() {
      // Playing Flush at normalized time 1 on layer 0 jumps straight to its end, so an
      // already-emptied point shows empty with no animation.
      Animator.Play("Flush", 0, 1);
    }
  }
}
