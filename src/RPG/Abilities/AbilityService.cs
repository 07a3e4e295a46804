/*
 * Serves ability prefabs by bundle reference. A name already in the abilities list resolves at
 * once; otherwise the bundle is downloaded, and a non-null result is appended so that later
 * requests can be answered from the list when its name matches.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.AssetBundles;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Services")]
	public class AbilityService : ServiceBehaviour, IAbilityService
	{
		public List<Ability> abilities;

		public void Initialize(Conductor cond)
		{
		}

		public Deferred Stop()
		{
			return null;
		}

		public Deferred GetAbility(BundledItemReference abilityName)
		{
			for(int i = 0; i < abilities.Count; ++i)
			{
				if(abilities[i].name == abilityName.assetName)
				{
					return Deferred.Succeed(abilities[i]);
				}
			}

			return abilityName.DownloadAndLoad<Ability>().AddCallback((res, p) =>
			{
				if(res != null)
				{
					abilities.Add(res as Ability);
				}
				return res;
			});
		}
	}
}
