// Stand-in for DOTween's plug-in options, written from this project's calls.
namespace DG.Tweening.Plugins.Options
{
	/// <summary>Options of a string tween (SetOptions on a DOTween.To of a string).</summary>
	public struct StringOptions
	{
		public bool richTextEnabled;
		public ScrambleMode scrambleMode;
		public string scrambleChars;
	}

	/// <summary>Options of a colour tween (SetOptions(alphaOnly)).</summary>
	public struct ColorOptions
	{
		public bool alphaOnly;
	}
}
