/*
 * A serializable batch of squadron configurations due after a countdown. Update lowers arriveIn,
 * and ShouldBeRemoved turns true once it reaches zero or below. At removal, CleanUponRemoval
 * raises OnReinforcementArrived first and then OnRemove.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using System;
using CryingSuns.Tools;

namespace CryingSuns.Fight{

	[Serializable]
	public class SquadronReinforcement : IRemovableUpdatable, IDefinitionSubItem{
		[SerializeField][HideInInspector]public string editorName;
		[SerializeField]public float arriveIn;
		[SerializeField]public List<SquadronConfiguration> reinforcements;
		public bool ShouldBeRemoved{
			get{ return arriveIn <= 0;}
		}

		public UnityAction<SquadronReinforcement> OnReinforcementArrived;
		public event UnityAction<IRemovableUpdatable> OnRemove;
        
		/// <summary>
		/// Copies each configuration through its copy constructor. editorName and the handlers are
		/// not copied.
		/// </summary>
		public SquadronReinforcement(SquadronReinforcement _itemToClone){
			arriveIn = _itemToClone.arriveIn;
			reinforcements = new List<SquadronConfiguration>();
			foreach(SquadronConfiguration squad in _itemToClone.reinforcements){
				reinforcements.Add(new SquadronConfiguration(squad));
			}
		}

		public SquadronReinforcement(float _arriveIn, List<SquadronConfiguration> _reinforcements){
			arriveIn = _arriveIn;
			// Builds a new list, so later changes to the caller's list do not reach this one.
			reinforcements = new List<SquadronConfiguration>(_reinforcements);
		}

		public SquadronReinforcement(float _arriveIn, params SquadronConfiguration[] _configurations){
			arriveIn = _arriveIn;
			reinforcements = new List<SquadronConfiguration>(_configurations);
		}

		public void CleanUponRemoval(){
			// The arrival handler is skipped when no Battlefield instance exists. OnRemove still
			// fires.
			if(OnReinforcementArrived != null && Battlefield.HasInstance){
				OnReinforcementArrived.Invoke(this);
			}
			if(OnRemove != null){
				OnRemove.Invoke(this);
			}
		}

		public void Update(float _deltaTime) {
			arriveIn -= _deltaTime;
		}

		public void UpdateEditorName(){
			// For example, two squadrons with arriveIn at 12.34 give "+2 in 12.3s".
			editorName = "+" + reinforcements.Count + " in " + arriveIn.ToString("0.0")+ "s";
			for(int i = 0 ; i < reinforcements.Count ; i++){
				SquadronConfiguration config = reinforcements[i];
				config.UpdateName();
				// Each entry is read, updated and then stored back, so the list holds the new
				// value even when indexing returns a copy.
				reinforcements[i] = config;
			}
		}

		public void FreezeContent() {
			// The pooled list gathers the coords of the squads already processed, so each
			// FreezeContent call receives the coords of the earlier squads. The list goes back to
			// the pool at the end.
			List<Coords>  squadCoords = PoolList<Coords>.Reserve();
			for(int i = 0 ; i < reinforcements.Count ; i++){
				SquadronConfiguration squad = reinforcements[i];
				squad.FreezeContent(squadCoords);
				squadCoords.Add(squad.squadronCoords);
                reinforcements[i] = squad;
			}
			PoolList<Coords>.Free(squadCoords);
		}

	}
}
