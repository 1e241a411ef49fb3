/*
 * Adds a speaker portrait to an animated dialog view. For each text, SetText either shows a sprite
 * chosen for the cleaned speaker key or, when the speaker resolves to an officer definition, hides
 * the image and instantiates that officer's renderer under it, mirrored, tinted and frozen.
 * Sprites are picked once per key and cached until the current dialog completes.
 * RefreshDialogEntry keeps that reset hooked to whichever dialog is current. Show applies the
 * pending sprite, and the end of the disappearance animation clears the image and any officer
 * renderer.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using Spine.Unity;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Dialogs
{
    public class IllustratedDialogView : AnimatedDialogView
    {
        /// <summary>
        /// Cleaned speaker key to its picked sprite, so one speaker keeps the same picture for a
        /// whole dialog.
        /// </summary>
        private readonly Dictionary<string, Sprite> speakerPictures = new Dictionary<string, Sprite>();
        /// <summary>
        /// Inset of the officer renderer above the bottom of the picture area.
        /// </summary>
        private const int OFFICER_AWAY_YPOSITION_FROM_BOTTOM = 35;

        /// <summary>
        /// Regex in order to retrieve picture picked for officer based on seed
        /// </summary>
        static Regex genericOfficerSeedRegex = new Regex( @"\|(\d+)+" );
        
        [SerializeField] Image speakerPictureDisplay;
        OfficerDefinition previousSpeakerDef;
        private DialogModel currentDialog;
        private Sprite newSpeakerSprite;

        void Start()
        {
            DialogController.OnEntryStarted += RefreshDialogEntry;
        }

        void OnDestroy()
        {
            DialogController.OnEntryStarted -= RefreshDialogEntry;
            if (currentDialog != null)
            {
                currentDialog.OnDialogCompleted -= ResetSpeakerDictionary;
            }
        }

        void RefreshDialogEntry( DialogEntry _newEntry )
        {
            // Acts only when the controller's dialog changes, moving the completion handler from
            // the old dialog to the new one.
            if ( currentDialog != DialogController.CurrentDialog )
            { 
                if (currentDialog != null)
                {
                    currentDialog.OnDialogCompleted -= ResetSpeakerDictionary;
                }

                currentDialog = DialogController.CurrentDialog;
                currentDialog.OnDialogCompleted += ResetSpeakerDictionary;
            }
        }
        
        public override void SetText( DialogModelTextInfo _info )
        {
            base.SetText( _info );

            string speakerKey = CleanSpeakerKey( _info.speaker );
            OfficerDefinition officerDef = TryGetSpeakerOfficerDef( _info );
            if ( officerDef == null )
            {
                speakerPictureDisplay.enabled = true;  
                
                // On a miss, TryGetValue sets newSpeakerSprite to null before FindSpriteForPicture
                // fills it, so after this block it always holds this speaker's sprite.
                bool alreadyAssignedPicture = speakerPictures.TryGetValue( speakerKey, out newSpeakerSprite );
                if ( !alreadyAssignedPicture )
                {
                    newSpeakerSprite = FindSpriteForPicture( speakerKey );
                }

                // The sprite is applied at once only when no sprite is shown; otherwise it waits
                // in newSpeakerSprite until Show.
                if ( speakerPictureDisplay.sprite == null )
                {
                    ChangeSpeakerImage( newSpeakerSprite );
                }
            
            }
            else
            {
                speakerPictureDisplay.enabled = false;

                // The renderer is rebuilt only when the officer changes. previousSpeakerDef is
                // reset when the image is cleared, so the next officer line builds it again.
                if ( previousSpeakerDef != officerDef )
                {
                    HierarchyTools.DestroyChildren( speakerPictureDisplay.transform );

                    var officerRenderer = officerDef.InstantiateInCanvas( speakerPictureDisplay.transform );

                    RectTransform rectTransform = officerRenderer.transform as RectTransform;
                    // Keeps the renderer's height and sets its bottom 35 units above the parent's
                    // bottom edge.
                    rectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, OFFICER_AWAY_YPOSITION_FROM_BOTTOM, rectTransform.sizeDelta.y );
                    // A negative x scale mirrors the renderer horizontally.
                    officerRenderer.transform.localScale = new Vector3(-1f, 1f, 1f );
                    officerRenderer.GetComponentInChildren<SkeletonGraphic>().color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
                    officerRenderer.GetComponentInChildren<SkeletonGraphic>().freeze = true;

                    previousSpeakerDef = officerDef;
                }
            }
        }

        void ResetSpeakerDictionary()
        {
            speakerPictures.Clear();
        }

        Sprite FindSpriteForPicture( string _cleanedSpeakerKey )
        {
            // Falls back to a random default picture when the key has none. Add cannot meet a
            // duplicate here, because this runs only after a cache miss.
            Sprite pickedPicture = DialogSpeakerPictures.PickRandomPictureForKey( _cleanedSpeakerKey, true );
            if ( pickedPicture == null )
            {
                pickedPicture = DialogSpeakerPictures.PickRandomDefaultSpeakerPicture();
            }

            speakerPictures.Add( _cleanedSpeakerKey, pickedPicture );

            return pickedPicture;
        }
        
        /// <summary>
        /// To remove 'AWAY' occurrence in speaker key. Replaced by the selected officer key if speaker is HERO
        /// </summary>
        /// <param name="_speakerKey">raw sepaker key from json</param>
        /// <returns>Speaker key without AWAY</returns>
        string CleanSpeakerKey( string _speakerKey )
        {
            // Removes every "AWAY", so "HEROAWAY" becomes "HERO".
            var speakerKey = _speakerKey.Replace("AWAY", "");
            if ( speakerKey == "HERO" && DialogController.selectedOfficerBubble is CommandCenterOfficerVizPrefab )
            {
                // For the hero, the selected officer's key is used instead: a key such as
                // "CS.DEFINITION.OFFICER.PILOT|12" loses its prefix, and the regex strips "|12",
                // giving "PILOT".
                speakerKey = ( DialogController.selectedOfficerBubble as CommandCenterOfficerVizPrefab ).Key.Replace("CS.DEFINITION.OFFICER.", "");
                speakerKey = genericOfficerSeedRegex.Replace( speakerKey, "" );
            }
            return speakerKey;
        }

        public override void Show()
        {
            base.Show();
            
            ChangeSpeakerImage( newSpeakerSprite );
        }

        public override void DisappearanceAnimationComplete()
        {
            base.DisappearanceAnimationComplete();
            
            ChangeSpeakerImage( null );
        }

        public void ChangeSpeakerImage( Sprite _speakerSprite )
        {
            if ( _speakerSprite != speakerPictureDisplay.sprite )
            {
                if ( _speakerSprite != null )
                {
                    RectTransform rectTransform = speakerPictureDisplay.transform as RectTransform;

                    // The width becomes the rect height times the texture aspect. For example, a
                    // 512×256 texture at height 200 gives a width of 400.
                    float aspect = (float)newSpeakerSprite.texture.width / (float)newSpeakerSprite.texture.height;
                    float newWidth = rectTransform.sizeDelta.y * aspect;
                    rectTransform.sizeDelta = new Vector2( newWidth, rectTransform.sizeDelta.y );
                }
                else
                {
                    // Clearing also destroys any officer renderer and forgets the last officer.
                    HierarchyTools.DestroyChildren( speakerPictureDisplay.transform );
                    previousSpeakerDef = null;
                }
                speakerPictureDisplay.sprite = newSpeakerSprite;
            }
        }
    }
}
