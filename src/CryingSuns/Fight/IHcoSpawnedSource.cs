namespace CryingSuns.Fight
{
	/// <summary>
	/// What an HcoSpawned comes from (a projectile, an incoming danger).
	/// </summary>
	public interface IHcoSpawnedSource
	{
	}
}
