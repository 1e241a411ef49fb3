/*
 * Builds and drives the on-screen view of a navigation graph. BuildViewFromModel creates one
 * system object and one UI element per system, then one link object per connected pair, and
 * DestroyGraphViz removes all of them. Hover and click events from the system objects are passed
 * to the UI elements and raised again as this component's own events. A propagation pass starts at
 * the first system object and counts down the visible links until each has reported its end, then
 * raises OnPropagationEnded. Distances and visibility feedback are refreshed when the graph is
 * shown and from the current-system callback.
 */
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CryingSuns.Navigation {

	public class NavigationGraphViz : MonoBehaviour, IEnumerable<NavigationSystemViz> {

		#region serialize attributes

		[Header("View Constraints")]
		[SerializeField]
		private Vector2 size;

		[SerializeField]
		[Tooltip("Edge padding in local units (top, right, bottom, left)")]
		private Vector4 padding;

		[SerializeField]
		private Camera referenceCamera;
		#endregion
		#region events

		public event UnityAction OnSystemHoveredOff;
		public event UnityAction<NavigationSystemViz> OnSystemHoveredOn;
		public event UnityAction OnGraphShown;
		public event UnityAction<NavigationSystemViz, PointerEventData.InputButton> OnSystemClicked;
		public event UnityAction OnPropagationEnded;

		/// <summary>
		/// Number of visible links whose propagation end is still awaited. UpdateVisualPropagation
		/// sets it and OnSystemPropagationEndedCb lowers it.
		/// </summary>
		private int propagationOnLinkWaitedCount;
		#endregion
		#region properties

		public Vector2 Size {
			get { return size; }
		}

		/// <summary>
		/// Its lower-left corner (min) is the origin that ModelToUIPosition adds model positions
		/// to.
		/// </summary>
		public Rect InnerLimits {
			get;
			private set;
		}

		public NavigationGraph NavigationGraph {
			get {
				return navigationGraph;
			}
		}
		#endregion
		#region members

		[Header("Generation Parameters")]
		[SerializeField]
		private NavigationSystemViz systemVizPrefab;

		[SerializeField]
		private NavigationSystemLinkViz linkVizPrefab;

		[Header("UI")]
		[SerializeField]
		private RectTransform systemUIParentTransform;

		[SerializeField]
		private NavigationSystemUI systemUIPrefab;

		/// <summary>
		/// Starts empty, so enumeration and GetSystemVizFromModel work before a build. Slot 0 holds
		/// the first system the graph yields, which is where propagation starts.
		/// </summary>
		private NavigationSystemViz[] systemVizObjects = new NavigationSystemViz[0];

		private List<NavigationSystemUI> navigationSystemsUi = new List<NavigationSystemUI>();

		private List<NavigationSystemLinkViz> systemLinkVizObjects;

		private NavigationGraph navigationGraph;

		/// <summary>
		/// Guards DestroyGraphViz, because systemLinkVizObjects is null until the first build.
		/// </summary>
		private bool hasBuiltGraph;
		#endregion
		#region initialization

		private void Awake() {
			if (referenceCamera == null) {
				referenceCamera = Camera.main;
			}
			CenterOnScreen();
		}

		private void OnDestroy() {
			if (GameState.HasPlayerState) {
				GameState.PlayerState.OnCurrentSystemChanged -= OnCurrentSystemChangedCb;
			}
		}
		#endregion
		#region public methods

		/// <summary>
		/// The UI parent is toggled separately from this object, both here and in StartShowing.
		/// </summary>
		public void Hide() {
			systemUIParentTransform.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}

		public void StartShowing() {
			systemUIParentTransform.gameObject.SetActive(true);
			gameObject.SetActive(true);
			// Distances are recomputed before pending visibility feedback is acknowledged and
			// before OnGraphShown fires.
			NavigationGraph.UpdateSystemsDistanceFromUser();
			AknowledgeSystemsVisibilities();

			if (OnGraphShown != null) {
				OnGraphShown();
			}
		}

		/// <summary>
		/// Does nothing before a graph is built. Outside confined mode it only updates distances
		/// and leaves visibility feedback alone.
		/// </summary>
		public void OnCurrentSystemChangedCb(NavigationSystem _system) {
			if (NavigationGraph != null) {
				NavigationGraph.UpdateSystemsDistanceFromUser();

				if (RootScene.GameInConfinedMode) {
					AknowledgeSystemsVisibilities();
				}
			}
		}
		/// <summary>
		/// Offsets the graph by minus half the padded zone size, then adds 0.5 on each axis. For
		/// example, a 10×6 zone gives a position of (-4.5, -2.5, 0).
		/// </summary>
		public void CenterOnScreen() {

			var graphZone = RunState.ComputeGraphZonePaddingRemoved();

			var translation = new Vector2(0.5f, 0.5f);
			transform.position = -graphZone.size / 2 + translation;
		}

		public Vector3 ModelToUIPosition(Vector3 _modelPosition) {

			// consider (0,0) btm left
			return new Vector3(InnerLimits.min.x, InnerLimits.min.y, 0) + _modelPosition;
		}

		[ContextMenu("Destroy Graph Viz")]
		public void DestroyGraphViz() {
			// Only acts after a build. The lists are cleared and the array reset so that a rebuild
			// starts from empty.
			if (hasBuiltGraph) {
				foreach (var link in systemLinkVizObjects) {
					Destroy(link.gameObject);
				}

				foreach (var system in systemVizObjects) {
					Destroy(system.gameObject);
				}

				foreach (var systemUI in navigationSystemsUi) {
					Destroy(systemUI.gameObject);
				}
				systemLinkVizObjects.Clear();
				navigationSystemsUi.Clear();
				systemVizObjects = new NavigationSystemViz[0];
				hasBuiltGraph = false;
			}
		}

		/// <summary>
		/// Replaces any earlier view. Systems are created first so that the link pass can find
		/// their view objects.
		/// </summary>
		public void BuildViewFromModel(NavigationGraph _graph) {
			if (hasBuiltGraph) {
				DestroyGraphViz();
			}

			// init system viz
			navigationGraph = _graph;
			// One slot per system, filled in the order the graph enumerates them.
			systemVizObjects = new NavigationSystemViz[navigationGraph.SystemCount];

			navigationSystemsUi.Clear();
			int systemIndex = 0;

			foreach (var navigationSystem in navigationGraph) {
				var systemViz = Instantiate(systemVizPrefab, transform);
				// Handlers are attached before Init and stay attached until the object is
				// destroyed.
				systemViz.OnClicked += OnSystemClickedCb;
				systemViz.OnSystemHoveredOff += OnSystemHoveredOffCb;
				systemViz.OnSystemHoveredOn += OnSystemHoveredOnCb;

				systemViz.Init(this, navigationSystem);

				systemVizObjects[systemIndex++] = systemViz;

				// Each UI element is bound to its system object. They are kept in a parallel list
				// for hover relays and Refresh.
				var ui = Instantiate(systemUIPrefab, systemUIParentTransform);
				ui.Init(systemViz);
				navigationSystemsUi.Add(ui);
			}

			// init link viz
			systemLinkVizObjects = new List<NavigationSystemLinkViz>();
			// This second pass runs only after every system object exists, so each lookup of a
			// linked system can succeed.
			foreach (var system in navigationGraph) {

				var systemViz = GetSystemVizFromModel(system);

				// visit all links to get them eventually all
				foreach (var linkedSystem in system.ConnectedSystems) {
					// If systemViz already reports a link to this system, no new link object is
					// created for the pair.
					if (!systemViz.IsLinkedTo(linkedSystem)) {
						var linkedSystemViz = GetSystemVizFromModel(linkedSystem);

						var linkViz = Instantiate(linkVizPrefab, transform);
						// Activated explicitly, whatever the prefab's own active state is.
						linkViz.gameObject.SetActive(true);
						linkViz.LinkSystems(systemViz, linkedSystemViz);

						systemLinkVizObjects.Add(linkViz);
					}
				}
			}

			hasBuiltGraph = true;
		}

		private void OnSystemClickedCb(NavigationSystemViz _viz, PointerEventData.InputButton _inputButton) {
			if (OnSystemClicked != null) {
				OnSystemClicked(_viz, _inputButton);
			}
		}

		/// <summary>
		/// Clears hover state on every UI element first, then raises the public event.
		/// </summary>
		public void OnSystemHoveredOffCb() {
			foreach (var ui in navigationSystemsUi) {
				ui.OnSystemHoveredOff();
			}

			if (OnSystemHoveredOff != null) {
				OnSystemHoveredOff();
			}
		}

		/// <summary>
		/// Every UI element receives the hovered system object, not only the one bound to it.
		/// </summary>
		private void OnSystemHoveredOnCb(NavigationSystemViz _viz) {
			foreach (var ui in navigationSystemsUi) {
				ui.OnSystemHoveredOn(_viz);
			}

			if (OnSystemHoveredOn != null) {
				OnSystemHoveredOn(_viz);
			}
		}

		public void AknowledgeSystemsVisibilities() {

			// Walks the current run's sector graph rather than the stored navigationGraph, and
			// looks up each view object by its model.
			foreach (var system in GameState.CurrentRunState.CurrentSectorNavigationModel.Graph) {
				var systemViz = GetSystemVizFromModel(system);
				systemViz.AknowledgeVisibilityChangeFeedbackIfNeeded();
			}
		}

		/// <summary>
		/// Gets the System viz corresponding to the passed NavigationSystem model.
		/// </summary>
		/// <returns>Back reference to the viz.</returns>
		public NavigationSystemViz GetSystemVizFromModel(NavigationSystem _systemModel) {

			// Linear search comparing with ==. It returns null when no view object matches, for
			// example before a build.
			foreach (var viz in systemVizObjects) {
				if (viz.SystemModel == _systemModel) {
					return viz;
				}
			}

			return null;
		}

		/// <summary>
		/// Refreshes only the UI elements, not the system or link objects.
		/// </summary>
		public void Refresh() {
			foreach (var ui in navigationSystemsUi) {
				ui.Refresh();
			}
		}
		#endregion
		#region IEnumerable<T>

		/// <summary>
		/// Yields system objects in build order. Before any build the sequence is empty.
		/// </summary>
		public IEnumerator<NavigationSystemViz> GetEnumerator() {
			return ((IEnumerable<NavigationSystemViz>)systemVizObjects).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return systemVizObjects.GetEnumerator();
		}
		#endregion
		#region visual propagation

		private void OnSystemPropagationEndedCb() {
			propagationOnLinkWaitedCount--;
			// Once the count reaches zero, every link is unsubscribed and marked idle, hidden
			// links included, since all of them were subscribed.
			if (propagationOnLinkWaitedCount == 0) {
				foreach (var linkViz in systemLinkVizObjects) {
					linkViz.OnPropagationEnded -= OnSystemPropagationEndedCb;
					linkViz.SetGraphPropagationInProgress(false);
				}
				if (OnPropagationEnded != null) {
					OnPropagationEnded();
				}
			}
		}

		/// <summary>
		/// Subscribes to and flags every link but waits only on visible ones. For example, 5 links
		/// with 2 hidden means waiting for 3 ends.
		/// </summary>
		public void UpdateVisualPropagation() {
			propagationOnLinkWaitedCount = 0;
			foreach (var linkViz in systemLinkVizObjects) {
				linkViz.OnPropagationEnded += OnSystemPropagationEndedCb;
				linkViz.SetGraphPropagationInProgress(true);
				if (!linkViz.IsHidden) {
					propagationOnLinkWaitedCount++;
				}
			}
			// Needs a built graph with at least one system, because it indexes slot 0 directly.
			systemVizObjects[0].StartPropagating(-1);

			// first system viz
			systemVizObjects[0].RefreshSystemVisibleAlertLevel(true);
		}

		public void SetDisplayNextPropagation(bool _display) {
			foreach (var linkViz in systemLinkVizObjects) {
				// Inverted: display true clears each link's hideNextPropagation flag.
				linkViz.hideNextPropagation = !_display;
			}
		}
		#endregion
	}
}
