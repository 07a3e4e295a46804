/*
 * Moves the player between areas. EnterArea takes an area from the localAreas cache by areaID or
 * loads it from storage. SetAndLoadArea then either enters the new realm through the realm service
 * or unloads the current area's scene, and only after that stores the new area and door, loads its
 * scene, places the player on the named door and fires OnAreaChange. The area and lastDoorName
 * fields are the state that GetArea, GetAreaID and GetLastDoorName report, and Initialize must run
 * first because later lookups use the conductor it stores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;
using EldeVia.Realms;
using EldeVia.Name;
using System.Diagnostics;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace EldeVia.Areas
{
	[CATegory("Services")]
	public class AreaService : ServiceBehaviour, IAreaService
	{
		Conductor parent;

		public bool enableDebugMessages = false;
		public Area area;

		// a local cache of recently used areas
		public List<Area> localAreas;

		public string lastDoorName = "DefaultDoor";

		public void Initialize(Conductor conductor)
		{
			parent = conductor;
			// Announces an area assigned beforehand once the conductor finishes initializing.
			conductor.CallOnInitialized( (Conductor c) => {
				if (area != null)
					CATEventManager.FireGlobalEvent(gameObject, "OnAreaChange", area);
			});
		}

		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}

		public Deferred EnterArea(string realmID, string areaID, string door)
		{
			if (enableDebugMessages)
				Debug.Log("Entering realm / area: " + realmID + " / " + areaID);
			// Matching uses the raw areaID field, so a cached area with an empty areaID never
			// matches.
			for (int i = 0; i < localAreas.Count; ++i) {
				if (localAreas[i].areaID == areaID) {
					return SetAndLoadArea(localAreas[i], door);
				}
			}
			return Area.Load(realmID, areaID).AddCallback( (object result, object[] parms) => {
				return SetAndLoadArea(result as Area, door);
			});
		}

		private Deferred SetAndLoadArea(Area newArea, string door)
		{
			// Fired before any unloading, while area still holds the old one.
			CATEventManager.FireGlobalEvent(gameObject, "BeforeAreaChange", newArea);

			IRealmService realms = parent.GetLocalServiceByInterface<IRealmService>();
			// On a realm change the old area is not unloaded here; LoadScene's default single mode
			// replaces the loaded scenes.
			if (realms != null && newArea.realmID != realms.GetRealmID()) {
				return realms.EnterRealm(newArea.realmID).AddCallback( (object res, object[] parms) => {
					area = newArea;
					lastDoorName = door;
					return area.LoadScene().AddCallback( (object result, object[] args) => {
						if (enableDebugMessages)
							Debug.Log("Loaded scene: " + area.sceneName);
						PlacePlayerAtDoor(FindDoor(door));
						CATEventManager.FireGlobalEvent(gameObject, "OnAreaChange", area);
						return result;
					});
				});
			}

			// Without a realm service, or within the same realm, the old scene is unloaded before
			// the new one loads.
			return Unload(area).AddCallback( (object r, object[] a) => {
				area = newArea;
				lastDoorName = door;
				return area.LoadScene().AddCallback( (object result, object[] args) => {
					PlacePlayerAtDoor(FindDoor(door));
					CATEventManager.FireGlobalEvent(gameObject, "OnAreaChange", area);
					return result;
				});
			});
		}

		private Deferred Unload(Area oldArea)
		{
			if (oldArea == null) {
				// No current area, as on first entry, counts as an immediate success.
				return Deferred.Succeed(null);
			}
			if (enableDebugMessages)
				Debug.Log("Unloading area: " + oldArea.name);

			Deferred dfrd = new Deferred();
			AsyncOperation op = null;
			try {
				op = SceneManager.UnloadSceneAsync(oldArea.Scene);
			} catch (Exception e) {
				if (enableDebugMessages)
					Debug.LogError("Unloading area \"" + oldArea.name + "\": " + e.Message);
				dfrd.Errback(oldArea);
				return dfrd;
			}
			// The last loaded scene cannot be unloaded (null comes back); the single load that
			// follows replaces it.
			if (op == null) {
				dfrd.Callback(oldArea);
				return dfrd;
			}

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			Action<AsyncOperation> succeed = (AsyncOperation obj) => {
				stopwatch.Stop();
				if (enableDebugMessages)
					Debug.Log("Unloaded old area in " + stopwatch.ElapsedMilliseconds);
				dfrd.Callback(oldArea);
			};
			// remove the handler after we get results
			succeed += (AsyncOperation obj) => { op.completed -= succeed; };
			op.completed += succeed;
			return dfrd;
		}

		public GameObject FindDoor(string doorName)
		{
			if (String.IsNullOrEmpty(doorName)) {
				// Example: EnterArea with a null door looks for an object named DefaultDoor.
				doorName = "DefaultDoor";
			}
			INameService names = parent.GetLocalServiceByInterface<INameService>();
			if (names != null) {
				GameObject result = names.FirstByName(doorName);
				if (result != null)
					return result;
			}
			// Fallback when the name service is absent or finds nothing: objects tagged Respawn
			// whose name matches exactly.
			GameObject[] doors = GameObject.FindGameObjectsWithTag("Respawn");
			for (int i = 0; i < doors.Length; ++i) {
				if (doors[i].name == doorName)
					return doors[i];
			}
			if (enableDebugMessages)
				Debug.LogWarning("Did not find door: " + doorName);
			return null;
		}

		private void PlacePlayerAtDoor(GameObject door)
		{
			if (door == null)
				return;
			if (enableDebugMessages)
				Debug.Log("PlacePlayerAtDoor: " + door.name + " at " + door.transform.position);

			GameObject player = GameObject.FindWithTag("Player");
			if (player == null)
				return;
			// Only position is moved; rotation is left as it was.
			player.transform.position = door.transform.position;
		}
			
		#region IAreaService Members
		public string GetAreaID()
		{
			// Returns the raw field, so an area saved under its asset name may still report an
			// empty ID here.
			return area == null ? String.Empty : area.areaID;
		}
		public Area GetArea()
		{
			return area;
		}
		public string GetLastDoorName()
		{
			return String.IsNullOrEmpty(lastDoorName) ? "DefaultDoor" : lastDoorName;
		}
		#endregion
	}
}
