/*
 * Drives area travel end to end in one scenario. It starts the name, local storage, realm and area
 * services and registers three areas: two in the area service's local list and one only saved to
 * storage. A traveler machine then enters each area in turn. A sceneLoaded hook spawns a
 * Respawn-tagged door in every loaded scene, so the player's placement can be checked against
 * known positions. Global events, an enter/leave trigger watcher and an in-area condition record
 * what happens on the way, and the assertions after each hop check scene, position, realm, door
 * name and event order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.Areas;
using EldeVia.CAT;
using EldeVia.Name;
using EldeVia.Realms;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class AreaTests
	{
		/// <summary>
		/// Builds a machine through ConditionTriggerTests.Machine and marks it DontDestroyOnLoad so
		/// it survives the scene loads the travels cause, keeping later presses and state checks
		/// valid.
		/// </summary>
		static StateMachine Machine(string name, params string[] states)
		{
			StateMachine machine = ConditionTriggerTests.Machine(name, states);
			Object.DontDestroyOnLoad(machine.gameObject);
			return machine;
		}

		/// <summary>
		/// Creates an in-memory ScriptableObject of type T and sets its asset name.
		/// </summary>
		static T Asset<T>(string name) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			return asset;
		}

		/// <summary>
		/// The asset name equals the areaID here; the crypt below renames its asset afterwards so
		/// the two differ.
		/// </summary>
		static Area NewArea(string realmID, string areaID, string sceneName)
		{
			Area area = Asset<Area>(areaID);
			area.realmID = realmID;
			area.areaID = areaID;
			area.sceneName = sceneName;
			return area;
		}

		/// <summary>
		/// Adds an EnterAreaAction to the given state of the traveler, so pressing that state
		/// enters the area with these area, realm and door values.
		/// </summary>
		static void Travel(StateMachine traveler, string state, string areaID, string realmID, string door)
		{
			EnterAreaAction enter = NavigationTests.In<EnterAreaAction>(traveler, state);
			enter.areaID.value = areaID;
			enter.realmID.value = realmID;
			enter.doorName.value = door;
		}

		/// <summary>
		/// Adds a ChangeStateAction child, named after the state, that sends the machine found by
		/// name to that state; the triggers and the condition below fire it.
		/// </summary>
		static ChangeStateAction Send(GameObject parent, string machine, string state)
		{
			ChangeStateAction send = Scene.Child<ChangeStateAction>(parent, "To " + state);
			send.target = new CATarget(CATargetType.Named, machine);
			send.stateName.value = state;
			return send;
		}

		[Fact]
		public void EnteringAreasLoadsTheirScenesInTheRealmAndPutsThePlayerAtTheDoor()
		{
			Conductor conductor = Scene.Start(typeof(NameService), typeof(LocalStorageService), typeof(RealmService), typeof(AreaService));
			// Registers the scenes the areas refer to by sceneName as build scenes.
			StandIn.SetBuildScenes("Start", "Town", "Forest", "Crypt");
			Dictionary<string, Vector3> doors = new Dictionary<string, Vector3> { { "Town", new Vector3(1, 0, 0) }, { "Forest", new Vector3(2, 0, 0) }, { "Crypt", new Vector3(3, 0, 0) } };
			// Gives every loaded scene a Respawn door at a known position. The town hop names no
			// door, so Town's door is DefaultDoor, while the Forest and Crypt doors carry the
			// names their hops ask for.
			SceneManager.sceneLoaded += (scene, mode) => {
				GameObject door = new GameObject(scene.name == "Town" ? "DefaultDoor" : scene.name + " door");
				door.tag = "Respawn";
				door.transform.position = doors[scene.name];
			};
			Realm overworld = Asset<Realm>("Overworld"), underworld = Asset<Realm>("Underworld");
			RealmService realms = conductor.GetLocalServiceByInterface<IRealmService>() as RealmService;
			// The overworld is the current realm at start; only the crypt hop names Underworld,
			// which GetRealmID later confirms.
			realms.realm = overworld;
			realms.realms.AddRange(new[] { overworld, underworld });
			AreaService areas = conductor.GetComponentInChildren<AreaService>();
			areas.localAreas.AddRange(new[] { NewArea("Overworld", "town", "Town"), NewArea("Overworld", "forest", "Forest") });
			// The crypt is known only to storage, its asset named apart from its scene.
			Area crypt = NewArea("Underworld", "crypt", "Crypt");
			crypt.name = "CryptArea";
			// The save result is asserted so a storage failure shows here rather than as a failed
			// crypt hop later.
			Assert.True((bool)crypt.Save().result);

			GameObject player = new GameObject("Player");
			player.tag = "Player";
			// Kept across scene loads because the area service moves this object to the door after
			// every hop.
			Object.DontDestroyOnLoad(player);
			List<string> heard = new List<string>();
			// Both global events carry the Area as data; the list records their order across all
			// three hops.
			CATEventManager.SubscribeGlobal("BeforeAreaChange", e => heard.Add("Before " + ((Area)e.data).areaID));
			CATEventManager.SubscribeGlobal("OnAreaChange", e => heard.Add("On " + ((Area)e.data).areaID));

			// Lamp should stay Off after town, become Entered on reaching the forest and Left on
			// reaching the crypt.
			StateMachine lamp = Machine("Lamp", "Off", "Entered", "Left");
			StateMachine watcher = Machine("Watcher", "Watch");
			TriggeredAction onEnter = NavigationTests.In<TriggeredAction>(watcher, "Watch");
			Scene.Child<EnterAreaTrigger>(onEnter.gameObject, "Enter forest").areaID.value = "forest";
			Send(onEnter.gameObject, "Lamp", "Entered");
			TriggeredAction onLeave = NavigationTests.In<TriggeredAction>(watcher, "Watch");
			LeaveAreaTrigger leave = Scene.Child<LeaveAreaTrigger>(onLeave.gameObject, "Leave forest");
			leave.areaID.value = "forest";
			// With checkOnStart off, the lamp must still read Off after the town hop, so Left can
			// only come from leaving the forest.
			leave.checkOnStart = false;
			Send(onLeave.gameObject, "Lamp", "Left");
			StateMachine check = Machine("Check", "Idle", "Ask", "Yes", "No");
			// Asking evaluates InAreaCondition for crypt: the match sends Check to Yes, the Else
			// list sends it to No.
			ConditionalAction inCrypt = NavigationTests.In<ConditionalAction>(check, "Ask");
			Scene.Child<InAreaCondition>(inCrypt.gameObject, "In the crypt").areaID.value = "crypt";
			Send(inCrypt.gameObject, "Check", "Yes");
			Send(Scene.Child<ActionList>(inCrypt.gameObject, "Else").gameObject, "Check", "No");

			StateMachine traveler = Machine("Traveler", "Home", "Town", "Forest", "Crypt");
			Travel(traveler, "Town", "town", "", "");
			Travel(traveler, "Forest", "forest", "", "Forest door");
			Travel(traveler, "Crypt", "crypt", "Underworld", "Crypt door");
			// One step lets the newly built machines and actions start before the first press.
			StandIn.Step();

			ConditionTriggerTests.Press(traveler, "Town", 10);
			Assert.Equal("Town", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(1, 0, 0), player.transform.position);
			Assert.Equal(new[] { "Before town", "On town" }, heard);
			Assert.Equal("Off", lamp.CurrentStateName);

			ConditionTriggerTests.Press(traveler, "Forest", 10);
			Assert.Equal("Forest", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(2, 0, 0), player.transform.position);
			Assert.Equal("Entered", lamp.CurrentStateName);
			// Still in the forest, so the crypt condition fails and Check goes to No.
			ConditionTriggerTests.Press(check, "Ask", 10);
			Assert.Equal("No", check.CurrentStateName);

			// This hop names Underworld, so the realm changes; leaving the forest also fires the
			// leave trigger, turning the lamp to Left.
			ConditionTriggerTests.Press(traveler, "Crypt", 10);
			Assert.Equal("Crypt", SceneManager.GetActiveScene().name);
			Assert.Equal("Underworld", realms.GetRealmID());
			Assert.Equal(new Vector3(3, 0, 0), player.transform.position);
			Assert.Equal("Crypt door", areas.GetLastDoorName());
			Assert.Equal("Left", lamp.CurrentStateName);
			ConditionTriggerTests.Press(check, "Ask", 10);
			Assert.Equal("Yes", check.CurrentStateName);
			// Before and On pair up per hop, in travel order.
			Assert.Equal(new[] { "Before town", "On town", "Before forest", "On forest", "Before crypt", "On crypt" }, heard);
		}
	}
}
