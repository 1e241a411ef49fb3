/*
 * Six reloading strategies; None is 0 and the default.
 */
namespace CryingSuns
{
	public enum ReloadingStrategy
	{
		None,
		ContinueGame,
		RestartGame,
		ReturnToMenu,
		ShowIntro,
		SkipIntro
	}
}
