using EldeVia.CAT;

namespace EldeVia.RPG.Combat
{
	/// <summary>
	/// The combat service, found through the Conductor.
	/// </summary>
	public interface ICombatService : IService, ICATEventManager
	{
	}
}
