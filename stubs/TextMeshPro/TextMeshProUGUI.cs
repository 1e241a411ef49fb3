// Stand-in for TextMeshPro's TextMeshProUGUI (the text of a canvas), written from this project's calls.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
