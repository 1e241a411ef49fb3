/*
 * Dialog view variant with its own stacked or bottom look. It can use a separate TMP text
 * component, fades its CanvasGroup in on Show, and on Hide fades out before deactivating. It also
 * switches its stroke and background images between the configured warning and default colors.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Dialogs
{
    public class StackableDialogView : DialogView
    {
        [Header( "Bottom / Stack Version" )]
        [SerializeField] TMP_Text           textComponentStackVersion;
        [SerializeField] Image              dialogBackgroundStacked;
        [SerializeField] Image              dialogBackgroundBottom;
        [SerializeField] Image              dialogBackgroundStrokeStacked;
        [SerializeField] Image              dialogBackgroundStrokeBottom;
        [SerializeField] protected GameObject     mouseClickIndicatorForStack;

        /// <summary>
        /// Falls back to the base text component when none is assigned and stores it in the field,
        /// so later reads return that same component.
        /// </summary>
        protected override TMP_Text TextComponent
        {
            get
            {
                if (textComponentStackVersion == null)
                {
                    textComponentStackVersion = base.TextComponent;
                }

                return textComponentStackVersion;
            }
            set
            {
                textComponentStackVersion = value;
            }
        }

        public override void Show()
        {
            base.Show();
            
            var fader = gameObject.GetComponent<CanvasGroup>();
            if ( fader )
            {
                // Fades to full opacity over 0.3 s with DOTween; without a CanvasGroup nothing
                // fades.
                fader.DOFade( 1.0f, 0.3f );
            }
        }

        public override void Hide( bool _instantly = false )
        {
            // Sound, clearing and the Visible flag come first; the bubble cleanup, hidden event
            // and emitter shutdown run right away, even while a fade is still going.
            HandleHideSound();

            Clear();

            Visible = false;
            var fader = gameObject.GetComponent<CanvasGroup>();
            // When hidden instantly, or when there is no CanvasGroup, the object is deactivated
            // now; otherwise it deactivates only once the 0.3 s fade completes.
            if ( fader != null && !_instantly)
            {
                fader.DOFade( 0.0f, 0.3f ).OnComplete( () => gameObject.SetActive( false ) );
            }
            else
            {
                gameObject.SetActive( false );
            }

            CleanBubble( false );
            DispatchHiddenEvent();

            if ( holopodEmitter != null )
            {
                holopodEmitter.gameObject.SetActive( false );
            }
        }

        [ContextMenu("Set Warning Colors")]
        public void SetWarningColors()
        {
            // Strokes take WarningColor and backgrounds take WarningBackgroundColor.
            // SetDefaultColors reverses this with PrimaryColor and TextBackgroundColor; both can
            // be run from the inspector's context menu.
            dialogBackgroundStrokeBottom.color = GameConfig.Configuration.ColorsConfiguration.WarningColor;
            dialogBackgroundStrokeStacked.color = GameConfig.Configuration.ColorsConfiguration.WarningColor;
            dialogBackgroundBottom.color = GameConfig.Configuration.ColorsConfiguration.WarningBackgroundColor;
            dialogBackgroundStacked.color = GameConfig.Configuration.ColorsConfiguration.WarningBackgroundColor;
        }

        [ContextMenu("Set Default Colors")]
        public void SetDefaultColors()
        {
            dialogBackgroundStrokeBottom.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
            dialogBackgroundStrokeStacked.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
            dialogBackgroundBottom.color = GameConfig.Configuration.ColorsConfiguration.TextBackgroundColor;
            dialogBackgroundStacked.color = GameConfig.Configuration.ColorsConfiguration.TextBackgroundColor;
        }
    }
}
