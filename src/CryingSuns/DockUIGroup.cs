/*
 * Builds and sizes one column of dock widgets for a battleship. Init stores the battleship state
 * UI, the battlefield UI and the dock type, and hides every shortcut child. AddDocks then clears
 * the column, instantiates one DockUI per dock, shows the matching shortcut child and resizes the
 * container. RefreshSize reads the ship definition through the stored state UI, so Init must run
 * before AddDocks or ResizeDockContainer. Each new DockUI's hover event and each dock's deployable
 * change are wired to that state UI.
 */
using System.Collections.Generic;
using CryingSuns.Fight;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns
{
	/// <summary>
	/// Class Storing a list of docks in Prefabs/Fleet
	/// </summary>
	public class DockUIGroup: MonoBehaviour
	{
		#region PUBLIC

		public List<DockUI> dockUIs = new List<DockUI>();

		/// <summary>
		/// Stores the size but changes nothing on screen until the next ResizeDockContainer; the
		/// shortcut grid is hidden when _isCC is true.
		/// </summary>
		public void SetCellSize(Vector2 _cellSize, bool _isCC = false)
		{
			cellSize = _cellSize;
			docksShortcuts.gameObject.SetActive(!_isCC);
		}

		public void Init(PlayerStatus.BattleshipStateUI _bsStateUI, BattlefieldUI _battlefieldUI, DockType _dockstype)
		{
			docksType = _dockstype;
			battleshipStateUI = _bsStateUI;
			battlefieldUI = _battlefieldUI;
			if (docksShortcuts != null)
			{
				foreach (Transform dockShortcut in docksShortcuts.transform) dockShortcut.gameObject.SetActive(false);
			}
		}

		public void AddDocks(IList<Dock> _docks, DeployableCandidatesPanelUI _candidatesPanelUI)
		{
			// Sizes from the incoming count, because dockUIs still holds the previous docks at
			// this point.
			RefreshSize(_docks.Count);

			docksParent.DestroyChildren();
			dockUIs.Clear();
			for (var i = 0; i < _docks.Count; i++)
			{
				AddDock(_docks[i], _candidatesPanelUI);
				if (docksShortcuts != null)
				{
					// The shortcut grid needs at least one child per dock, or GetChild fails on
					// the missing index.
					docksShortcuts.transform.GetChild(i).gameObject.SetActive(true);
				}
			}

			// The group is switched on when docks exist, but an empty list does not switch it off
			// here.
			if (_docks.Count > 0)
			{
				gameObject.SetActive(true);
			}
		}

		public void ResizeDockContainer()
		{
			DockLayoutGroup.cellSize = cellSize;
			
			if(docksShortcuts != null)
				docksShortcuts.cellSize = cellSize.EWithX(8);
			
			RefreshSize(dockUIs.Count);
		}

		void RefreshSize(int _numberOfDocks)
		{
			float topPad = DockLayoutGroup.spacing.y;
			float dockSize = DockLayoutGroup.cellSize.y;

			int _maximumDocks = 4;
			if (docksType == DockType.squadron)
				_maximumDocks = battleshipStateUI.BattleshipState.BattleshipDef.MaxSquadronDockCount;
			else
				_maximumDocks = battleshipStateUI.BattleshipState.BattleshipDef.MaxWeaponDockCount;
			// Despite its name, this is the larger of the actual dock count and the ship's
			// capacity, so empty slots still reserve room. Example: cell height 40, spacing 4,
			// capacity 3, two docks gives 3*40 + 4*4 + 2*2 = 140.
			int minimumDocks = Mathf.Max(_numberOfDocks, _maximumDocks);
			var sizeY = Mathf.Max(MINIMUM_DOCK_CONTAINER_HEIGHT,
				(minimumDocks * dockSize) + ((minimumDocks + 1) * topPad) + CONTAINER_LINE_WIDTH * 2);
			var finalSize = Mathf.Max(sizeY, MINIMUM_GROUP_HEIGHT);


			Vector2 size = GetComponent<RectTransform>().sizeDelta;
			// The group rect is at least 100 tall while the holder is at least 48, and both widths
			// are kept. With no docks and no capacity, the height formula gives 8, which becomes
			// 48 and then 100.
			GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, finalSize);

			Vector2 size2 = docksTopHolder.GetComponent<RectTransform>().sizeDelta;
			docksTopHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(size2.x, sizeY);
		}

		public void AddDock(Dock _dock, DeployableCandidatesPanelUI _candidatesPanelUI)
		{
			// Relies on Init having set battleshipStateUI, which receives both event
			// subscriptions.
			DockUI dockUI = Instantiate(dockUIPrefab, docksParent);
			dockUI.OnHoveredChanged += battleshipStateUI.OnDockHoveredChangedCb;

			_dock.OnDeployableChanged += battleshipStateUI.OnDockDeployableChanged;
			if (docksShortcuts != null)
			{
				// dockUIs.Count is read before the Add, so it equals the new dock's index.
				docksShortcuts.transform.GetChild(dockUIs.Count).gameObject.SetActive(true);
			}

			dockUIs.Add(dockUI);
			dockUI.Init(_candidatesPanelUI, _dock);
			// Outside a fight battlefieldUI can be null; PrepareDocksForFight registers the
			// existing docks later.
			if (battlefieldUI != null) battlefieldUI.OnDockCreation(dockUI);
		}

		public void PrepareDocksForFight(BattlefieldUI _battlefieldUI)
		{
			battlefieldUI = _battlefieldUI;
			// Calls OnDockCreation again for every DockUI already built.
			foreach (var dockUI in dockUIs) battlefieldUI.OnDockCreation(dockUI);
		}

		public void CleanAfterFight()
		{
			foreach (var dockUI in dockUIs) dockUI.UpdatePathVisibility();
		}

		void HideAllCandidatesPanels()
		{
			foreach (var dockUI in dockUIs) dockUI.HideCandidatesPanel();
		}

		public bool HasDock()
		{
			return dockUIs.Count >= 1;
		}

		/// <summary>
		/// Returns the first undeployed dock that can deploy, otherwise the first dock; returns
		/// null only when there are no docks.
		/// </summary>
		public DockUI GetFirstAvailableDock()
		{
			DockUI result = null;
			foreach (DockUI dockUI in dockUIs)
			{
				if (dockUI.Dock.State == DockState.undeployed && dockUI.Dock.CanDeploy())
				{
					result = dockUI;
					break;
				}
			}

			if (result == null && HasDock()) result = dockUIs[0];
			return result;
		}

		#endregion



		#region Private

		UnityEngine.UI.GridLayoutGroup dockLayoutGroup;

		/// <summary>
		/// Caches the grid component of docksParent on first access.
		/// </summary>
		UnityEngine.UI.GridLayoutGroup DockLayoutGroup
		{
			get
			{
				if (dockLayoutGroup == null)
				{
					dockLayoutGroup = docksParent.GetComponent<UnityEngine.UI.GridLayoutGroup>();
				}

				return dockLayoutGroup;
			}
		}

		const float MINIMUM_DOCK_CONTAINER_HEIGHT = 48;
		const float CONTAINER_LINE_WIDTH = 2;

		#endregion

		#region UI
		[SerializeField] DockUI          dockUIPrefab;
		BattlefieldUI battlefieldUI;
		[SerializeField] Transform docksTopHolder;
		[SerializeField] Transform docksParent;
		[SerializeField] GridLayoutGroup docksShortcuts;
		PlayerStatus.BattleshipStateUI battleshipStateUI;
		const float              MINIMUM_GROUP_HEIGHT       = 100;
		Vector2                  cellSize;
		DockType                 docksType;
		#endregion
	}
}
