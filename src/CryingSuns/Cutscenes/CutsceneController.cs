/*
 * Sets up and runs a cutscene built around one dialog. Start hands a constant-seed randomizer to
 * the child DialogController. InitSceneFromDialog then resolves the dialog, activates the child
 * objects whose tags match its scene-context values, and resets dialog view cameras, after which
 * Start applies ambiance and fires audio events. Later an animation event or a timer calls
 * StartDialogFromAnimationEvent, which starts the dialog and hooks its completion to ExitCutscene.
 * ExitCutscene clears the run's cutscene id and either returns to the game or quits the cutscene.
 */
using CryingSuns.Dialogs;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace CryingSuns.Cutscenes
{
	public class CutsceneController : MonoBehaviour
	{
		[SerializeField] bool isInGame = true;
		[SerializeField] List<string> debugContextIds;
		[SerializeField] WwiseEventLinkNames music;
		
		// CACHE
		StellarAmbianceManager 		stellarAmbiance;
		DialogController 			dialogController;
		private GameObjectIdentifier [] activableObjects;
		private DialogPropsFSMConnector dialogPropsFSMConnector;
		
		private DialogDefinition dialogInCutscene;

		/// <summary>
		/// Fetched lazily from the children. The first access also subscribes
		/// OnDialogStartedOrResumedCb, and later accesses return the cached instance without
		/// subscribing again.
		/// </summary>
		private DialogController DialogController
		{
			get
			{
				if ( dialogController == null )
				{
					dialogController = GetComponentInChildren<DialogController>();
					dialogController.OnDialogStartedOrResumed += OnDialogStartedOrResumedCb;
				}

				return dialogController;
			}
		}

		public GameObjectIdentifier [] ActivableObjects
		{
			get
			{
				if ( activableObjects == null )
				{
					// Passing true includes inactive children, which are the objects
					// InitSceneFromDialog may activate. The array is cached after the first call.
					activableObjects = GetComponentsInChildren<GameObjectIdentifier>( true );
				}

				return activableObjects;
			}
		}

		public DialogPropsFSMConnector DialogPropsFSMConnector
		{
			get
			{
				if ( dialogPropsFSMConnector == null )
				{
					dialogPropsFSMConnector = GetComponent<DialogPropsFSMConnector>();
				}

				return dialogPropsFSMConnector;
			}
		}


		void Start ()
		{	
			// In case the scene is started directly, create an EventSystem for input picks
			if ( RootScene.GameInConfinedMode )
			{
				if ( GameObject.FindObjectOfType<EventSystem>() == null )
				{
					new GameObject( "[Dynamic Event System]" , typeof( EventSystem ), typeof( StandaloneInputModule ) );
				}
			}
			
			// The randomizer must be set before starting any dialog
			SeededRandomizer randomizer = new SeededRandomizer( 42 );
			// The randomizer is set through the property, so this is also where the
			// DialogController is first fetched and its callback hooked.
			DialogController.OverwriteRandomizer( randomizer );

			InitSceneFromDialog();

			stellarAmbiance = GetComponentInChildren<StellarAmbianceManager>();
			if ( stellarAmbiance != null )
			{
				if ( stellarAmbiance.HasDefaultAmbiance )
				{
					stellarAmbiance.TryApplyDefaultAmbiance();
				}
			}
			
			WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.EventStoryEnd, null );
			WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.EventNormalEnd, null );

			WwiseEventLinks.TriggerNamedLink(music, null);
		}
		
		void OnDestroy()
		{
			if (DialogController != null)
			{
				DialogController.OnDialogStartedOrResumed -= OnDialogStartedOrResumedCb;
				if (DialogController.CurrentDialog != null)
                {
					DialogController.CurrentDialog.OnDialogCompleted -= ExitCutscene;
                }
			}
		}

		public void ExitCutscene()
		{
			// Clearing the id makes later lookups fall back to the controller's
			// OverridingDialogId.
			if ( GameState.HasCurrentRunState )
			{
				GameState.CurrentRunState.CutsceneDialogId = string.Empty;
			}

			if ( isInGame )
			{
				// Passes the negation of CS001Controller.isFromChapterFour.
				RootScene.Instance.BackFromCutscene(!CS001Controller.isFromChapterFour);
			}
			else
			{
				RootScene.QuitCutscene();
			}
		}

		public void InitSceneFromDialog()
		{
			// FIND CONTEXT TAGS
			if ( GameState.HasCurrentRunState && !string.IsNullOrEmpty( GameState.CurrentRunState.CutsceneDialogId ) )
			{
				dialogInCutscene = DialogDatabase.GetRealDialog( GameState.CurrentRunState.CutsceneDialogId, null );
			}
			else if ( !string.IsNullOrEmpty( DialogController.OverridingDialogId ) )
			{
				dialogInCutscene = DialogDatabase.GetRealDialog( DialogController.OverridingDialogId, null );
			}
			else
			{
				Assert.IsTrue( false, "No dialog to start in cutscene !" );
			}

			List<Tag> contextTags = new List<Tag>();
			// Tags come from the dialog's scene-context tags. Only when no dialog was found and
			// the game runs confined are tags built from debugContextIds, so an id "bridge"
			// becomes "scene-context=bridge".
			if ( dialogInCutscene != null )
			{
				dialogInCutscene.FillWithTagsMatching( contextTags, "scene-context" );
			} 
			else if( RootScene.GameInConfinedMode )
			{
				// DEBUG, FETCH CONTEXT IDs FROM INSPECTOR
				foreach ( var id in debugContextIds )
				{
					contextTags.Add( "scene-context=" + id );
				}
			}
			

			// FILTER OBJECTS
			var filter = new TagFilterOperator( TagFilterOperatorType.Or );
			foreach ( var tag in contextTags )
			{
				filter.AddFilter( tag.specifiedValue, 1 );
			}

			if ( !filter.IsEmpty )
			{
				var activables = new List<GameObjectIdentifier>();
				filter.FilterAndFill( ActivableObjects, activables );

				foreach ( var obj in activables )
				{
					obj.Activate();
				}
			}

			// RESET DIALOGVIEW POSITION FROM CAMERA
			DialogView[] views = GameObject.FindObjectsOfType<DialogView>();
			foreach ( var v in views )
			{
				v.ResetCamera();
			}
		}

		public void StartDialogFromAnimationEvent()
		{
			ActivateFastForward();

			string dialogId;
			// Uses the same priority as InitSceneFromDialog, so both methods pick the same dialog.
			if ( GameState.HasCurrentRunState && !string.IsNullOrEmpty( GameState.CurrentRunState.CutsceneDialogId ) )
			{
				dialogId = GameState.CurrentRunState.CutsceneDialogId;
			}
			else
			{
				dialogId = DialogController.OverridingDialogId;
			}
			
			DialogController.StartWithDialogId( dialogId );
			// Completion exits the cutscene. OnDestroy removes this handler from whatever dialog
			// is current at that time.
			DialogController.CurrentDialog.OnDialogCompleted += ExitCutscene;
		}

		public void GoToCredits()
		{
			// In confined mode this does nothing. Otherwise it clears the command center's
			// in-progress dialog before quitting the cutscene with true.
			if ( !RootScene.GameInConfinedMode )
			{
				CommandCenterController.Instance.DialogController.ClearDialogInProgress();
				RootScene.QuitCutscene( true );
			}
		}

		#region Dialog Callbacks

		/// <summary>
		/// Runs the callback supplied by DialogController right away, so a started or resumed
		/// dialog goes on without waiting.
		/// </summary>
		void OnDialogStartedOrResumedCb( UnityEngine.Events.UnityAction _dialogStartCallback )
		{
			_dialogStartCallback.Invoke();
		}

		#endregion

		void DeactivateFastForward()
		{
			if ( DebugShortcuts.HasInstance )
				DebugShortcuts.Instance.DeactivateFastForward();
		}


		void ActivateFastForward()
		{
			if ( DebugShortcuts.HasInstance )
				DebugShortcuts.Instance.ActivateFastForward();
		}
	}
}
