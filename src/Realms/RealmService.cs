using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.Realms
{
	/// <summary>
	/// Holds the current realm; a realm's ID is its asset name. Entering another realm fires the
	/// global events "BeforeRealmChange" and "OnRealmChange" with the realm entered.
	/// </summary>
	[CATegory("Services")]
	public class RealmService : ServiceBehaviour, IRealmService
	{
		public Realm realm;

		// the realms that can be entered
		public List<Realm> realms;

		public void Initialize(Conductor conductor)
		{
		}

		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}

		public string GetRealmID()
		{
			return realm == null ? String.Empty : realm.name;
		}

		public Realm GetRealm()
		{
			return realm;
		}

		/// <summary>
		/// Resolves with the realm entered; fails when no listed realm has that ID.
		/// </summary>
		public Deferred EnterRealm(string realmID)
		{
			Realm next = realms.Find(r => r != null && r.name == realmID);
			if (next == null)
				return Deferred.Fail(new Exception("No realm with the ID " + realmID));
			CATEventManager.FireGlobalEvent(gameObject, "BeforeRealmChange", next);
			realm = next;
			CATEventManager.FireGlobalEvent(gameObject, "OnRealmChange", realm);
			return Deferred.Succeed(realm);
		}
	}
}
