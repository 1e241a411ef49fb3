/*
 * Anti-aliasing toggle with two states, Off and On.
 */
namespace LineWorks
{
	public enum AntiAliasingMode
	{
		Off,
		On
	}
}
