/*
 * UV mapping choice: Scaled or Stretched.
 */
namespace LineWorks
{
	public enum UvMode
	{
		Scaled,
		Stretched
	}
}
