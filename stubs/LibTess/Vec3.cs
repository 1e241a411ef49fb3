// Stand-in for LibTessDotNet's Vec3 (the position CombineCallback receives), written from this project's calls.
namespace LibTessDotNet
{
	public struct Vec3
	{
		public float X, Y, Z;
	}
}
