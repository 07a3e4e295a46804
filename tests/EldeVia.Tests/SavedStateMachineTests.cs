/*
 * Tests saving and restoring through the local storage service: a state machine's state, transform
 * and persisted child values, a value holder's values, and machines loaded into copies of a
 * template. Each test starts a scene with LocalStorageService and builds objects through the Door
 * and Chest helpers. It then lets StandIn advance frames or time so queued saves are written.
 * Finally it loads a build scene and rebuilds the objects, so their load actions or explicit loads
 * read back what was stored. Door always keys under "door1" and Chest under "chest1", so a save
 * made in one step is what the next step reads.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class SavedStateMachineTests
	{
		[Fact]
		public void ADoorComesBackInItsSavedStateAndPlaceInAFreshScene()
		{
			Scene.Start(typeof(LocalStorageService));
			StandIn.SetBuildScenes("Town", "Field");
			StateMachine door = Door();
			// One step lets the machine start, so CurrentStateName holds the initial state
			// "Closed" before anything has been saved.
			StandIn.Step();
			Assert.Equal("Closed", door.CurrentStateName);

			// A state change is saved half a second later, with the door's place.
			door.transform.position = new Vector3(1.5f, 2f, -3f);
			door.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			door.GetComponentInChildren<IntegerValueComponent>().value = 3;
			door.ChangeState("Open", new CATContext(door.gameObject));
			// Running 0.6 seconds covers the half-second delay after the state change, so the file
			// under persistentDataPath/door1/StateMachine.tfs exists by the assert.
			StandIn.RunSeconds(0.6f);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "door1", "StateMachine.tfs")));

			// The new scene drops the old door, and the rebuilt door's own Load action, with
			// overwrite true, restores the state, position, rotation and the Lock value 3 onto
			// itself.
			door = InFreshScene("Field");
			Assert.Equal("Open", door.CurrentStateName);
			Assert.Equal(new Vector3(1.5f, 2f, -3f), door.transform.position);
			// Rotation is compared by angle, within 0.01 degrees, so small float differences after
			// the round trip do not fail the test.
			Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), door.transform.rotation) < 0.01f);
			Assert.Equal(3, door.GetComponentInChildren<IntegerValueComponent>().value);

			// SaveStateMachineAction saves at once.
			door.transform.position = new Vector3(4f, 0f, 0f);
			SaveStateMachineAction save = new GameObject("Save").AddComponent<SaveStateMachineAction>();
			// Unlike the state change above, no time passes before the scene changes here, so x =
			// 4 coming back shows the action wrote the save immediately.
			save.Run(new CATContext(door.gameObject));

			door = InFreshScene("Town");
			Assert.Equal("Open", door.CurrentStateName);
			Assert.Equal(new Vector3(4f, 0f, 0f), door.transform.position);
		}

		[Fact]
		public void AValueHolderWithAStorageLevelKeepsItsValues()
		{
			// The conductor is kept so the storage service can be fetched from it after the scene
			// change.
			Conductor conductor = Scene.Start(typeof(LocalStorageService));
			StandIn.SetBuildScenes("Town", "Field");
			IntegerValueComponent gold = Chest();
			StandIn.Step();

			// Values whose saved form is not their own type (a struct, a list of floats) and one after them.
			GameObject chest = gold.transform.parent.gameObject;
			chest.GetComponentInChildren<Vector3ValueComponent>().value = new Vector3(1f, 2.5f, -3f);
			chest.GetComponentInChildren<FloatListValueComponent>().value = new List<float> { 0.5f, 2f };
			chest.GetComponentInChildren<StringValueComponent>().value = "Ann";
			// The gold is set last, through SetValue with a context, after the three direct field
			// writes; after 0.6 seconds the restored values below show those three were saved with
			// it.
			gold.SetValue(new CATContext(gold.gameObject), 25);
			StandIn.RunSeconds(0.6f);

			SceneManager.LoadScene("Field");
			StandIn.Step();
			gold = Chest();
			// Chest has no load action, so the rebuilt gold stays 0 until storage.Load is called
			// with the key "chest1" and the chest as the object to fill.
			Assert.Equal(0, gold.value);
			IStorageService storage = conductor.GetLocalServiceByInterface<IStorageService>();
			storage.Load<ValueHolder>(new List<string> { "chest1" }, gold.transform.parent.gameObject);
			Assert.Equal(25, gold.value);
			chest = gold.transform.parent.gameObject;
			Assert.Equal(new Vector3(1f, 2.5f, -3f), chest.GetComponentInChildren<Vector3ValueComponent>().value);
			Assert.Equal(new List<float> { 0.5f, 2f }, chest.GetComponentInChildren<FloatListValueComponent>().value);
			Assert.Equal("Ann", chest.GetComponentInChildren<StringValueComponent>().value);
		}

		[Fact]
		public void SavedMachinesComeBackAsCopiesOfATemplate()
		{
			Conductor conductor = Scene.Start(typeof(LocalStorageService));
			StateMachine door = Door();
			StandIn.Step();
			door.transform.position = new Vector3(1f, 0f, 0f);
			door.ChangeState("Open", new CATContext(door.gameObject));
			StandIn.RunSeconds(0.6f);

			// Without overwrite, the loaded state goes into a copy of the target under the parent.
			GameObject template = StandIn.NewPrefab("DoorTemplate");
			template.AddComponent<StateMachine>().persistTransform = true;
			Scene.Child<State>(template, "Open");
			GameObject hall = new GameObject("Hall");
			LoadStateMachineAction load = new GameObject("Load").AddComponent<LoadStateMachineAction>();
			load.storageLevel = StorageLevel.Global;
			load.storageKey.value = "door1";
			load.target.value = template;
			load.overwrite.value = false;
			// With overwrite false, the load makes one copy of the target under the context
			// object, the hall, and applies the saved state there; the template itself never
			// enters a state, hence the Null assert.
			load.Run(new CATContext(hall));
			Assert.Equal(1, hall.transform.childCount);
			StateMachine copy = hall.transform.GetChild(0).GetComponent<StateMachine>();
			Assert.Equal("Open", copy.CurrentStateName);
			Assert.Equal(new Vector3(1f, 0f, 0f), copy.transform.position);
			Assert.Null(template.GetComponent<StateMachine>().CurrentStateName);

			// Machines stored in a list come back from LoadList, one copy of the template each.
			door.storeInList = true;
			door.Save();
			door.storageKey = "door2";
			door.transform.position = new Vector3(2f, 0f, 0f);
			door.Save();
			IStorageService storage = conductor.GetLocalServiceByInterface<IStorageService>();
			List<StateMachine> doors = (List<StateMachine>)storage.LoadList<StateMachine>(new List<string>(), template, hall.transform).result;
			Assert.Equal(new[] { "door1", "door2" }, doors.ConvertAll(m => m.storageKey));
			Assert.Equal(new Vector3(2f, 0f, 0f), doors[1].transform.position);
			// Three children: the copy from the single load plus one per machine from LoadList.
			Assert.Equal(3, hall.transform.childCount);
		}

		/// <summary>A door as a designer sets it up: saved globally under "door1", loading itself on start.</summary>
		static StateMachine Door()
		{
			GameObject go = new GameObject("Door");
			StateMachine machine = go.AddComponent<StateMachine>();
			machine.storageLevel = StorageLevel.Global;
			machine.storageKey = "door1";
			machine.persistTransform = true;
			machine.InitialState.value = "Closed";
			Scene.Child<State>(go, "Closed");
			Scene.Child<State>(go, "Open");
			// A lock keeping its bolts in a holder of its own.
			Scene.Child<IntegerValueComponent>(go, "Lock").persist = true;
			go.transform.Find("Lock").gameObject.AddComponent<ValueHolder>();
			// The load action points at the door itself, with overwrite true and the same key as
			// the machine, so on start the door restores into itself rather than into a copy.
			LoadStateMachineAction load = Scene.Child<LoadStateMachineAction>(go, "Load");
			load.storageLevel = StorageLevel.Global;
			load.storageKey.value = "door1";
			load.target.value = go;
			load.overwrite.value = true;
			return machine;
		}

		/// <summary>
		/// Loads a build scene, which drops the current door, steps once, then builds a new door
		/// whose load action reads back the last save.
		/// </summary>
		static StateMachine InFreshScene(string scene)
		{
			SceneManager.LoadScene(scene);
			StandIn.Step();
			StateMachine door = Door();
			// Loading changes the state, which queues a save of its own: let it pass.
			StandIn.RunSeconds(0.6f);
			return door;
		}

		/// <summary>A chest saved globally under "chest1" with its gold kept.</summary>
		static IntegerValueComponent Chest()
		{
			GameObject go = new GameObject("Chest");
			IntegerValueComponent gold = Scene.Child<IntegerValueComponent>(go, "Gold");
			gold.persist = true;
			Scene.Child<Vector3ValueComponent>(go, "Spot").persist = true;
			Scene.Child<FloatListValueComponent>(go, "Weights").persist = true;
			Scene.Child<StringValueComponent>(go, "Owner").persist = true;
			// The holder sits on the chest root, above the persisted children whose values it
			// stores under "chest1".
			ValueHolder holder = go.AddComponent<ValueHolder>();
			holder.storageLevel = StorageLevel.Global;
			holder.storageKey = "chest1";
			return gold;
		}
	}
}
