/*
 * Turns the pointer into battlefield hover and selection. Each frame, Update raycasts the UI at
 * the mouse position and collects the hex cell, the selectable squadrons (hit directly or through
 * one of their ships) and the HCO visuals. It then adds the selectable squadrons standing in the
 * hovered cell, raises cell enter and exit events, and sets Hovered flags so that only the
 * top-sorted squadron and the current HCOs stay highlighted. A click raycasts again, refills the
 * same squadron list and raises OnSelection with the button, the cell and the sorted squadrons. A
 * static instance is set in Awake, cleared in OnDestroy and found lazily on demand.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CryingSuns.Fight {



public class Raycaster : MonoBehaviour, IPointerClickHandler {

   /// <summary>
   /// The list passed to handlers is this component's own raycastedSquadrons, which is cleared and
   /// refilled on the next Update. A handler that keeps the list must copy it.
   /// </summary>
   public event UnityAction<PointerEventData.InputButton, HexCellUI, List<HcoSquadronViz>> OnSelection;
   public event UnityAction<HexCellUI>                                                     OnCellEntered;
   public event UnityAction<HexCellUI>                                                     OnCellExited;
   public HexCellUI                                                                        CurrentHoveredCell { get; private set; }


   //	INITIALIZATION
   //---------------------------------------------------------------------


   void Awake()
   {
      instance = this;
   }


   void OnDestroy()
   {
      instance = null;
   }


   //	EVENTS
   //---------------------------------------------------------------------

   public void OnPointerClick(PointerEventData _eventData)
   {
      // Without a subscriber, the click is ignored and no raycast is made.
      if (OnSelection != null)
      {  
         // The pooled list is handed back at the end of this block.
         List<RaycastResult> rResults = PoolList<RaycastResult>.Reserve();

         EventSystem.current.RaycastAll(_eventData, rResults);

         HexCellUI hexCellUi = null;   
         // This clears the same list Update fills, so the click result replaces the hover result.
         raycastedSquadrons.Clear();
         foreach (RaycastResult result in rResults)
         {
            // When several results carry a hex cell, the last one in raycast order wins.
            HexCellUI hexCell = result.gameObject.GetComponent<HexCellUI>();
            if (hexCell)
            {
               hexCellUi = hexCell;
            }

            HcoSquadronViz squadron  = result.gameObject.GetComponentInParent<HcoSquadronViz>();
            HcoSquadronShipViz  shipViz  = result.gameObject.GetComponentInParent<HcoSquadronShipViz>();
            // A squadron counts if it was hit directly or through one of its ships. In either case
            // it must be selectable.
            if (squadron && squadron.IsSelectable)
            {
               raycastedSquadrons.EAddUnique(squadron);
            }
            else if (shipViz && shipViz.SquadronViz.IsSelectable)
            {
               raycastedSquadrons.EAddUnique(shipViz.SquadronViz);
            }
         }

         // This adds the selectable occupants of the cell hovered during the last Update, even
         // when the click hit no squadron.
         UpdateSquadronVizFromHexCell();

         // Selection is raised only when a cell or at least one squadron was found.
         if (hexCellUi != null || raycastedSquadrons.Count > 0)
         {
            // After sorting, player squadrons come first, then selectable ones, then the rest by
            // Id.
            raycastedSquadrons.Sort(SortHcoSquadron);
            OnSelection(_eventData.button, hexCellUi, raycastedSquadrons);
         }

         PoolList<RaycastResult>.Free(rResults);
      }
   }


   //	IMPLEMENTATION
   //---------------------------------------------------------------------
   Vector3              lastPointerPosition;
   HexCellUI            raycastedCell;
   static Raycaster     instance;
   List<HcoSquadronViz> raycastedSquadrons = new List<HcoSquadronViz>();
   List<HcoViz>         raycastedHcos      = new List<HcoViz>();
   List<HcoViz>         hoveredHcos        = new List<HcoViz>();
   List<HcoSquadronViz> hoveredSquadrons    = new List<HcoSquadronViz>();

   /// <summary>
   /// This falls back to a scene search whenever the static field is null, for example before Awake
   /// has run or after the component is destroyed.
   /// </summary>
   public static Raycaster Instance
   {
      get
      {
         if (instance == null)
         {
            instance = FindObjectOfType<Raycaster>();
         }

         return instance;
      }
   }


   /// <summary>
   /// This comparator orders by team, then by selectability, then by Id. A player squadron with Id
   /// 5 against an enemy with Id 2 returns -1, so the player squadron comes first. Two squadrons of
   /// the same team that are both selectable, with Ids 3 and 7, also return -1. When the teams
   /// differ but neither is the player's, the comparison falls through to the later rules.
   /// </summary>
   static int SortHcoSquadron(HcoSquadronViz a, HcoSquadronViz b)
   {
      int wellSorted = 0;
      if (a.Squadron.Team != b.Squadron.Team)
      {
         if (a.Squadron.Team == PlayerStatus.Team.player)
         {
            wellSorted = -1;
         }
         else if (b.Squadron.Team == PlayerStatus.Team.player)
         {
            wellSorted = 1;
         }
      }

      if (wellSorted == 0 && a.IsSelectable != b.IsSelectable)
      {
         if (a.IsSelectable)
         {
            wellSorted = -1;
         }
         else if (b.IsSelectable)
         {
            wellSorted = 1;
         }
      }

      if (wellSorted == 0)
      {
         wellSorted = a.Squadron.Id.CompareTo(b.Squadron.Id);
      }

      return wellSorted;
   }

   private void UpdateRaycastedItems()
   {
      List<RaycastResult> rResults = PoolList<RaycastResult>.Reserve();

      // Update is not driven by a pointer event, so a fresh event is built at the current mouse
      // position.
      PointerEventData mouseInfos = new PointerEventData(EventSystem.current);
      mouseInfos.position         = Input.mousePosition;        
      EventSystem.current.RaycastAll(mouseInfos, rResults);


      raycastedSquadrons.Clear();
      raycastedHcos.Clear();
      raycastedCell = null;
      foreach (RaycastResult result in rResults)
      {
         HexCellUI        hexCell      = result.gameObject.GetComponent<HexCellUI>();
         HcoSquadronViz   squadron     = result.gameObject.GetComponentInParent<HcoSquadronViz> ();
         HcoViz           hco          = result.gameObject.GetComponentInParent<HcoViz>         ();
         HcoSquadronShipViz shipViz        = result.gameObject.GetComponentInParent<HcoSquadronShipViz>         ();
         // A hit on the Raycaster's own object counts as the battleship and keeps the scan going.
         bool battleship     = result.gameObject == gameObject;

         // The scan stops at the first result that is none of these kinds. Anything behind an
         // unrelated UI element, such as a panel over the map, is ignored.
         if (hexCell == null && shipViz == null && squadron == null && hco == null && battleship == false)
         {
            break;
         }

         // A result that carries a cell adds no squadron or HCO.
         if (hexCell != null)
         {
            raycastedCell = hexCell;
         }
         else
         {
            
            HcoSquadronViz firstPriorityItem   = null;
            if (squadron != null && squadron.IsSelectable)
            {
               firstPriorityItem = squadron;
            }
            else if (shipViz != null && shipViz.Squadron.IsSelectable)
            {
               firstPriorityItem = shipViz.SquadronViz;
            }

            // Only squadrons that are visible, owned by the player or stealthed but visible
            // qualify. Adding one clears the collected HCOs, so squadrons take priority over HCOs.
            if (firstPriorityItem != null 
             && (firstPriorityItem.Squadron.IsVisible || firstPriorityItem.Team == PlayerStatus.Team.player || firstPriorityItem.IsStealthedButVisible))
            {
               raycastedSquadrons.EAddUnique(firstPriorityItem);
               raycastedHcos.Clear();
            }

            // Once any squadron has been collected, later HCO hits are ignored.
            bool squadronFirst = raycastedSquadrons.Count == 0;
            if (hco != null && squadronFirst)
            {
               raycastedHcos.Add(hco);
            }
         } 
      }

      raycastedSquadrons.Sort(SortHcoSquadron);

      PoolList<RaycastResult>.Free(rResults);
   }

   /// <summary>
   /// When the cell changes, exit is raised for the old cell before enter is raised for the new
   /// one. Moving onto a cell from nowhere raises only enter, and leaving to nowhere raises only
   /// exit.
   /// </summary>
   private void UpdateHexCell()
   {
      if (raycastedCell != CurrentHoveredCell)
      {
         if (CurrentHoveredCell != null)
         {
            OnCellExited?.Invoke(CurrentHoveredCell);
         }

         CurrentHoveredCell = raycastedCell;

         if ( CurrentHoveredCell != null)
         {
            OnCellEntered?.Invoke(CurrentHoveredCell);
         }
      }
   }

   /// <summary>
   /// In Update this runs before UpdateHexCell, so it reads the cell that was hovered at the
   /// previous frame. It adds nothing when no BattlefieldUI instance exists.
   /// </summary>
   private void UpdateSquadronVizFromHexCell()
   {
      if (CurrentHoveredCell != null)
      {
         foreach (HexCellObject hco in CurrentHoveredCell.Cell.GetOccupants())
         {
            if (hco is HcoSquadron sq && (hco.IsSelectable))
            {
               HcoSquadronViz sqViz = BattlefieldUI.Instance != null
                               ? BattlefieldUI.Instance.GetSquadronVizFromSquadron(hco as HcoSquadron)
                               : null;
               if (sqViz)
               {
                  raycastedSquadrons.EAddUnique(sqViz);
               }
            }
         }
      }
   }

   void Update()
   {
      // Squadrons that became unselectable while hovered lose their highlight before the new scan
      // starts.
      foreach (HcoSquadronViz hoveredItem in hoveredSquadrons)
      {
         if (hoveredItem.IsSelectable == false)
         {
            hoveredItem.Squadron.Hovered = false;
         }
      }
      // The order matters: collect hits, add the cell occupants, raise cell events, then apply
      // highlights from the combined list.
      UpdateRaycastedItems();
      UpdateSquadronVizFromHexCell();
      UpdateHexCell();
      UpdateSquadronViz();
      UpdateHcoViz();
   }

   private void UpdateSquadronViz()
   {
      // don't hover disable cursors
      foreach (HcoSquadronViz hoveredItem in hoveredSquadrons)
      {
         // Squadrons that were hovered last frame but were not hit this frame lose their
         // highlight.
         if (raycastedSquadrons.Contains(hoveredItem) == false && hoveredItem != null)
         {
            hoveredItem.Squadron.Hovered = false;
         }
      }

      // clean cursors stack
      HcoSquadronViz squadron = null;
      // Only the first squadron after sorting stays hovered. Every other squadron in the list is
      // unhovered explicitly, so stacked squadrons never all light up.
      foreach (HcoSquadronViz sq in raycastedSquadrons) 
      {
         if (squadron == null)
         {
            squadron = sq;
         }
         else
         {
            sq.Squadron.Hovered = false;
         }
      }

      // This is checked before the list is cleared, so the sound plays only when the top squadron
      // changes.
      bool alreadyHadTheOne = hoveredSquadrons.Contains(squadron);
      hoveredSquadrons.Clear();
      if (squadron != null)
      {
         hoveredSquadrons.Add(squadron);
         squadron.Squadron.Hovered = true;

         if (alreadyHadTheOne == false)
         {
            Tools.Audio.WwiseEventLinks.TriggerNamedLink(Tools.Audio.WwiseEventLinkNames.UI_Toggle_Light);
         }
      }
   }

   private void UpdateHcoViz()
   {
      // don't hover disable cursors
      foreach (HcoViz hoveredItem in hoveredHcos)
      {
         // HCOs that were hovered last frame but were not hit this frame lose their highlight.
         if (raycastedHcos.Contains(hoveredItem) == false && hoveredItem != null)
         {
            hoveredItem.Hco.Hovered = false;
         }
      }

      // hover new cursors
      foreach (HcoViz hci in raycastedHcos) 
      {
         // Each newly hovered HCO sets its flag and plays the sound on its own, so two new HCOs
         // play it twice.
         if (hoveredHcos.Contains(hci) == false)
         {
            hci.Hco.Hovered = true;
            Tools.Audio.WwiseEventLinks.TriggerNamedLink(Tools.Audio.WwiseEventLinkNames.UI_Toggle_Light);
         }
      }

      // The hovered set becomes exactly this frame's hits, which the next frame compares against.
      hoveredHcos.Clear();
      hoveredHcos.AddRange(raycastedHcos);
   }
}
}
