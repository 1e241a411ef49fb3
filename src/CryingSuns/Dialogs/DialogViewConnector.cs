/*
 * Draws a pointer beneath a dialog box as one LineWorks polyline of five points, stroked white and
 * filled with the dialog background color. InitConnector only stores the box, the speaker anchor
 * and the anchor's screen side. DisplayConnector starts a coroutine that, at the end of the frame,
 * builds the LineWorks objects on first use and recomputes the points from the box's world
 * corners. Positions other than Bottom log a warning and leave the points unchanged.
 * HideConnectors swaps the points for a single distant one until the next draw.
 */
using System.Collections;
using System.Collections.Generic;
using LineWorks;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Dialogs
{
    /// <summary>
    /// DialogViewConnector uses lineWorks to print a connector from the dialog box to the talking character.
    /// At the moment this connector is only wrapping the dialog box from bottom side. Later other sides of the dialog box may be supported.  
    /// </summary>
    public class DialogViewConnector: MonoBehaviour
    {
        public enum LinePosition
        {
            Left, 
            Right, 
            Top, 
            Bottom
        }

        public enum OrientationStrategy
        {
            Auto,
            ForcedLeft,
            ForcedRight
        }

        [SerializeField] private LinePosition linePosition = default;
        /// <summary>
        /// ForcedLeft, or a Left screen anchor, is tested before ForcedRight, so ForcedRight
        /// combined with a Left anchor still draws on the left.
        /// </summary>
        [SerializeField] private OrientationStrategy orientationStrategy = default;

        /// <summary>
        /// Line width, replaced by 1 when the parent canvas renders as a screen space overlay
        /// </summary>
        [SerializeField] private float customStrokeWidth = STROKE_WIDTH;

        [SerializeField] private RectTransform dialogContainingBox = default;
        public Transform anchorToTalkingCharacter;

        private AnchorPositionInScreen anchorPositionInScreen;

        private LW_Canvas linework;
        private LW_Stroke stroke;
        private LW_Fill fill;
        private LW_Polyline2D dialogBubbleConnector;

        private Vector2[] dialogBubbleConnectorPoints;
        private Vector3[] dialogBoxCorners;
        /// <summary>
        /// Stays true until the first draw that has an anchor, so LineWorks objects are created at
        /// most once.
        /// </summary>
        private bool needLineworksInitialisation = true;


        const float STROKE_WIDTH = 0.025f;
        /// <summary>
        /// Upper bound on the pointer's total width along the bottom edge.
        /// </summary>
        const float MAX_CONNECTOR_WIDTH = 100f;
        /// <summary>
        /// Depth of the tip below the edge line and width of the tip's base, so half is 5.
        /// </summary>
        const float CONNECTOR_POINTER_SIZE = 10f;
        /// <summary>
        /// Added to half the connector width to push the connector sideways when a side is forced
        /// or anchored.
        /// </summary>
        const float DIALOGBOX_SIDE_MARGIN = 15f;
        /// <summary>
        /// Height of the edge line above the origin; the tip sits 10 below it, at −5.
        /// </summary>
        const float DIALOGBOX_SPRITE_MARGIN = 5f;

        // corners order : BL -> TL -> TR -> BR
        Vector3 BottomLeftCorner => dialogBoxCorners[0];
        Vector3 BottomRightCorner => dialogBoxCorners[3];
        
        private float connectorPointerHalfSize => CONNECTOR_POINTER_SIZE / 2;

        /// <summary>
        /// Draws nothing by itself; DisplayConnector has to follow.
        /// </summary>
        public void InitConnector( RectTransform _dialogContainingBox, Transform _anchorToTalkingCharacter, AnchorPositionInScreen _anchorPositionInScreen )
        {
            anchorPositionInScreen = _anchorPositionInScreen;
            dialogContainingBox = _dialogContainingBox;
            anchorToTalkingCharacter = _anchorToTalkingCharacter;
            
        }

        private void InitLineWorksElements()
        {
            linework = LW_Canvas.Create( gameObject, "DialogBox Connectors Lineworks Canvas", false );
            linework.raycastTarget = false;
            // The box position is copied only here, at the first draw.
            transform.position = dialogContainingBox.position;
            // Five slots, matching the five points ComputeBottomConnector returns.
            dialogBubbleConnectorPoints = new Vector2[ 5 ];
            
            linework.featureMode = FeatureMode.Advanced;
        
            linework.strokeDrawMode = StrokeDrawMode.Draw3D;
            linework.joinsAndCapsMode = JoinsAndCapsMode.Shader;
            
            float strokeWidth = customStrokeWidth;
            if ( GetComponentInParent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay )
            {
                strokeWidth = 1;
            }
            
            stroke = LW_Stroke.Create( Color.white, strokeWidth );
            stroke.linejoin = Linejoin.Round;
        
            var backgroundColor = GameConfig.Configuration.ColorsConfiguration.DialogBoxOpaqueBackground;
            fill = LW_Fill.Create( backgroundColor );
        
            dialogBubbleConnector = LW_Polyline2D.Create( dialogBubbleConnectorPoints, false );
            dialogBubbleConnector.styles.Add( stroke );  
            dialogBubbleConnector.styles.Add( fill );

            linework.graphic.Add( dialogBubbleConnector );
        }

        [ContextMenu( "Hide Connectors" )]
        public void HideConnectors()
        {
            // The array is null until the LineWorks objects exist, so hiding before the first draw
            // does nothing.
            if ( dialogBubbleConnectorPoints != null )
            {
                dialogBubbleConnectorPoints = new Vector2[]
                {
                    new Vector2( -99999f, -99999f )
                };

                dialogBubbleConnector.Set( dialogBubbleConnectorPoints, false );
            }
        }
        
        [ContextMenu( "Display Connectors" )]
        public void DisplayConnector()
        {
            if ( dialogContainingBox != null )
            {
                StartCoroutine( DrawConnector() );
            }
        }

        IEnumerator DrawConnector()
        {
            // The coroutine runs after the rest of the current frame, and only then are the anchor
            // and the box corners read.
            yield return new WaitForEndOfFrame();
            
            if ( anchorToTalkingCharacter != null )
            {
                if ( needLineworksInitialisation )
                {
                    needLineworksInitialisation = false;
                    InitLineWorksElements();
                }
                
                DrawDialogBoxConnextor();
            }
            else
            {
                Debug.LogWarning( "Requested connector drawing without anchor to talking character" );
            }
        }

        void DrawDialogBoxConnextor()
        {
            // The corners go into the field rather than a local, because BottomLeftCorner and
            // BottomRightCorner read the field; it must be filled before ComputeBottomConnector
            // runs.
            dialogBoxCorners = new Vector3[4];

            dialogContainingBox.GetWorldCorners( dialogBoxCorners );

            switch ( linePosition )
            {
                case LinePosition.Bottom:
                    dialogBubbleConnectorPoints = ComputeBottomConnector( dialogBoxCorners );
                    break;
                
                default:
                    Debug.LogWarning( "Not Implemented so far" );
                    break;
            }
            
            dialogBubbleConnector.Set( dialogBubbleConnectorPoints, false );
        }

        Vector2[] ComputeBottomConnector( Vector3[] _dialogBoxCorners )
        {
            // Half the box width minus 30, at least 30, capped at 100. For example, width 300
            // gives max(30, 120) = 120, then min(100, 120) = 100; width 100 gives max(30, 20) =
            // 30.
            float fittingWidth = Mathf.Max( 30, ( dialogContainingBox.sizeDelta.x * 0.5f ) - 30 );
            float connectorWidth = Mathf.Min( MAX_CONNECTOR_WIDTH, fittingWidth);

            float computedSideMargin = 0;
            float leftAndRightHeightOffset = 0;
            float pointerPojectionOnBottomBox = 0;
            float pointerOffsetFromCharacter = -connectorPointerHalfSize;
            float pointerOffsetFromHologram = connectorPointerHalfSize;
            Vector2 startingPointOnBottomLine;

            
            // Midpoint of the bottom edge in world space, used only by the Auto branch.
            Vector3 dialogBoxMiddle = ( BottomLeftCorner + BottomRightCorner ) / 2;
            
            if ( orientationStrategy == OrientationStrategy.ForcedLeft || anchorPositionInScreen == AnchorPositionInScreen.Left )
            {
                // Left case with width 100: margin 65, height offset −25, tip offset −5. With
                // start (65, 5) the points are (15, 5), (35, 5), (35, −5), (45, 5) and (115, 5).
                computedSideMargin =  connectorWidth / 2.0f + DIALOGBOX_SIDE_MARGIN;
                pointerPojectionOnBottomBox = pointerOffsetFromCharacter;
                leftAndRightHeightOffset = -connectorWidth / 4;
            }
            else if ( orientationStrategy == OrientationStrategy.ForcedRight || anchorPositionInScreen == AnchorPositionInScreen.Right )
            {
                computedSideMargin = -( connectorWidth / 2.0f + DIALOGBOX_SIDE_MARGIN );
                pointerPojectionOnBottomBox = pointerOffsetFromHologram;
                leftAndRightHeightOffset = connectorWidth / 4;
            }
            else
            {
                // The anchor must be more than 1.5 world units from the midpoint to count as left
                // or right. Inside that band the tip leans left as in the left case, while margin
                // and offset stay 0, so the connector is centred on x 0.
                float threshold = 1.5f;

                bool isCharacterOnTheLeft = anchorToTalkingCharacter.position.x < dialogBoxMiddle.x - threshold;
                bool isCharacterOnTheRight = anchorToTalkingCharacter.position.x > dialogBoxMiddle.x + threshold;
                
                if ( isCharacterOnTheLeft )
                {
                    pointerPojectionOnBottomBox = pointerOffsetFromCharacter;
                }
                else if ( isCharacterOnTheRight )
                {
                    pointerPojectionOnBottomBox = pointerOffsetFromHologram;
                }
                else
                {
                    pointerPojectionOnBottomBox = pointerOffsetFromCharacter;
                }
            }

            startingPointOnBottomLine = new Vector2( computedSideMargin, DIALOGBOX_SPRITE_MARGIN );

            // The points run from the left end along the edge, down to the tip, back up, and on to
            // the right end; the tip's base is 10 wide, centred on the height offset.
            return new [] {
                startingPointOnBottomLine + new Vector2( -connectorWidth / 2.0f, 0 ),
                startingPointOnBottomLine + new Vector2( leftAndRightHeightOffset - connectorPointerHalfSize, 0 ),
                startingPointOnBottomLine +new Vector2( leftAndRightHeightOffset + pointerPojectionOnBottomBox,  -CONNECTOR_POINTER_SIZE),
                startingPointOnBottomLine + new Vector2( leftAndRightHeightOffset + connectorPointerHalfSize, 0 ),
                startingPointOnBottomLine + new Vector2(connectorWidth/2.0f, 0 ),
            };
        }
    }
}
