// Stand-in for Unity's HorizontalLayoutGroup, written from this project's calls.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange()
        {
            ArrangeAlong(false);
        }
    }
}
