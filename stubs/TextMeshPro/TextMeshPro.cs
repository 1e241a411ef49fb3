// Stand-in for TextMeshPro's TextMeshPro (the text placed in the world), written from this project's calls.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
