/*
 * Shows a battleship module as either an intact or a damaged model, and plays destruction effects
 * when the module becomes damaged. DamageModule and RestoreModule both go through SetModuleState.
 * That method stores the new state (unless only the visual changes) and, while playing, spawns up
 * to two destruction effects under their holders. It then either swaps the models right away or
 * waits until an effect raises OnDestructionTriggered. Spawned effects and UpdateLookAts point
 * every Billboard at the camera tag held in lookAtCameraTag.
 */
namespace CryingSuns.Fight
{
	using CryingSuns.Tools;

	using UnityEngine;

	public class BattleshipModuleViz : MonoBehaviour, IDefinitionSubItem
	{
		public bool IsIntact { get => state == BattleshipModuleState.Intact; }
		public bool IsDamaged { get => state == BattleshipModuleState.Damaged; }
		/// <summary>
		/// Module destruction is independent from HP (destruction may be "before" the HP decrease)
		/// </summary>
		public void DamageModule(bool _isFinalDestruction, bool _withAnimation, bool _force = false, bool _visualDamageOnly = false)
		{
			// Set before SetModuleState so the model toggles read it: with _visualDamageOnly true
			// the stored state is left alone, but the damaged model is still shown and the intact
			// one hidden.
			this.isVisuallyDamaged = _visualDamageOnly;
			this.SetModuleState(BattleshipModuleState.Damaged, _isFinalDestruction, _withAnimation, _force, _visualDamageOnly);
		}

		public void RestoreModule()
		{
			this.isVisuallyDamaged = false;
			this.SetModuleState(BattleshipModuleState.Intact, false, true);
		}

		/// <summary>
		/// Camera tag that spawned destruction effects and UpdateLookAts hand to every Billboard.
		/// </summary>
		[SerializeField] private string lookAtCameraTag = "SpaceCamera";
		[SerializeField] private Transform intactModule;
		[SerializeField] private Transform damagedModule;
		[SerializeField] private BattleshipModuleDestruction destructionEffect;
		[SerializeField] private Transform destructionHolder;
		[SerializeField] private BattleshipModuleDestruction secondDestructionEffect;
		[SerializeField] private Transform secondDestructionHolder;

		private BattleshipModuleState state;
		private bool isVisuallyDamaged;

		/// <summary>
		/// Module destruction must be independent from HP (destruction may be "before" the HP decrease)
		/// Visual only will not change state and check whether the visual is matching the last state
		/// </summary>
		private void SetModuleState(BattleshipModuleState _state, bool _isFinalDestruction = false, bool _withAnimation = true, bool _force = false, bool _visualChangeOnly = false)
		{
			bool _isActionBeingDone = false;
			// The effect block runs only on a real state change or when forced, so calling
			// DamageModule twice without _force spawns effects once; otherwise the code only
			// resyncs the models below.
			if (state != _state || _force)
			{
				if (!_visualChangeOnly)
				{
					this.state = _state;
				}
				if (destructionEffect != null && destructionHolder != null)
				{
					// Effects spawn only when the resulting state is Damaged, in play mode and
					// with animation requested; in every other case the models swap immediately
					// below.
					if (IsDamaged && Application.isPlaying && _withAnimation)
					{
						var _destructionEffect = GameObject.Instantiate(destructionEffect, destructionHolder);
						_destructionEffect.Init(_isFinalDestruction);
						_destructionEffect.gameObject.ESetLayer(destructionHolder.gameObject.layer);
						var _billboards = _destructionEffect.gameObject.GetComponentsInChildren<Rendering.Billboard>(true);
						foreach (var _bbd in _billboards)
						{
							_bbd.SetFacingCameraTag(lookAtCameraTag);
						}
						// The model swap is deferred to this callback, and _isActionBeingDone
						// makes the code skip the immediate toggle.
						_destructionEffect.OnDestructionTriggered += OnDestructionTriggeredCb;
						_isActionBeingDone = true;
					}
				}
				if (secondDestructionEffect != null && secondDestructionHolder != null)
				{
					if (IsDamaged && Application.isPlaying && _withAnimation)
					{
						var _destructionEffect = GameObject.Instantiate(secondDestructionEffect, secondDestructionHolder);
						_destructionEffect.Init(_isFinalDestruction);
						_destructionEffect.gameObject.ESetLayer(destructionHolder.gameObject.layer);
						var _billboards = _destructionEffect.gameObject.GetComponentsInChildren<Rendering.Billboard>(true);
						foreach (var _bbd in _billboards)
						{
							_bbd.SetFacingCameraTag(lookAtCameraTag);
						}
						_destructionEffect.OnDestructionTriggered += OnDestructionTriggeredCb;
						_isActionBeingDone = true;
					}
				}
			}
			// With no effect pending, the models follow the state directly, and the visual damage
			// flag forces the damaged model even while the state is Intact.
			if (!_isActionBeingDone)
			{
				intactModule.gameObject.SetActive(IsIntact && !isVisuallyDamaged);
				damagedModule.gameObject.SetActive(IsDamaged || isVisuallyDamaged);
			}
		}

		private void OnDestructionTriggeredCb(BattleshipModuleDestruction _moduleDestruction)
		{
			// Unsubscribing makes each effect instance swap the models once; when two effects were
			// spawned, both run this same swap.
			_moduleDestruction.OnDestructionTriggered -= OnDestructionTriggeredCb;
			intactModule.gameObject.SetActive(false);
			damagedModule.gameObject.SetActive(true);
		}

		/// <summary>
		/// Includes inactive children, and stores the tag so effects spawned later face the same
		/// camera.
		/// </summary>
		public void UpdateLookAts(string _cameraTag)
		{
			lookAtCameraTag = _cameraTag;
			var _bbds = gameObject.GetComponentsInChildren<Rendering.Billboard>(true);
			foreach (var _bbd in _bbds)
			{
				_bbd.SetFacingCameraTag(lookAtCameraTag);
			}
		}
	}
}
