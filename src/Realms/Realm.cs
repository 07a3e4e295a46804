using UnityEngine;

namespace EldeVia.Realms
{
	/// <summary>
	/// A realm: the world that areas belong to, as IRealmService.GetRealm gives it.
	/// </summary>
	public class Realm : ScriptableObject
	{
	}
}
