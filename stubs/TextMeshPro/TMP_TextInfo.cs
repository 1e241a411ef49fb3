// Stand-in for TextMeshPro's TMP_TextInfo, written from this project's calls: counts of the laid-out text.
namespace TMPro
{
    public class TMP_TextInfo
    {
        // The visible characters of the text, tags left out.
        public int characterCount;

        public int lineCount;
    }
}
