// Stand-in for Unity's VerticalLayoutGroup, written from this project's calls.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange()
        {
            ArrangeAlong(true);
        }
    }
}
