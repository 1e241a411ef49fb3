/*
 * Maps chapter numbers to vignette sprites from a serialized array, and to fixed chapter text
 * keys.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
    [System.Serializable]
    public class ChaptersConfiguration
    {
        public ChapterVignette[] ChaptersVignettes => chaptersVignettes;
        [SerializeField]
        private ChapterVignette[] chaptersVignettes = null;

        /// <summary>
        /// Scans every entry without stopping early, so when several entries share a number the
        /// last one wins; returns null when none matches.
        /// </summary>
        public Sprite GetVignetteForChapter(int _chapterNumber)
        {
            Sprite vignette = null;
            ChapterVignette[] vignettes = chaptersVignettes;
            for (int i = 0; i < vignettes.Length; i++)
            {
                if (_chapterNumber == vignettes[i].Number)
                {
                    vignette = vignettes[i].Image;
                }
            }
            return vignette;
        }

        /// <summary>
        /// Only chapters 1 to 6 have a key. Any other number fails the assertion and returns the
        /// initial empty string, e.g. 0 or 7.
        /// </summary>
        public string GetChapterKey(int _chapterNumber)
        {
            string chapterKey = "";
            switch (_chapterNumber)
            {
                case 1:
                    chapterKey = "cs.chapter.one";
                    break;
                case 2:
                    chapterKey = "cs.chapter.two";
                    break;
                case 3:
                    chapterKey = "cs.chapter.three";
                    break;
                case 4:
                    chapterKey = "cs.chapter.four";
                    break;
                case 5:
                    chapterKey = "cs.chapter.five";
                    break;
                case 6:
                    chapterKey = "cs.chapter.six";
                    break;
                default:
                    Assert.IsFalse(true, "This chapter doesn't exist " + _chapterNumber);
                    break;
            }
            return chapterKey;
        }
    }
}
