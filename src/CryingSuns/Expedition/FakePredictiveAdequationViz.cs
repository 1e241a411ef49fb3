/*
 * Plays a timed, purely visual computation sequence. A scramble tween reveals a text over a set
 * duration while a bar and a percent label follow its progress; then the current line's result is
 * shown and the next line runs. Lines chain through the tween's completion callback. After the
 * last line, the last result is hidden one duration later and the panel hides itself. Reset shows
 * the panel and hides all lines.
 */
using CryingSuns.Tools;
using CryingSuns.UITools;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class FakePredictiveAdequationViz : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textToScramble = null;
        [SerializeField] private TextMeshProUGUI textPercent = null;
        [SerializeField] private Image progessBar = null;
        [SerializeField] private UIGroupManager[] AdequationLine = null;
        [SerializeField] private DisplayOnHover[] AdequationResult = null;
        
        [SerializeField] private float fakeComputeDuration = 1f;

        #region initializations

        private void Start()
        {
            Reset();
        }
        #endregion initializations

        /// <summary>
        /// Re-scrambles whatever text is currently shown, so the same text is revealed again on
        /// every step; _index must be valid for both arrays.
        /// </summary>
        public void RunAlgorythm(int _index)
        {
            string scrambledText = textToScramble.text;
            textToScramble.gameObject.SetActive(true);
            textToScramble.text = "";
            Tweener textTweener = DOTween.To(() => textToScramble.text, x => textToScramble.text = x, scrambledText, fakeComputeDuration).SetOptions(true, ScrambleMode.All)
                .OnComplete(() =>
                {
                    AdequationResult[_index].ForceShow(true);
                    AdequationLine[_index].Show(-1f);
                    if (_index > 0)
                    {
                        // Only the newest result stays forced visible.
                        AdequationResult[_index - 1].ForceHide();
                    }


                    if (_index < AdequationLine.Length - 1)
                    {
                        RunAlgorythm(_index + 1);
                    }
                    else
                    {
                        StartCoroutine(ClearLastAdequationresult());
                        GetComponent<UIGroupManager>().InstantHide(true);
                    }
                });
            textTweener.OnUpdate(() =>
            {
                // Halfway through the tween, the bar is half filled and the label reads 50%.
                float percent = textTweener.ElapsedPercentage();
                progessBar.fillAmount = percent;
                textPercent.text = ((int)(percent * 100)) + "%";
            });
        }

        public void Reset()
        {
            GetComponent<UIGroupManager>().InstantShow();
            for (int i = 0; i < AdequationLine.Length; i++)
            {
                AdequationLine[i].InstantHide(false);
            }
        }

        public IEnumerator ClearLastAdequationresult()
        {
            yield return new WaitForSeconds(fakeComputeDuration);
            // Hides result slot 2, so it matches the last line only when there are three lines.
            AdequationResult[2].ForceHide();
        }
    }
}
