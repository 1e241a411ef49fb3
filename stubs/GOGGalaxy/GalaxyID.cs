// Stand-in for GOG Galaxy's GalaxyID (the id of a user), written from this project's calls.
namespace Galaxy.Api
{
	public class GalaxyID
	{
		private readonly ulong value;

		public GalaxyID(ulong id)
		{
			value = id;
		}

		public override bool Equals(object obj)
		{
			return obj is GalaxyID other && other.value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
