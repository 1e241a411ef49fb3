/*
 * Drives one on-screen dialog box: it writes a dialog line into a TextMeshPro text with a gradual
 * reveal, adds the speaker name, faction logo and sizing, and places its bubble next to the
 * talking character as seen by the characters camera. The reveal comes from static helpers.
 * FormatVisibleText walks rich text one character at a time, stops after a given number of visible
 * characters, closes the tags still open and keeps the rest as a transparent tail, so layout
 * doesn't jump as text grows. That parsing state lives in static fields shared by every instance.
 * Show, ShowBubble, CleanBubble and Hide toggle activity, fade the bubble through a single DOTween
 * sequence, play optional Wwise sounds and raise Shown and Hidden. Placement projects the anchor
 * transform to the viewport, splits a 16:9 panel into thirds and picks left, middle or right
 * anchoring for the bubble rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CryingSuns.Fight;
using CryingSuns.Rendering;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using LayoutRebuilder = UnityEngine.UI.LayoutRebuilder;

namespace CryingSuns.Dialogs
{
	/// <summary>
	/// Subclasses can override TextComponent, Key, Show, Hide, SetText, HandleSpeaker and the
	/// indicator methods; the static text-formatting helpers work without an instance.
	/// </summary>
	public class DialogView : MonoBehaviour
	{
        /// <summary>
        /// Seconds for the bubble fade-in in ShowBubble; InstantBubbleHide fades out in half of it,
        /// 0.175 s.
        /// </summary>
        const float bubbleApparitionTiming = 0.35f;
		#region Inspector

		[SerializeField]
		protected PredefinedColor color = default(Color);

		[SerializeField]
		private GameObject mouseclickWaitingIcon;

		[SerializeField]
		private GameObject rotatingWaitingIcon;

		/// <summary>
		/// When set, SetText fits the text rect to its content, capped at maxWidth in width, and
		/// grows the container around it.
		/// </summary>
		[SerializeField]
		private bool resizableWindow;

		[SerializeField]
		private float maxWidth = 400;

		/// <summary>
		/// Read through Key, which upper-cases it; compared with fixed speaker keys in the command
		/// centre special cases.
		/// </summary>
		[SerializeField]
		protected string key;

        [SerializeField]
        private bool displaySpeaker;

        [SerializeField]
        protected RectTransform dialogBubbleContainer;

        public DialogViewConnector dialogViewConnector;

        [SerializeField]
        protected Transform anchorToTalkingCharacter;

        public Image holopodEmitter;

        [SerializeField]
        bool persistantWindow;

        /// <summary>
        /// For Middle or Top, the projected anchor is shifted down by 0.5 or 1 viewport and the
        /// bubble is anchored at that height; any other value keeps y at 0. Both placement methods
        /// must agree on this offset.
        /// </summary>
        [SerializeField]
        private DialogViewVerticalAnchorReferencial verticalAnchorReferencial;

        [Header("Audio Settings")]
        [SerializeField]
        private bool playSoundOnShow;

        [SerializeField]
        private WwiseEventLinkNames showSoundLinkName;

        [SerializeField]
        private bool playSoundOnHide;

        [SerializeField]
        private WwiseEventLinkNames hideSoundLinkName;

        [SerializeField]
        private Transform factionLogoHolder;
        
        [SerializeField]
        private Transform factionLogoHolderCenter;

        /// <summary>
        /// Faction whose logos are currently shown; UpdateFactionLogo skips rebuilding when the
        /// speaker maps to the same one.
        /// </summary>
        private string currentFactionName;

        /// <summary>
        /// When false, AdaptDialogBoxAnchorPosition still sets anchors and pivot but leaves
        /// anchoredPosition apart from rounding; ResetCamera turns it back on.
        /// </summary>
        [SerializeField]
        private bool updateAnchorPositions = true;

        [SerializeField]
        [Header("Speaker")]
        protected CharacterBehaviour speakerVisual;

        [SerializeField]
        private Image speakerPicture;

        [SerializeField]
        private TMPro.TextMeshProUGUI speakerName;
        
		[SerializeField]
		private TMPro.TextMeshProUGUI speechText;

		#endregion Inspector

		// Events
		public event UnityAction<DialogView> Shown;
		public event UnityAction<DialogView> Hidden;

		public bool PersistantWindow => persistantWindow;

		public bool Visible { get; set; }

		/// <summary>
		/// Raw speaker string from the last SetText call, including any AWAY marker;
		/// RefreshTextUppercasing reads it.
		/// </summary>
		public string SpeakerKey { get; private set; }

		public CharacterBehaviour SpeakerVisual => speakerVisual;

		// First child component of type TMP_Text, depth-first search
		protected virtual TMPro.TMP_Text TextComponent {
			// Resolves the text lazily: first the serialized field, then the first TextMeshProUGUI
			// under this object including inactive ones, then the first one under the bubble
			// container. The result is cached in speechText.
			get {
				if (speechText != null) {
					return speechText;
				}

				speechText = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
				if (speechText == null) {
					speechText = dialogBubbleContainer.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
				}

				Assert.IsNotNull(speechText, "speechText is null and shouldn't be " + Key);
				return speechText;
			}
			set {
				Assert.IsNotNull(null, "WTF this set should not be used" + Key);
			}
		}

		protected DialogController dialogController;
		/// <summary>
		/// Found in the scene on first access when not assigned. OnDestroy reads the backing field
		/// instead, so it never triggers this search.
		/// </summary>
		public DialogController DialogController {
			get {
				if (dialogController == null) {
					dialogController = FindObjectOfType<DialogController>();
				}

				return dialogController;
			}

			set { dialogController = value; }
		}

		private string CurrentDialogId => DialogController.CurrentDialogId;

		/// <summary>
		/// The text's parent, which SetText grows by the margin. If that parent is not a
		/// RectTransform, this is null and SetText resizes this view's own rect instead.
		/// </summary>
		private RectTransform TextContainer => TextComponent.transform.parent.transform as RectTransform;

		protected RectTransform TextRectTransform => TextComponent.transform as RectTransform;

		/// <summary>
		/// Reads the static text shared by all views, so it reflects whichever view last formatted
		/// or cleared text.
		/// </summary>
		public bool HasEmptyText => completeFormattedText == "";

		public virtual string Key => key.ToUpper();
        
		/// <summary>
		/// Speaker names keyed by speaker, valid only for the dialog id stored above. A new dialog
		/// id empties the cache, so a randomly generated name stays the same within one dialog.
		/// </summary>
		private string currentDialogIdUsedForNameGen;
		private readonly Dictionary<string, string> cachedSpeakerNames = new Dictionary<string, string>();

		/// <summary>
		/// Padding on each side, so the container ends up 60 units larger than the text in both
		/// directions.
		/// </summary>
		private const int TEXT_SIZE_MARGIN = 30;

		// - dialog parsing

		private static readonly Stack<string> openingTags = new Stack<string>();
		/// <summary>
		/// Match a colour opening tag with a hex value and the colour closing tag.
		/// CloseTagsOnVisibleText strips both from the hidden tail so its own transparent wrapper
		/// is the only colour applied.
		/// </summary>
		private static readonly Regex colorOpeningTagRegex = new Regex("<color=#[0-9a-fA-F]+>");
		private static readonly Regex colorClosingTagRegex = new Regex("</color>");

		/// <summary>
		/// All parsing state below is static and shared by every instance; each FormatVisibleText
		/// call overwrites the result of the previous one.
		/// </summary>
		private static string completeFormattedText = "";
		private static string visibleFormattedText = "";
		/// <summary>
		/// Hidden tail appended after the visible text; reset to "" when a positive limit is given,
		/// and left that way when the whole text fits.
		/// </summary>
		public static string invisibleFormattedText = "";

		/// <summary>
		/// Visible characters read so far, tags excluded; its length is what the character limit is
		/// checked against.
		/// </summary>
		private static string currentRawText = "";
		private static string currentTag = "";

		/// <summary>
		/// States of the character scanner: plain text, just after '&lt;', inside an opening tag,
		/// inside a closing tag.
		/// </summary>
		private enum ParsingStatus
		{
			InRawText,
			NewTag,
			InOpeningTag,
			InClosingTag
		}

		private static ParsingStatus parsingStatus = ParsingStatus.InRawText;
		/// <summary>
		/// Length of the tag-free text of the whole entry. Closing tags are appended to the visible
		/// text only while fewer characters than this are shown.
		/// </summary>
		private static int fullDialogEntrySize = 0;
        private Camera charactersCamera;

        /// <summary>
        /// True until the first anchoring. It is cleared before each AdaptDialogBoxAnchorPosition
        /// it triggers, so the box is anchored once, apart from the command centre case in
        /// CheckAndApplyDialogAdaptation.
        /// </summary>
        [SerializeField]
        protected bool needAnchoring = true;
        private DialogViewInditacorType iconType;

        /// <summary>
        /// The one fade sequence the bubble may have; every new fade first kills it through
        /// CleanDialogAppartionBubble.
        /// </summary>
        protected Sequence dialogAppartionBubble;

		/// <summary>
		/// The left operand runs first, so the invisibleFormattedText read here is the tail
		/// produced by this same FormatVisibleText call.
		/// </summary>
		public static string FormatDialogText(DialogModelTextInfo _info)
		{
			return FormatVisibleText( _info.formattedText, _info.rawText.Length , _info.displayedCharactersCount ) + invisibleFormattedText;
		}

		/// <summary>
		/// Copies characters into visibleFormattedText and stops once _maxCharacterDisplayed
		/// tag-free characters have been read, then closes open tags. Example:
		/// '&lt;b&gt;Hi&lt;/b&gt; there', raw length 8, limit 1. The characters '&lt;', 'b' and
		/// '&gt;' push 'b' without counting, and 'H' brings the count to 1. Visible becomes
		/// '&lt;b&gt;H&lt;/b&gt;' and the tail a transparent '&lt;b&gt;i&lt;/b&gt; there'. If the
		/// limit is never reached, the full text is returned and the tail stays empty.
		/// </summary>
		public static string FormatVisibleText(string _formattedText, int _rawTextSize, int _maxCharacterDisplayed)
		{
			completeFormattedText = _formattedText;
			fullDialogEntrySize = _rawTextSize;

			visibleFormattedText = "";
			// A limit of zero or less skips the scan, so the visible part stays empty and
			// CloseTagsOnVisibleText may turn the whole text into the hidden tail.
			if ( _maxCharacterDisplayed > 0 ) {
				invisibleFormattedText = "";

				currentRawText = "";
				currentTag = "";

				parsingStatus = ParsingStatus.InRawText;

				foreach ( char c in _formattedText ) {
					visibleFormattedText += c; // declared before pseudo-parsing so last displayed char with <, like "<", will be taken in account

					switch ( parsingStatus ) {
						case ParsingStatus.InRawText:
							HandleCharInRawText( c );
							break;
						case ParsingStatus.NewTag:
							HandleCharInNewTag( c );
							break;
						case ParsingStatus.InClosingTag:
							HandleCharInClosingTag( c );
							break;
						case ParsingStatus.InOpeningTag:
							HandleCharInOpeningTag( c );
							break;
					}

					// Checked after the character is handled, so tag characters never count and
					// the break lands right after a visible character.
					if ( currentRawText.Length >= _maxCharacterDisplayed ) {
						CloseTagsOnVisibleText();
						break;
					}
				}
			} else {
				CloseTagsOnVisibleText();
			}

			return visibleFormattedText;
        }

		/// <summary>
		/// Makes CharactersCamera look the camera up again on next access and lets
		/// AdaptDialogBoxAnchorPosition move the bubble again. needAnchoring is untouched, so the
		/// lookup re-anchors only if it is still true.
		/// </summary>
		public void ResetCamera()
		{
			charactersCamera = null;
			updateAnchorPositions = true;
		}

        public Camera CharactersCamera
        {
			// Looks for an object tagged CharactersCamera and falls back to Camera.main. The field
			// is assigned and needAnchoring cleared before anchoring runs, so the nested
			// CharactersCamera reads inside AdaptDialogBoxAnchorPosition return the cached camera
			// instead of recursing.
			get {
				if ( charactersCamera == null )
				{
					var speaker = GameObject.FindWithTag( "CharactersCamera" );
					if ( speaker != null )
						charactersCamera = speaker.GetComponent<Camera>();
					else
						charactersCamera = Camera.main;

					if (needAnchoring)
					{
						needAnchoring = false;
						AdaptDialogBoxAnchorPosition();
					}
				}

				return charactersCamera;
			}
        }

		/// <summary>
		/// Kill(false) stops the sequence without running its OnComplete. A pending deactivate from
		/// a fade-out, or a callback from a fade-in, is therefore dropped when a new fade starts or
		/// the view is destroyed.
		/// </summary>
		protected void CleanDialogAppartionBubble()
		{
			if ( dialogAppartionBubble != null && dialogAppartionBubble.IsActive() )
				dialogAppartionBubble.Kill(false);
			dialogAppartionBubble = null;
		}

		/// <summary>
		/// Also destroys the speaker visual and the bubble container. The controller field is used
		/// directly, so no scene search happens during destruction.
		/// </summary>
		private void OnDestroy()
		{
			CleanDialogAppartionBubble();

			if (dialogController != null)
				dialogController.RemoveView(this);

			if (speakerVisual != null)
				Destroy(speakerVisual.gameObject);

			if (dialogBubbleContainer != null)
				Destroy (dialogBubbleContainer.gameObject);
        }

		/// <summary>
		/// Sets the portrait and the name localized under speaker.&lt;key&gt;; unlike
		/// GetSpeakerName, it uses neither the cache nor random NPC names.
		/// </summary>
		public void LoadPictureAndName(Sprite _newPicture, string _speakerKey)
		{
			speakerPicture.sprite = _newPicture;
			string spk = i18n.t("speaker." + _speakerKey);
			speakerName.text = spk;
		}

		#region Parsing

		/// <summary>
		/// Each handler advances the static scanner by one character; '&lt;' starts a tag and any
		/// other character counts as visible text.
		/// </summary>
		private static void HandleCharInRawText( char _char )
		{
			if ( _char == '<' ) {
				parsingStatus = ParsingStatus.NewTag;
			}
			else {
				currentRawText += _char;
			}
		}

		/// <summary>
		/// A '/' right after '&lt;' marks a closing tag; any other character is the first character
		/// of an opening tag.
		/// </summary>
		private static void HandleCharInNewTag( char _char )
		{
			if ( _char == '/' ) {
				parsingStatus = ParsingStatus.InClosingTag;
			}
			else {
				parsingStatus = ParsingStatus.InOpeningTag;
				currentTag += _char;
			}
		}

		private static void HandleCharInOpeningTag( char _char )
		{
			// On '>' the tag text, with trailing spaces trimmed, is pushed on openingTags, the
			// stack of tags open at the current position. Attributes stay in the string, e.g.
			// 'color=#ff0000'.
			if ( _char == '>' ) {
				openingTags.Push( currentTag.TrimEnd() );
				parsingStatus = ParsingStatus.InRawText;
				currentTag = "";
			}
			else {
				currentTag += _char;
			}
		}

		private static void HandleCharInClosingTag( char _char )
		{
			// The closing tag's name is collected but never compared: '>' pops the most recent
			// opening tag, so tags must nest properly. The text must not close more tags than it
			// opened, as Stack.Pop on an empty stack throws.
			if ( _char == '>' ) {
				openingTags.Pop();
				parsingStatus = ParsingStatus.InRawText;
				currentTag = "";
			}
			else {
				currentTag += _char;
			}
		}

		/// <summary>
		/// Keeps the tag name up to its first non-letter. Example: 'size=20' matches '=' at index
		/// 4, giving '&lt;/size&gt;'. For 'b' there is no match, Value is empty and IndexOf("")
		/// returns 0, so the whole tag is kept: '&lt;/b&gt;'.
		/// </summary>
		private static string ClosingTagFromOpeningTag( string _openingTag )
		{
			var regex = new Regex( "[^a-z]", RegexOptions.IgnoreCase );
			Match match = regex.Match( _openingTag );

			int index = _openingTag.IndexOf(match.Value);

			string closingTag = _openingTag;
			if ( index > 0 )
				closingTag = _openingTag.Substring( 0, index );

            return string.Format("</{0}>", closingTag);
        }

		/// <summary>
		/// Splits the text at the visible cut: the rest becomes a hidden tail that still takes
		/// layout space, and the visible part gets closing tags. Nothing is hidden when the whole
		/// text was copied or the scanner is inside a tag.
		/// </summary>
		private static void CloseTagsOnVisibleText()
		{
            if (visibleFormattedText.Length == completeFormattedText.Length || parsingStatus != ParsingStatus.InRawText)
            {
                invisibleFormattedText = "";
                return;
            }

            invisibleFormattedText = completeFormattedText.Substring(visibleFormattedText.Length);
            string invisibleHeader = "";

            // Add opening tags before the invisible string
            foreach (string tag in openingTags)
            {
                // Stack enumeration starts at the top and each tag is prepended, so the outermost
                // tag ends up first: with 'b' then 'i' pushed, the header is '<b><i>'.
                invisibleHeader = string.Format("<{0}>", tag) + invisibleHeader;
            }

            invisibleFormattedText = invisibleHeader + invisibleFormattedText;

			// Forms the invisible text regurarly on the same line/column, 
			// so the final give the possibility to end the line with some closing tags.
			// Color is not readed with this trick, so we must overwritte it...
			invisibleFormattedText = colorOpeningTagRegex.Replace(invisibleFormattedText, "");
			invisibleFormattedText = colorClosingTagRegex.Replace(invisibleFormattedText, "");

			// TextMeshPro reads eight hex digits as RGBA, so this colour has zero alpha and the
			// tail is laid out but not seen.
			invisibleFormattedText = string.Format("<color=#00000000>{0}</color>", invisibleFormattedText);
            
			// Popping yields the innermost tag first, so closings nest correctly, e.g. '</i></b>'.
			// The loop also empties openingTags for the next call, even when no closing tag is
			// added.
			while ( openingTags.Count > 0 ) {
				string openingTag = openingTags.Pop();

				if ( currentRawText.Length < fullDialogEntrySize ) {
					string closingTag = ClosingTagFromOpeningTag( openingTag );
					visibleFormattedText += closingTag;
				}
			}
		}

		#endregion Parsing

		/// <summary>
		/// In the command centre, KALIBAN and IDAHO re-anchor on every call and their arrow is set
		/// inside AdaptDialogBoxAnchorPosition. Other views anchor once, while needAnchoring is set
		/// and an anchor transform exists. The arrow then points at the speaker's screen third, and
		/// is forced hidden in the menu scene and in the introduction_localizer dialog.
		/// </summary>
		public void CheckAndApplyDialogAdaptation()
		{
            var needCommandCenterAnchoring = (Key == "KALIBAN" || Key == "IDAHO") && CommandCenterController.IsCommandCenterDisplayed;
            if ( ( needAnchoring && anchorToTalkingCharacter != null) || needCommandCenterAnchoring)
            {
                needAnchoring = false;
                AdaptDialogBoxAnchorPosition(); 
            }

            if ( dialogBubbleContainer != null && !needCommandCenterAnchoring )
            {
                var info = GetAnchoredPositionInfoForSpeaker();
                if (DialogController.CurrentDialogId == "introduction_localizer" || GameState.IsInScene(SceneName.Menu))
                {
                    dialogBubbleContainer.GetComponent<DialogBubble>().SetArrow(info.anchorPositionInScreen, _forceHide: true);
                }
                else
                {
                    dialogBubbleContainer.GetComponent<DialogBubble>().SetArrow(info.anchorPositionInScreen);
                } 
            }
        }

        #region CONTROL
		/// <summary>
		/// Shown listeners run before the bubble's CanvasGroup is set to alpha 0, which leaves the
		/// bubble transparent until ShowBubble fades it in.
		/// </summary>
		public virtual void Show()
		{
            gameObject.SetActive(true);
            Visible = true;

            if (holopodEmitter != null)
            {
                holopodEmitter.gameObject.SetActive(true);
            }

            HandleShowSound();
            CheckAndApplyDialogAdaptation();
            DispatchShownEvent();

            if (dialogBubbleContainer != null)
            {
                var canvasGroup = dialogBubbleContainer.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                    canvasGroup.alpha = 0f;
            }
        }

        protected void HandleShowSound()
        {
            if (playSoundOnShow)
            {
                WwiseEventLinks.TriggerNamedLink(showSoundLinkName);
            }
        }

        protected void DispatchShownEvent()
        {
            if (Shown != null)
                Shown(this);
        }

        /// <summary>
        /// Hides the dialog bubble.
        /// If the gameobject is deactivated (eg at the beginning of scene) or instantclean is set, 
        /// the bubble disappears immediately. Otherwise it waits until the end of frame 
        /// to let layoutsizes to refresh.
        /// </summary>
        public void CleanBubble( bool _instantclean = false)
        {
            if (_instantclean || !gameObject.activeInHierarchy)
            {
                InstantBubbleHide();
            }
            else
            {
                StartCoroutine(DelayedBubbleHide());
            }
        }

        /// <summary>
        /// Hides connectors at once, then fades the CanvasGroup to 0 and only afterwards
        /// deactivates the container; without a CanvasGroup it deactivates straight away. The
        /// container is checked again in the callback because it runs later.
        /// </summary>
        protected void InstantBubbleHide()
        {
            if (dialogViewConnector != null)
            {
                dialogViewConnector.HideConnectors();
            }

            if (dialogBubbleContainer != null)
            {
                var canvasGroup = dialogBubbleContainer.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    CleanDialogAppartionBubble();
                    dialogAppartionBubble = DOTween.Sequence();
                    dialogAppartionBubble.Append(canvasGroup.DOFade(0, bubbleApparitionTiming / 2));
                    dialogAppartionBubble.OnComplete(() =>
                    {
                        if (dialogBubbleContainer != null)
                        {
                            dialogBubbleContainer.gameObject.SetActive(false);
                        }
                    });
                }
                else
                {
                    dialogBubbleContainer.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine on this object, so it stops if the object is deactivated before the
        /// frame ends.
        /// </summary>
        private IEnumerator DelayedBubbleHide()
        {
            yield return new WaitForEndOfFrame();
            InstantBubbleHide();
        }

        /// <summary>
        /// Activates and re-anchors the container, and rebuilds its layout at once so sizes are
        /// current before the fade-in. _callback runs when the fade ends, or right away when there
        /// is no container or CanvasGroup. If a later fade kills this one, the callback never runs.
        /// </summary>
        public void ShowBubble(UnityAction _callback = null)
        {
            if (dialogBubbleContainer != null)
            {
                dialogBubbleContainer.gameObject.SetActive(true);

                CheckAndApplyDialogAdaptation();
                LayoutRebuilder.ForceRebuildLayoutImmediate(dialogBubbleContainer);

                var canvasGroup = dialogBubbleContainer.GetComponent<CanvasGroup>();
                if(canvasGroup != null)
                {
                    CleanDialogAppartionBubble();
                    dialogAppartionBubble = DOTween.Sequence();
                    dialogAppartionBubble.Append(canvasGroup.DOFade(1, bubbleApparitionTiming));
                    dialogAppartionBubble.OnComplete(() =>
                    {
                        if(_callback != null)
                        {
                            _callback();
                        }
                    });

                }
                else if (_callback != null)
                {
                    _callback();
                }
            }
            else
            {
                if (_callback != null)
                    _callback();
            }
        }

        /// <summary>
        /// Both holders are cleared whenever factionLogoHolder is set; UpdateFactionLogo fills the
        /// same pair.
        /// </summary>
        protected void ClearFactionLogo()
        {
            if (factionLogoHolder != null)
            {
                HierarchyTools.DestroyChildren(factionLogoHolder);
                HierarchyTools.DestroyChildren(factionLogoHolderCenter);
            }
		}
		
		/// <summary>
		/// Clear runs before deactivation and empties the shared static text; Hidden fires last,
		/// after the object is inactive.
		/// </summary>
		public virtual void Hide(bool _instantly = false)
		{
            HandleHideSound();

            Clear();

			Visible = false;
            gameObject.SetActive(false);

			if(holopodEmitter != null)
			{
				holopodEmitter.gameObject.SetActive(false);
			}

            DispatchHiddenEvent();
        }

        protected void HandleHideSound()
        {
            if (playSoundOnHide)
            {
                WwiseEventLinks.TriggerNamedLink(hideSoundLinkName);
            }
        }

        protected void DispatchHiddenEvent()
        {
            if (Hidden != null)
                Hidden(this);
        }

        /// <summary>
        /// Resetting the static completeFormattedText makes HasEmptyText true for every view;
        /// reading TextComponent may run its lookup.
        /// </summary>
        public void Clear()
		{
			completeFormattedText = "";

			if ( TextComponent != null )
				TextComponent.text = "";
		}

		/// <summary>
		/// Example: 'HEROAWAY' becomes 'HERO' and resolves to the selected officer's name. Any
		/// other key first tries a random NPC name, then the localized speaker.&lt;key&gt; entry.
		/// Each result is cached for the current dialog, so a random name doesn't change between
		/// lines.
		/// </summary>
		protected string GetSpeakerName(DialogModelTextInfo _info)
		{
			string result = null;
			
			string speakerKey = _info.speaker.Replace("AWAY", "");

			if (CurrentDialogId != currentDialogIdUsedForNameGen)
			{
				currentDialogIdUsedForNameGen = CurrentDialogId;
				cachedSpeakerNames.Clear();
			}

			if (cachedSpeakerNames.TryGetValue(speakerKey, out var cachedSpeakerName))
				result = cachedSpeakerName;
			else if (speakerKey == "HERO")
			{
				var officer = TryGetSpeakerOfficerDef(_info);

				// Without a selected officer, the localized default speaker name is used, and the
				// assertion reports it when Unity assertions are enabled.
				if (officer == null)
				{
					result = i18n.t("speaker." + "DEFAULT".ToLower());
					Assert.IsFalse(true, "Dialog is asking for a selected officer but no selected officer . Should never happen.");
				}
				else
				{
					result = officer.I18nName;
				}
				
				cachedSpeakerNames.Add(speakerKey, result);
			}
			else
			{
				// Check if Speaker is a NPC to get chance of getting generated random name before using config default name.
				var npcName = NameGenerator.PickRandomFullNameForNpc(speakerKey);

				if (npcName != null)
				{
					result = npcName;
				}
				else
				{
					//default case from json config files
					result = i18n.t("speaker." + speakerKey);
				}

				cachedSpeakerNames.Add(speakerKey, result);
			}
			

			return result;
		}

        /// <summary>
        /// Returns a definition only for the HERO speaker, with the AWAY marker ignored, and only
        /// when the command centre has a visual for the selected hero. Otherwise it returns null,
        /// which GetSpeakerName replaces with the default name.
        /// </summary>
        protected OfficerDefinition TryGetSpeakerOfficerDef(DialogModelTextInfo _info)
        {
            OfficerDefinition result = null;

            var isHero = _info.speaker.Replace("AWAY", "") == "HERO";

            var heroViz = CommandCenterView.Instance.AllCharactersController.GetOfficerVizFromState(GameState.PlayerState.SelectedHero);

            // No speaker officer def means we use the 
            // selected as neutral blanck name.
            if (isHero && heroViz != null)
            {
                result = heroViz.LinkedOfficerState.GetDefinition();
            }

            return result;
        }

        /// <summary>
        /// Example: speaker name 'Name' and text 'Go' give '&lt;b&gt;Name&lt;/b&gt;: ', a newline,
        /// then 'Go'. This runs after FormatDialogText, so the prefix isn't counted in the reveal.
        /// </summary>
        protected virtual string HandleSpeaker( string _text, DialogModelTextInfo _info )
		{
            if (displaySpeaker)
            {
                _text = string.Format("<b>{0}</b>: \n{1}", GetSpeakerName( _info ), _text);
            }
            return _text;
		}

		/// <summary>
		/// For speakers containing BOSS.OMNI, German text is forced to Normal style and other
		/// languages switch from Normal to UpperCase; a style other than Normal is left as is
		/// there.
		/// </summary>
		private void RefreshTextUppercasing()
		{

			// In omni language.json, the value of Boss.Omni is in lowercase but otherwise
			// the value in lowercase appears in all proper nouns like Xain or Casareano and
			// the text wouldn't make sense.

            if(SpeakerKey.Contains("BOSS.OMNI"))
            {
                if(GameConfig.Configuration.CurrentLanguage == SupportedLanguages.DE && TextComponent.fontStyle != TMPro.FontStyles.Normal)
                {
                    TextComponent.fontStyle = TMPro.FontStyles.Normal;
                }else if(GameConfig.Configuration.CurrentLanguage != SupportedLanguages.DE && TextComponent.fontStyle == TMPro.FontStyles.Normal)
                {
                    TextComponent.fontStyle = TMPro.FontStyles.UpperCase;
                }
            }
		}
		
		/// <summary>
		/// Formats the revealed part with its hidden tail and adds the speaker prefix. SpeakerKey
		/// is set before RefreshTextUppercasing, which reads it. Then the faction logo and, for
		/// resizable windows, the sizes are updated.
		/// </summary>
		public virtual void SetText(DialogModelTextInfo _info)
		{
			string textToDisplay = FormatDialogText(_info);
			TextComponent.text = HandleSpeaker( textToDisplay, _info );
			SpeakerKey = _info.speaker;

			RefreshTextUppercasing();

			UpdateFactionLogo(_info.speaker);

			if ( resizableWindow ) {
				var size = new Vector2( maxWidth, 0 );

				float textPreferredWidth = TextComponent.preferredWidth;

                if (TextComponent.textInfo.lineCount == 1 && textPreferredWidth < maxWidth)
                    size.x = textPreferredWidth;

                size.y = TextComponent.preferredHeight;
				((TextComponent.gameObject.transform as RectTransform)).sizeDelta = size;

				if ( TextContainer != null ) {
					TextContainer.sizeDelta = new Vector2( size.x + TEXT_SIZE_MARGIN * 2, size.y + TEXT_SIZE_MARGIN * 2 );
				}
				else {
					((transform as RectTransform)).sizeDelta =
						new Vector2( size.x + TEXT_SIZE_MARGIN * 2, size.y + TEXT_SIZE_MARGIN * 2 );
				}
			}
		}

		/// <summary>
		/// Rebuilds the logos only when the speaker's faction changes; an empty faction just clears
		/// them. The prefab is looked up as logo-&lt;faction&gt; and placed twice: black at alpha
		/// 0.25 in factionLogoHolder, and the primary colour at alpha 0.062 in the centre holder.
		/// currentFactionName changes only after both are created.
		/// </summary>
		private void UpdateFactionLogo(string speaker)
		{
			if (factionLogoHolder == null) return;
			var factionName = NameGenerator.GetNarratorFaction(speaker);
			if (factionName == currentFactionName)
				return;
			
			ClearFactionLogo();

			if (string.IsNullOrEmpty(factionName))
				return;

			var factionLogo = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, $"logo-{factionName}");

			var logoPrefab = factionLogo.InstantiateIn<UI.FactionLogoPrefab>(factionLogoHolder);
			logoPrefab.LogoImage.color = Color.black.EWithAlpha(0.250f);

			var logoForCenterPrefab = factionLogo.InstantiateIn<UI.FactionLogoPrefab>(factionLogoHolderCenter);
			logoForCenterPrefab.LogoImage.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0.062f);
			
			currentFactionName = factionName;
		}

		/// <summary>
		/// Editor helpers in the component menu: copy the text's current width into maxWidth, and
		/// back.
		/// </summary>
		[ContextMenu( "Set Max Width to Current Width" )]
		private void SetMaxWidthToCurrentWidth()
		{
			maxWidth = TextRectTransform.sizeDelta.x;
		}

		[ContextMenu( "Set Current Width to Max Width" )]
		private void SetCurrentWidthToMaxWidth()
		{
			Vector2 size = TextRectTransform.sizeDelta;
			size.x = maxWidth;
			TextRectTransform.sizeDelta = size;
		}

		/// <summary>
		/// Result of one projection of the speaker anchor: viewport position after the vertical
		/// offset, canvas size, chosen screen third, and the left and right edges of the 16:9 panel
		/// in canvas units.
		/// </summary>
		private struct AnchoredPositionInfo
		{
			public Vector2 anchorViewpointPosition;
			public Vector2 canvasSize;
			public AnchorPositionInScreen anchorPositionInScreen;
			public float correctedLeftBorderX;
			public float correctedRightBorderX;
		}

		/// <summary>
		/// The maintainer's original target FOV is set before projecting, and the camera's
		/// fieldOfView is written back to its prior value afterwards.
		/// </summary>
		private AnchoredPositionInfo GetAnchoredPositionInfoForSpeaker()
		{
			var perspectiveFieldMaintainer = CharactersCamera.GetComponent<PerspectiveCameraFieldMaintainer>();
			var currentFOV = CharactersCamera.fieldOfView;
			if ( perspectiveFieldMaintainer != null ) {
				perspectiveFieldMaintainer.FieldOfView = perspectiveFieldMaintainer.OriginalTargetFOV;
			}

			Vector3 anchorViewpointPosition = CharactersCamera.WorldToViewportPoint(anchorToTalkingCharacter.position);

			if ( perspectiveFieldMaintainer != null ) {
				CharactersCamera.fieldOfView = currentFOV;
            }
            
            // Need to force it at 0.5f for DialogView3D...
            if (verticalAnchorReferencial == DialogViewVerticalAnchorReferencial.Middle)
			{
				// The shift makes y relative to the anchor row set in
				// AdaptDialogBoxAnchorPosition: with Middle, viewport y 0.7 becomes 0.2.
				anchorViewpointPosition.y -= 0.5f;
			}
			else if(verticalAnchorReferencial == DialogViewVerticalAnchorReferencial.Top)
            {
                anchorViewpointPosition.y -= 1;
            }

			var canvasSize = dialogBubbleContainer.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta;
			Vector2 newBubbleAnchorPosition = new Vector2(anchorViewpointPosition.x * canvasSize.x, anchorViewpointPosition.y * canvasSize.y);

			// The panel is the widest 16:9 area centred in the canvas. Example: a 2560x1080 canvas
			// gives panelWidth 1920, border 320 and thirds of 640. An anchor at viewport x 0.3
			// lands at 768, which is 448 from the border, so Left. At x 0.9 it lands at 2304, 1984
			// from the border and beyond 1280, so Right.
			float panelRatio = 16f / 9f;
			float panelWidth = Mathf.Min(canvasSize.y * panelRatio, canvasSize.x);
			float borderX = (canvasSize.x - panelWidth) / 2; // Always considered as left border, adapt for right
            float correctedRight = borderX + panelWidth;
			float panelThird = panelWidth / 3;
			bool leftFirstThird = newBubbleAnchorPosition.x - borderX < panelThird;
			bool rightFirstThird = newBubbleAnchorPosition.x - borderX > panelWidth - panelThird;
			bool mid = !leftFirstThird && !rightFirstThird;

			AnchorPositionInScreen anchorPositionInScreen = AnchorPositionInScreen.Middle;
			if (leftFirstThird)
			{
				anchorPositionInScreen = AnchorPositionInScreen.Left;
			}
			else if (rightFirstThird)
			{
				anchorPositionInScreen = AnchorPositionInScreen.Right;
			}

            
            
			return new AnchoredPositionInfo
			{
				anchorViewpointPosition = anchorViewpointPosition,
				canvasSize = canvasSize,
				anchorPositionInScreen = anchorPositionInScreen,
				correctedLeftBorderX = borderX,
				correctedRightBorderX = correctedRight
			};
        }

		/// <summary>
		/// Anchors the bubble at the left edge, centre or right edge at the chosen height, with its
		/// pivot at its bottom-left, bottom-centre or bottom-right corner. It then offsets
		/// anchoredPosition so that corner sits on the speaker point.
		/// </summary>
		public void AdaptDialogBoxAnchorPosition()
		{
			var info = GetAnchoredPositionInfoForSpeaker();

			var canvasRectTransform = dialogBubbleContainer.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
			Vector2 newBubbleAnchorPosition = Vector2.Scale(info.anchorViewpointPosition, info.canvasSize);

			float verticalAnchor = 0;
			switch(verticalAnchorReferencial)
			{
				case DialogViewVerticalAnchorReferencial.Middle: verticalAnchor = 0.5f; break;
				case DialogViewVerticalAnchorReferencial.Top: verticalAnchor = 1f; break;
			}

			if ( info.anchorPositionInScreen == AnchorPositionInScreen.Left ) {
				dialogBubbleContainer.anchorMin = new Vector2(0, verticalAnchor);
				dialogBubbleContainer.anchorMax = new Vector2( 0, verticalAnchor );
				dialogBubbleContainer.pivot = Vector2.zero;
                
				if ( updateAnchorPositions ) {
                    dialogBubbleContainer.anchoredPosition = newBubbleAnchorPosition;
					// For KALIBAN and IDAHO in the command centre, entries with choices and boss
					// dialogs snap the bubble to the left border of the 16:9 panel. The arrow then
					// points to the middle for KALIBAN and is hidden for IDAHO; other entries
					// point it left. forceOrientation is cleared for each SetArrow call and set
					// again afterwards.
					bool isCommandCenterKaliban = Key == "KALIBAN" && CommandCenterController.IsCommandCenterDisplayed;
                    bool isCommandCenterIdaho = Key == "IDAHO" && CommandCenterController.IsCommandCenterDisplayed;
                    bool isDialogWithAbilities = DialogController.CurrentEntry != null && DialogController.CurrentDialog != null && (DialogController.CurrentEntry.HasChoiceEntries || DialogController.CurrentDialog.IsBossDialog);
                    
					if (isCommandCenterKaliban || isCommandCenterIdaho)
					{
                        var bubble = dialogBubbleContainer.GetComponentInChildren<DialogBubble>();
                        if (isDialogWithAbilities)
                        {
                            newBubbleAnchorPosition.x = info.correctedLeftBorderX;
                            dialogBubbleContainer.anchoredPosition = newBubbleAnchorPosition;
                            AnchorPositionInScreen isKaliban = isCommandCenterKaliban ? AnchorPositionInScreen.Middle : AnchorPositionInScreen.Right;
                            bubble.forceOrientation = false;
                            bubble.SetArrow(isKaliban, _forceHide: isCommandCenterIdaho);
                            bubble.forceOrientation = true;
                        }
                        else
                        {
                            bubble.forceOrientation = false;
                            bubble.SetArrow(AnchorPositionInScreen.Left, _forceHide: false);
                            bubble.forceOrientation = true;
                        }
                    }
                        
				}
			}
			else if ( info.anchorPositionInScreen == AnchorPositionInScreen.Middle ) {
				dialogBubbleContainer.anchorMin = new Vector2( 0.5f, verticalAnchor );
				dialogBubbleContainer.anchorMax = new Vector2( 0.5f, verticalAnchor );
				dialogBubbleContainer.pivot = new Vector2( 0.5f, 0 );
				if ( updateAnchorPositions ) {
					// Anchored at the canvas centre, so half the canvas width is subtracted: point
					// x 1280 on a 1920 canvas gives 320.
					dialogBubbleContainer.anchoredPosition = new Vector2( newBubbleAnchorPosition.x - info.canvasSize.x / 2, newBubbleAnchorPosition.y );
				}
			}
			else {
				dialogBubbleContainer.anchorMin = new Vector2( 1, verticalAnchor );
				dialogBubbleContainer.anchorMax = new Vector2( 1, verticalAnchor );
				dialogBubbleContainer.pivot = new Vector2( 1, 0 );
				if ( updateAnchorPositions ) {
					// Anchored at the right edge, so the full width is subtracted, giving a
					// negative offset: point x 1700 on a 1920 canvas gives -220.
					dialogBubbleContainer.anchoredPosition = new Vector2( newBubbleAnchorPosition.x - info.canvasSize.x , newBubbleAnchorPosition.y );
				}
            }

			// I should probably use the canvasScaler, but it would only work while resizing the window
			dialogBubbleContainer.anchoredPosition = new Vector2(Mathf.Round(dialogBubbleContainer.anchoredPosition.x), Mathf.Round(dialogBubbleContainer.anchoredPosition.y));
		}

        /// <summary>
        /// Only records the type; it takes effect at the next ShowDialogViewIndicator.
        /// </summary>
        public void SetDialogViewIndicatorType(DialogViewInditacorType _iconType)
        {
            iconType = _iconType;
        }

		/// <summary>
		/// Activates at most one icon, the one matching iconType; any other assigned icon is
		/// deactivated.
		/// </summary>
		public virtual void ShowDialogViewIndicator()
		{

			bool showMouseIcon = (mouseclickWaitingIcon != null) && iconType == DialogViewInditacorType.MouseClick; 
			bool showRotatingIcon = (rotatingWaitingIcon != null) && iconType == DialogViewInditacorType.RotatingIcon;  

			if (mouseclickWaitingIcon != null) { mouseclickWaitingIcon.SetActive(showMouseIcon); }
			if (rotatingWaitingIcon != null) { rotatingWaitingIcon.SetActive(showRotatingIcon); }
		}

		/// <summary>
		/// Unassigned icons are skipped.
		/// </summary>
		public virtual void HideDialogViewIndicator()
		{
			if(mouseclickWaitingIcon!= null) { mouseclickWaitingIcon.SetActive(false); }
			if(rotatingWaitingIcon != null) { rotatingWaitingIcon.SetActive(false); }
		}

		#endregion CONTROL
    }
}
