/*
 * Shows a summary of the current run in a menu: chapter, faction, sector, system name and
 * difficulty. Init must run first, because it stores the container's resting position and builds
 * the localized strings. Show and Hide then play DOTween sequences, which are set to ignore
 * Unity's time scale. Only one sequence runs at a time, because each call kills the previous one.
 */
using System;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns
{
	public class MenuRunStateUI : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup runStateUIContainer = null;

		[SerializeField]
		private TextMeshProUGUI chapterText;

		[SerializeField]
		private TextMeshProUGUI factionText;

		[SerializeField]
		private TextMeshProUGUI sectorText;

		[SerializeField]
		private TextMeshProUGUI systemNameText;

		[SerializeField]
		private TextMeshProUGUI difficultyText;

		private Sequence apparitionSequence;

		private string chapterTextstring;

		private string factionTextstring;

		private string sectorTextstring;

		private string systemNameTextstring;

		private string difficultyTextstring;

		private Vector2 finalPosition;

		/// <summary>
		/// With no current run, the strings stay as they were, null on first use.
		/// </summary>
		public void Init()
		{
			runStateUIContainer.alpha = 0;
			finalPosition = (runStateUIContainer.transform as RectTransform).anchoredPosition;

			var _runState = GameState.CurrentRunState;
			if (_runState != null)
			{
				// Chapters 1 to 6 map to keys. For example, chapter 2 gives "cs.chapter.two" and
				// its name key "cs.chapter.two.name". Any other number fails the assertion and
				// leaves the key empty.
				var _chapterKey = "";
				switch (_runState.ChapterNumber)
				{
					case 1:
						_chapterKey = "cs.chapter.one";
						break;
					case 2:
						_chapterKey = "cs.chapter.two";
						break;
					case 3:
						_chapterKey = "cs.chapter.three";
						break;
					case 4:
						_chapterKey = "cs.chapter.four";
						break;
					case 5:
						_chapterKey = "cs.chapter.five";
						break;
					case 6:
						_chapterKey = "cs.chapter.six";
						break;
					default:
						Assert.IsFalse(true, $"This chapter doesn't exist {_runState.ChapterNumber}");
						break;
				}

				chapterTextstring = $"{i18n.t(_chapterKey)} - {i18n.t($"{_chapterKey}.name").ToUpper()}";
				factionTextstring = $"{i18n.t($"cs.faction.{_runState.MainFaction}")}";
				sectorTextstring = $"{i18n.t($"cs.exploration.nextSectorOverlay.label", "SECTOR_INDEX", _runState.SectorNumber.ToString(), "SECTOR_MAX", GameConfig.Configuration.MaxSectorNumberForAllPlayMode.ToString()).ToUpper()}";
				if (_runState.PlayerState != null && _runState.PlayerState.CurrentSystem != null)
					systemNameTextstring = $"{i18n.t("cs.navigation.systemHover.title", "NAME", _runState.PlayerState.CurrentSystem.VisibleName)}";
				else
					systemNameTextstring = "";
				// The difficulty name is lowercased to build its key. Hard, for example, gives
				// "cs.difficulty.hard".
				difficultyTextstring = $"{i18n.t("cs.difficulty")} {i18n.t($"cs.difficulty.{_runState.RunDifficulty.ToString().ToLower()}").ToUpper()}";
			}
		}

		public void Show(bool _instant = false)
		{
			CleanApparitionContainer();
			// The container starts at finalPosition.EWithX(0) and slides back to its stored
			// position over 0.35 s.
			apparitionSequence = DOTween.Sequence().SetUpdate(true);
			(runStateUIContainer.transform as RectTransform).anchoredPosition = finalPosition.EWithX(0);
			// With _instant, only the text skips its animation. The slide and the fade still play.
			if (!_instant)
			{
				chapterText.text = "";
				sectorText.text = "";
				factionText.text = "";
				systemNameText.text = "";
				difficultyText.text = "";
			}
			else
			{
				chapterText.text = chapterTextstring;
				sectorText.text = sectorTextstring;
				factionText.text = factionTextstring;
				systemNameText.text = systemNameTextstring;
				difficultyText.text = difficultyTextstring;
			}

			apparitionSequence.Insert(0.0f, (runStateUIContainer.transform as RectTransform).DOAnchorPos(finalPosition, 0.35f));
			// The fade runs from 0.15 s to 0.30 s, partly over the slide.
			apparitionSequence.Insert(0.15f, runStateUIContainer.DOFade(1, 0.15f));
			if (!_instant)
			{
				// Each string tween types its text in over 0.25 s. The starts are staggered 0.1 s
				// apart, so the last line finishes at 0.80 s.
				apparitionSequence.Insert(0.15f, DOTween.To(() => chapterText.text, _text => chapterText.text = _text, chapterTextstring, 0.25f));
				apparitionSequence.Insert(0.25f, DOTween.To(() => sectorText.text, _text => sectorText.text = _text, sectorTextstring, 0.25f));
				apparitionSequence.Insert(0.35f, DOTween.To(() => factionText.text, _text => factionText.text = _text, factionTextstring, 0.25f));
				apparitionSequence.Insert(0.45f, DOTween.To(() => systemNameText.text, _text => systemNameText.text = _text, systemNameTextstring, 0.25f));
				apparitionSequence.Insert(0.55f, DOTween.To(() => difficultyText.text, _text => difficultyText.text = _text, difficultyTextstring, 0.25f));
			}
		}

		public void Hide()
		{
			CleanApparitionContainer();
			apparitionSequence = DOTween.Sequence().SetUpdate(true);
			// The 0.15 s fade-out and the slide back to the start position run together.
			apparitionSequence.Append(runStateUIContainer.DOFade(0, 0.15f));
			apparitionSequence.Insert(0.0f, (runStateUIContainer.transform as RectTransform).DOAnchorPos(finalPosition.EWithX(0), 0.15f));
		}

		public void InstantHide()
		{
			// Only alpha is set here. A sequence that is already playing is not stopped.
			runStateUIContainer.alpha = 0;
		}

		private void CleanApparitionContainer()
		{
			// Only a sequence that is still active is killed, but the reference is always cleared.
			if (apparitionSequence != null && apparitionSequence.IsActive())
			{
				apparitionSequence.Kill();
			}

			apparitionSequence = null;
		}

		void OnDestroy()
		{
			CleanApparitionContainer();
		}
	}
}
