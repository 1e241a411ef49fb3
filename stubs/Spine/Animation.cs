// Stand-in for the Spine runtime's Animation (a named animation of a known duration), written from this project's calls.
namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		public string Name { get; }

		public float Duration { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
