/*
 * Stores an area as a ScriptableObject asset naming a realm, an area and a Unity scene, and moves
 * it through the storage service found on the Conductor. GetStorageKeys, GetState and SetState let
 * that service save and rebuild an area. Save and the static Load go through that service, and
 * Load can then call LoadScene, which resolves a Deferred once Unity finishes loading the scene.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.Storage;
using Debug = UnityEngine.Debug;

namespace EldeVia.Areas
{
	[CreateAssetMenu(fileName="Area", menuName = "CAT/Area", order = 1)]
	public class Area : ScriptableObject, IStorable
	{
		public string realmID;

		public string areaID;

		public string sceneName;

		#region Type-Specific Storage Stuff
		public virtual string GetTypeName(IStorageService service)
		{
			return GetType().Name;
		}
		#endregion

		/// <summary>
		/// Both fall back to the asset name when the field is empty, so an asset named after its
		/// scene needs neither field set.
		/// </summary>
		private string AreaID { get { return String.IsNullOrEmpty(areaID) ? name : areaID; } }
		private string SceneName { get { return String.IsNullOrEmpty(sceneName) ? name : sceneName; } }

		public Scene Scene {
			get {
				// GetSceneByName searches only scenes already loaded, so this is invalid, and logs
				// an error, until LoadScene has finished.
				Scene s = SceneManager.GetSceneByName(SceneName);
				if (!s.IsValid())
					Debug.LogError("SceneManager returned an invalid scene for name " + SceneName);
				return s;
			}
		}

		#region IStorable Members

		public virtual List<string> GetStorageKeys(IStorageService service)
		{
			// These are field names; Load passes the matching realm and area values in the same
			// order.
			return new List<string> { "realmID", "areaID" };
		}
		public virtual Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string,object> state = new Dictionary<string,object>();

			// An unnamed area gets a random GUID as its name, which also becomes its saved areaID
			// when areaID is empty.
			if (String.IsNullOrEmpty(name)) {
				name = Guid.NewGuid().ToString();
			}
			state["name"] = name;
			state["areaID"] = AreaID;
			state["realmID"] = realmID;
			// Unlike areaID, the raw field is saved, so an empty sceneName stays empty and
			// SceneName falls back to the name again after SetState.
			state["sceneName"] = sceneName;
			return state;
		}
		public virtual void SetState(IStorageService service, Dictionary<string,object> state)
		{
			// All four keys must be present and hold strings, or this throws.
			name = (string)state["name"];
			areaID = (string)state["areaID"];
			realmID = (string)state["realmID"];
			sceneName = (string)state["sceneName"];
		}

		#endregion

		#region Saving And Loading

		public Deferred Save()
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
				return Deferred.Fail(new Exception("No storage service."));

			IStorageService storage = cond.GetLocalServiceByInterface<IStorageService>();
			if (storage == null)
				return Deferred.Fail(new Exception("No storage service."));
			return storage.Save(this);
		}

		public static Deferred Load(string realmID, string areaID, bool loadScene=false)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
				return Deferred.Fail(new Exception("No storage service."));

			IStorageService storage = cond.GetLocalServiceByInterface<IStorageService>();
			if (storage == null)
				return Deferred.Fail(new Exception("No storage service."));
			List<string> storageKeys = new List<string>();
			storageKeys.Add(realmID);
			storageKeys.Add(areaID);
			// With loadScene set, the callback returns the scene-loading Deferred instead of the
			// area; a missing area yields null.
			return storage.Load<Area>(storageKeys).AddCallback( (object res, object[] parms) => {
				Area a = res as Area;
				if (loadScene && a != null)
					return a.LoadScene();
				return a;
			});
		}

		public virtual Deferred LoadScene(LoadSceneMode mode=LoadSceneMode.Single)
		{
			Deferred dfrd = new Deferred();
			AsyncOperation op = null;
			try {
				op = SceneManager.LoadSceneAsync(SceneName, mode);
			} catch (Exception e) {
				Debug.LogError("Loading area " + name + ": " + e.Message);
				return Deferred.Fail(this);
			}
			if (op == null) {
				Debug.LogError("Loading area " + name + ": scene " + SceneName + " could not be loaded.");
				return Deferred.Fail(this);
			}
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			Action<AsyncOperation> succeed = (AsyncOperation obj) => {
				stopwatch.Stop();
				Debug.Log("Loaded area in " + stopwatch.ElapsedMilliseconds);
				dfrd.Callback(this);
			};
			// remove the handler after we get results
			succeed += (AsyncOperation obj) => { op.completed -= succeed; };
			op.completed += succeed;
			return dfrd;
		}
		#endregion
	}
}
