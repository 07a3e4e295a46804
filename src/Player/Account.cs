/*
 * An account record that a storage service persists through IStorable, with username as its
 * storage key. GetState assigns a GUID username when none is set and then returns the four fields;
 * SetState casts them back. Save passes the account to the IStorageService found through the
 * Conductor and returns that Deferred, or a failed Deferred when the Conductor or the service is
 * absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Xml.Serialization;
using EldeVia.Storage;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;

namespace EldeVia.Player {
	[Serializable]
	public class Account : IStorable {
		public string username;
		public string password;
		public string email;
		public string nickname;

		public virtual string GetTypeName(IStorageService service) {
			return GetType().Name;
		}

		public virtual List<string> GetStorageKeys(IStorageService service) {
			return new List<string>() {
				"username"
			};
		}

		public virtual Dictionary<string, object> GetState(IStorageService service) {
			Dictionary<string, object> ret = new Dictionary<string, object>();
			// The generated GUID is kept on the object, so later saves use the same key.
			if (string.IsNullOrEmpty(username)) {
				// generate a username if it doesnt already have one.
				username = Guid.NewGuid().ToString();
			}
			ret["username"] = username;
			ret["password"] = password;
			ret["email"] = email;
			ret["nickname"] = nickname;
			return ret;
		}

		/// <summary>
		/// Each of the four keys must be present and must hold a string or null. A missing key
		/// throws KeyNotFoundException, and a value of another type throws InvalidCastException.
		/// </summary>
		public virtual void SetState(IStorageService service, Dictionary<string, object> state) {
			username = (string)state["username"];
			password = (string)state["password"];
			email = (string)state["email"];
			nickname = (string)state["nickname"];
		}

		public Deferred Save() {
			var cond = Conductor.GetConductor();
			if (cond == null) {
				return Deferred.Fail(new Exception("No storage service."));
			}
			var storageService = cond.GetLocalServiceByInterface<IStorageService>();
			if (storageService == null) {
				return Deferred.Fail(new Exception("No storage service."));
			}

			// return the deferred of the save operation
			return storageService.Save(this);
		}
	}
}
