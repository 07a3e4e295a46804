/*
 * Builds a scene by hand and reports which services ended up in it. A root GameObject holds the
 * Conductor, and under it each service gets its own child GameObject, named after its type's short
 * name. Main only creates and attaches the services and never initializes them. It then waits on
 * StandIn.RunUntil and lists the ServiceBehaviours found under the root. The exit code is 0 when
 * the Conductor reports Started and 1 otherwise.
 */
using System;
using UnityEngine;
using EldeVia;
using EldeVia.CAT;

namespace EldeVia.Example
{
	/// <summary>
	/// The start: plays Unity's part for the game's first scene. It builds the Conductor's
	/// GameObject with one child GameObject per service, runs frames until the Conductor has
	/// started, and prints the services that started.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			StandIn.Reset();

			GameObject root = new GameObject("Conductor");
			Conductor conductor = root.AddComponent<Conductor>();
			AddService<EldeVia.Name.NameService>(root);
			AddService<EldeVia.Localization.LocalizationService>(root);
			AddService<EldeVia.CAT.ObjectPooling.ObjectPoolService>(root);
			AddService<EldeVia.Storage.LocalStorageService>(root);
			AddService<EldeVia.CAT.VirtualCurrencies.VirtualCurrencyService>(root);
			AddService<EldeVia.Player.PlayerService>(root);
			AddService<EldeVia.Quests.QuestService>(root);
			// The canvas is assigned in the same statement that adds the component, before any
			// frame runs, so the UI service holds it before the Conductor can start.
			AddService<EldeVia.UI.UIService>(root).MainCanvas = MainCanvas();
			AddService<EldeVia.AI.PathingService>(root);
			AddService<EldeVia.Realms.RealmService>(root);
			AddService<EldeVia.Areas.AreaService>(root);
			AddService<EldeVia.AssetBundles.AssetBundleService>(root);
			AddService<EldeVia.Audio.AudioService>(root);
			AddService<EldeVia.RPG.Combat.CombatService>(root);
			AddService<EldeVia.RPG.Abilities.AbilityService>(root);
			AddService<EldeVia.RPG.Dialogues.DialogueService>(root);
			AddService<EldeVia.RPG.Interactions.InteractionService>(root);
			AddService<EldeVia.RPG.Inventory.InventoryService>(root);
			AddService<EldeVia.RPG.Progression.ProgressionService>(root);
			AddService<EldeVia.RPG.Factions.FactionService>(root);

			// A false result means the Conductor never reported Started, so the run ends with exit
			// code 1 and nothing is listed.
			if (!StandIn.RunUntil(() => conductor.Started, 60))
			{
				Console.WriteLine("The Conductor did not start.");
				return 1;
			}

			Console.WriteLine("Conductor started with services:");
			// GetComponentsInChildren also searches the root itself and skips inactive
			// GameObjects, so a service whose object was deactivated is not printed.
			foreach (ServiceBehaviour service in root.GetComponentsInChildren<ServiceBehaviour>())
				Console.WriteLine("  " + service.GetType().FullName + " on " + service.gameObject.name);
			return 0;
		}

		/// <summary>The UI's canvas prefab, with a mount point for each window type.</summary>
		static Canvas MainCanvas()
		{
			GameObject canvas = new GameObject("MainCanvas", typeof(RectTransform), typeof(Canvas));
			// Enum.GetNames yields one name per UIWindowType member, so a new member gets its
			// mount point here with no other change.
			foreach (string windowType in Enum.GetNames(typeof(EldeVia.UI.UIWindowType)))
				new GameObject(windowType, typeof(RectTransform)).transform.SetParent(canvas.transform, false);
			StandIn.MakePrefab(canvas);
			return canvas.GetComponent<Canvas>();
		}

		static T AddService<T>(GameObject conductor) where T : ServiceBehaviour
		{
			// typeof(T).Name is the name without its namespace, and it is what the listing prints
			// after "on".
			GameObject child = new GameObject(typeof(T).Name);
			// Passing false keeps the child's local position, rotation and scale at their defaults
			// under the root.
			child.transform.SetParent(conductor.transform, false);
			return child.AddComponent<T>();
		}
	}
}
