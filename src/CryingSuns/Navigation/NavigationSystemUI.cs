/*
 * Keeps a small map marker on top of one NavigationSystemViz and reacts to hovering. Init swaps
 * the tracked system, moving the tutorial-hidden subscription from the old model to the new one,
 * and FiniteStateMachine exposes the tracked system's FSM. Update moves the marker to the system's
 * screen point every frame. The hover methods tween the marker's alpha and scale.
 */
using DG.Tweening;
using HutongGames.PlayMaker;
using UnityEngine;

namespace CryingSuns.Navigation
{
    public class NavigationSystemUI : FsmListenerBehaviour
    {
        public override Fsm FiniteStateMachine
        {
            get
            {
                return null != trackedSystemViz ? trackedSystemViz.FiniteStateMachine : null;
            }
        }

        [SerializeField]
        private MiniSystemUI miniSystem;

        private Sequence hoverSequence;

        private NavigationSystemViz trackedSystemViz;

        /// <summary>
        /// Calling Init again with the same system only reapplies tutorial visibility. A null
        /// system hides the marker. The final RefreshHiddenFromTuto decides the active state either
        /// way.
        /// </summary>
        public void Init(NavigationSystemViz _trackedSystemViz)
        {
            if (_trackedSystemViz != trackedSystemViz)
            {
                RemoveListenersOnNavSystem(trackedSystemViz);

                trackedSystemViz = _trackedSystemViz;

                if (null != trackedSystemViz)
                {
                    miniSystem.InitSystem(trackedSystemViz.SystemModel);
                    gameObject.SetActive(true);
                    
                    // RegisterToFsm runs after the field is set, because FiniteStateMachine reads
                    // trackedSystemViz.
                    RegisterToFsm();
                }
                else
                {
                    gameObject.SetActive(false);
                }

                AddListenersOnNavSystem(trackedSystemViz);

                if (null != trackedSystemViz && trackedSystemViz.SystemModel.HiddenForTuto)
                {
                    gameObject.SetActive(false);
                }
            }

            RefreshHiddenFromTuto(); 
        }

        public void OnHiddenForTutoChangedCb(NavigationSystem _system)
        {
            RefreshHiddenFromTuto();
        }

        public void RefreshHiddenFromTuto()
        {
            gameObject.SetActive(null != trackedSystemViz && !trackedSystemViz.SystemModel.HiddenForTuto);
        }

        private void AddListenersOnNavSystem(NavigationSystemViz _navSystem)
        {
            if (_navSystem != null)
            {
                _navSystem.SystemModel.OnHiddenForTutoChanged += OnHiddenForTutoChangedCb;
            }
        }

        private void RemoveListenersOnNavSystem(NavigationSystemViz _navSystem)
        {
            if (_navSystem != null)
            {
                _navSystem.SystemModel.OnHiddenForTutoChanged -= OnHiddenForTutoChangedCb;
            }
        }

        /// <summary>
        /// The null check also catches a destroyed system, and the marker then deactivates itself.
        /// Otherwise the system's world position is projected through the canvas camera into the
        /// parent's local space.
        /// </summary>
        private void Update()
        {
            if (trackedSystemViz == null)
            {
                gameObject.SetActive(false);
                return;
            }

            Camera worldCanvasCamera = GetComponentInParent<Canvas>().worldCamera;
            Vector3 camScreenPos = worldCanvasCamera.WorldToScreenPoint(trackedSystemViz.transform.position);

            Vector2 pointPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, camScreenPos, worldCanvasCamera, out pointPos);
            (transform as RectTransform).anchoredPosition = pointPos;
        }

        protected override void OnDestroy()
        {
            CleanHoverSequence();
            RemoveListenersOnNavSystem(trackedSystemViz);
            base.OnDestroy();
        }

        /// <summary>
        /// The hovered system's marker goes to 0.75 alpha and scale 1.1; every other marker dims to
        /// 0.125 at scale 1. Both tweens take 0.25 s.
        /// </summary>
        public void OnSystemHoveredOn(NavigationSystemViz _system)
        {
            CleanHoverSequence();
            hoverSequence = DOTween.Sequence();
            if (_system != trackedSystemViz)
            {
                hoverSequence.Insert(0, GetComponent<CanvasGroup>().DOFade(.125f, 0.25f));
                hoverSequence.Insert(0, transform.DOScale(1, 0.25f));
            }
            else
            {
                hoverSequence.Insert(0, GetComponent<CanvasGroup>().DOFade(.75f, 0.25f));
                hoverSequence.Insert(0, transform.DOScale(1.1f, 0.25f));
            }
        }

        /// <summary>
        /// Restores the marker to miniSystem.PlainAlpha and scale 1.
        /// </summary>
        public void OnSystemHoveredOff()
        {
            CleanHoverSequence();
            hoverSequence = DOTween.Sequence();
            hoverSequence.Insert(0, GetComponent<CanvasGroup>().DOFade(miniSystem.PlainAlpha, 0.25f));
            hoverSequence.Insert(0, transform.DOScale(1, 0.25f));
        }

        public void Refresh()
        {
            miniSystem.RefreshVisuals();
        }

        /// <summary>
        /// Kill(false) leaves the values where the tween stopped, so the next tween starts from the
        /// current alpha and scale instead of jumping.
        /// </summary>
        private void CleanHoverSequence()
        {
            if (hoverSequence != null && hoverSequence.IsActive())
            {
                hoverSequence.Kill(false);
            }
            hoverSequence = null;
        }
    }
}
