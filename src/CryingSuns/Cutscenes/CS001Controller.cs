namespace CryingSuns.Cutscenes
{
	/// <summary>
	/// How the opening cutscene (CS001) is reached, kept between scenes: the loading, menu and cutscene controllers
	/// read these flags to choose what comes next.
	/// </summary>
	public static class CS001Controller
	{
		/// <summary>The run comes back to the opening at the end of chapter four.</summary>
		public static bool isFromChapterFour;

		/// <summary>The player restarted from the defeat screen's recap.</summary>
		public static bool isFromRestartAndRecap;

		/// <summary>The opening's dialog must be picked again (the chapter was changed).</summary>
		public static bool refreshDialog;
	}
}
