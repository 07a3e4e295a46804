/*
 * Derives the storage context for a StorageLevel in three parallel forms: the key names, the
 * current values from the player, realm and area services, and those values written into a state
 * dictionary under the same names. Levels nest: Global adds nothing, Account adds the account,
 * Character also the character, Realm also the realm, and any other level also the area. Names and
 * values therefore line up in the same order.
 */
namespace EldeVia.Storage
{
	using System.Collections.Generic;
	using EldeVia.Areas;
	using EldeVia.Player;
	using EldeVia.Realms;

	public static class StorageUtilities 
	{
		public static List<string> GetGenericStorageKeys(StorageLevel storageLevel)
		{
			List<string> keys = new List<string>();
			if(storageLevel == StorageLevel.Global)
			{
				return keys;
			}
			
			IPlayerService playerService = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
			// Each entry depends only on its service being registered, so a missing service
			// shortens the list rather than leaving a gap; without a player service, Realm level
			// yields just ["realmID"].
			if(playerService != null)
			{
				keys.Add ("accountID");
			}
			if(storageLevel == StorageLevel.Account)
			{
				return keys;
			}
			
			if(playerService != null)
			{
				keys.Add ("characterID");
			}
			if(storageLevel == StorageLevel.Character)
			{
				return keys;
			}
			
			IRealmService realmService = Conductor.GetConductor().GetLocalServiceByInterface<IRealmService>();
			if(realmService != null)
			{
				keys.Add ("realmID");
			}
			if(storageLevel == StorageLevel.Realm)
			{
				return keys;
			}
			
			IAreaService areaService = Conductor.GetConductor().GetLocalServiceByInterface<IAreaService>();
			if(areaService != null)
			{
				keys.Add ("areaID");
			}
			
			return keys;
		}

		public static List<string> GenerateGenericStorageKeys(StorageLevel storageLevel)
		{
			List<string> keys = new List<string>();
			// The nested checks follow the same cascade as GetGenericStorageKeys; for example,
			// Character level with a player service gives [account id, character id].
			if(storageLevel != StorageLevel.Global)
			{
				IPlayerService playerService = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
				if(playerService != null)
				{
					keys.Add (playerService.GetAccountID());
				}
				if(storageLevel != StorageLevel.Account)
				{
					if(playerService != null)
					{
						keys.Add (playerService.GetCharacterID());
					}
					if(storageLevel != StorageLevel.Character)
					{
						IRealmService realmService = Conductor.GetConductor().GetLocalServiceByInterface<IRealmService>();
						if(realmService != null)
						{
							keys.Add (realmService.GetRealmID());
						}
						if(storageLevel != StorageLevel.Realm)
						{
							IAreaService areaService = Conductor.GetConductor().GetLocalServiceByInterface<IAreaService>();
							if(areaService != null)
							{
								keys.Add (areaService.GetAreaID());
							} 
						}
					}
				}
			}
			return keys;
		}

		/// <summary>
		/// Writes into the given dictionary, overwriting any existing accountID, characterID,
		/// realmID or areaID entries.
		/// </summary>
		public static void AddGenericStorageKeys(StorageLevel storageLevel, Dictionary<string, object> state)
		{
			if(storageLevel != StorageLevel.Global)
			{
				IPlayerService playerService = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
				if(playerService != null)
				{
					state["accountID"] = playerService.GetAccountID();
				}
				if(storageLevel != StorageLevel.Account)
				{
					if(playerService != null)
					{
						state["characterID"] = playerService.GetCharacterID();
					}
					if(storageLevel != StorageLevel.Character)
					{
						IRealmService realmService = Conductor.GetConductor().GetLocalServiceByInterface<IRealmService>();
						if(realmService != null)
						{
							state["realmID"] = realmService.GetRealmID();
						}
						if(storageLevel != StorageLevel.Realm)
						{
							IAreaService areaService = Conductor.GetConductor().GetLocalServiceByInterface<IAreaService>();
							if(areaService != null)
							{
								state["areaID"] = areaService.GetAreaID();
							} 
						}
					}
				}
			}
		}
	}


}
