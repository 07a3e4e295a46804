/*
 * A player character kept as an item in a list stored at account level. GetProperty layers
 * property lookups from the character definition, the race and the class. GetState and SetState
 * store the race and class by asset name and resolve them back through IPlayerService. Save
 * updates this item in the list, and Load loads the whole list and picks out a character by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.Xml.Serialization;
using EldeVia.Storage;
using System.Reflection;

namespace EldeVia.Player {
	[Serializable]
	public class Character : IStorable {
		public string name;
		public string title;

		public CharacterRace characterRace;
		public CharacterClass characterClass;

		/// <summary>
		/// Precedence is class, then race, then definition: each later source replaces the result
		/// only when it has a T. For example, if the definition and the race both have T and the
		/// class does not, the race's instance is returned. The method returns null when there is
		/// no Conductor, even if the race or class has the property.
		/// </summary>
		public T GetProperty<T>() where T : CharacterProperty {
			T prop = null;

			var conductor = Conductor.GetConductor();
			if (conductor == null) {
				return null;
			}

			var playerService = conductor.GetLocalServiceByInterface<IPlayerService>();
			if (playerService != null) {
				var def = playerService.GetCharacterDefinition();
				if (def != null) {
					prop = def.GetProperty<T>();
				}
			}
			
			if (characterRace != null) {
				prop = characterRace.GetProperty<T>() ?? prop;
			}
			if (characterClass != null) {
				prop = characterClass.GetProperty<T>() ?? prop;
			}

			return prop;
		}

		public virtual string GetTypeName(IStorageService service) {
			return GetType().Name;
		}

		public virtual List<string> GetStorageKeys(IStorageService service) {
			// The account-level generic keys plus name, so a character is addressed within its
			// account by its name.
			var ret = StorageUtilities.GetGenericStorageKeys(StorageLevel.Account);
			ret.Add("name");
			return ret;
		}

		public virtual Dictionary<string, object> GetState(IStorageService service) {
			var ret = new Dictionary<string, object>();
			// Like Account's username, a GUID name assigned here stays on the object.
			if (string.IsNullOrEmpty(name)) {
				// generate a name if it doesnt already have one.
				name = Guid.NewGuid().ToString();
			}
			ret["name"] = name;
			StorageUtilities.AddGenericStorageKeys(StorageLevel.Account, ret);
			// A null race or class is left out of the state rather than stored as null.
			if (characterRace != null) {
				ret["race"] = characterRace.name;
			}
			if (characterClass != null) {
				ret["class"] = characterClass.name;
			}
			return ret;
		}

		/// <summary>
		/// The name key is required. The race and class are resolved only when their keys exist and
		/// a player service is present; otherwise the fields keep their previous values.
		/// </summary>
		public void SetState(IStorageService service, Dictionary<string, object> state) {
			name = (string)state["name"];

			var cond = Conductor.GetConductor();
			if (cond == null) {
				return;
			}
			var playerService = cond.GetLocalServiceByInterface<IPlayerService>();

			if (state.ContainsKey("race") && playerService != null) {
				characterRace = playerService.GetCharacterRace((string)state["race"]);
			}
			if (state.ContainsKey("class") && playerService != null) {
				characterClass = playerService.GetCharacterClass((string)state["class"]);
			}
		}

		/// <summary>
		/// Saves the character to storage.
		/// </summary>
		public Deferred Save() {
			var cond = Conductor.GetConductor();
			if (cond == null) {
				return Deferred.Fail(new Exception("No storage service."));
			}
			var storageService = cond.GetLocalServiceByInterface<IStorageService>();
			if (storageService == null) {
				return Deferred.Fail(new Exception("No storage service."));
			}

			// return the deferred of the save operation; the account's characters share one list
			return storageService.UpdateListItem(this);
		}

		/// <summary>
		/// Loads a character from storage.
		/// </summary>
		/// <param name="name">The name of the character.</param>
		public static Deferred Load(string name) {
			var cond = Conductor.GetConductor();
			if (cond == null) {
				return Deferred.Fail(new Exception("No storage service."));
			}
			var storageService = cond.GetLocalServiceByInterface<IStorageService>();
			if (storageService == null) {
				return Deferred.Fail(new Exception("No storage service."));
			}

			// Keys for the account-level list, built the same way as the keys that Save relies on.
			var keys = StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Account);

			// return the deferred of the load operation: the character of that name in the account's list
			return storageService.LoadList<Character>(keys).AddCallback(delegate (object res, object[] args) {
				// Find returns null when no character has that name, so the Deferred then resolves
				// to null rather than failing.
				return ((List<Character>)res).Find(c => c.name == name);
			});
		}
	}
}
