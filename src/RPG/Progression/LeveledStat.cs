using UnityEngine;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using EldeVia.Player;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Reports a value looked up from a loaded level table, indexed by the parent progression
	/// manager's level, with the stat's modifiers applied on top.
	/// </summary>
	[CATegory("Custom/RPG/Stats")]
	public class LeveledStat : Stat
	{
		//A bundle that has leveled stat tables in it.
		[Tooltip("The asset bundle name to get the table from")]
		public AssetBundleNameValue bundleName;
		//The table to use for stats
		[Tooltip("The name of the table")]
		public StringValue tableName;
		//Whether to prepend the class name
		[Tooltip("Check to prepend the class name to the table name.")]
		public BoolValue prependClass;
		//Whether to prepend the race name
		[Tooltip("Check to prepend the race name to the table name.")]
		public BoolValue prependRace;

		//The backing manager
		private ProgressionManager manager;

		//Called when the behavior is started
		private void Start()
		{
			//Get the manager and make sure its there
			manager = GetComponentInParent<ProgressionManager>();
			// Without a manager there is nothing to subscribe to, so the stat never learns of
			// level changes and the table download below is skipped too.
			if(manager == null)
			{
				Debug.LogWarning("Using Leveled Stat a Progression Manager!", gameObject);
				return;
			}

			//Create a context on the manager for the stat to listen to events under
			CATContext context = new CATContext(manager.gameObject);

			//Tell the manager we should be subscribed to level changed events
			//When that event fires we'll mark ourselves as changed
			//and clear the cache to let GetValue compute a new result
			manager.Subscribe("LevelChanged", (CATEvent evt) =>
			{
				// Marking the stat changed is what makes the next GetValue recompute, since the
				// table row depends on the level.
				MarkChanged(context);
			});

			//Make sure the bundle name its not empty
			string bval = bundleName.GetValue(context);
			// An empty bundle name skips the download, so the table must then already be loaded
			// some other way before GetValue runs.
			if(!string.IsNullOrEmpty(bval))
			{
				//Get the conductor and make sure it's there
				Conductor c = Conductor.GetConductor();
				if(c == null)
				{
					Debug.LogWarning("Using Progression requires a Conductor!", gameObject);
					return;
				}

				// The download waits for the conductor to finish initializing; the bundle and
				// asset names are the ones read at Start, so later changes to them are not picked
				// up.
				c.CallOnInitialized((Conductor cond) => 
				{
					//Create a bundle reference
					BundledItemReference bundle = new BundledItemReference() 
					{ 
						//Assign the bundle name based on the value
						assetBundleName = bval,
						//Assign the asset name based on the value
						assetName = tableName.GetValue(context)
					};

					//Call to download the bundle
					//This will fire and forget, as we don't save the deferred
					//In the case where a Player or server has multiple different tables that are needed
					//this wont download them all
					bundle.DownloadBundle();	
				});
			}
		}

		//Overrridden GetValue to procduce the value from the table
		public override float GetValue(CATContext context)
		{
			//Get the conductor and make sure it's there
			Conductor c = Conductor.GetConductor();
			if(c == null)
			{
				Debug.LogWarning("Using Progression requires a Virtual Currency Service!", gameObject);
				return 0.0f;
			}

			//Get the local progression service and make sure it's there
			IProgressionService ieService = c.GetLocalServiceByInterface<IProgressionService>();
			if(ieService == null)
			{
				Debug.LogWarning("Using Progression requires a Progression Service!", gameObject);
				return 0.0f;
			}

			//Make sure the manager is there
			if(manager == null)
			{
				manager = GetComponentInParent<ProgressionManager>();
			}
			if(manager == null)
			{
				Debug.LogWarning("Using Leveled Stat requires a Progression Manager!", gameObject);
				return 0.0f;
			}

			//Get the level
			int level = manager.level;

			//Get the base table name
			string tname = tableName.GetValue(context);

			//Check if we should prepend the class
			if(prependClass.GetValue(context))
			{
				//Get the player service and make sure its there
				IPlayerService plService = c.GetLocalServiceByInterface<IPlayerService>();
				// With no player service the name stays unprefixed, so the lookup uses the bare
				// table name.
				if(plService != null)
				{
					//Get the character
					Character plCharacter = plService.GetCharacter();
					//Prepend the class name
					tname = plCharacter.characterClass.name + tname;
				}
			}
			//Check if we should prepend the race
			if(prependRace.GetValue(context))
			{
				//Get the player service and make sure its there
				IPlayerService plService = c.GetLocalServiceByInterface<IPlayerService>();
				// The race is prepended after the class, so with both flags set the name reads
				// race, then class, then table.
				if(plService != null)
				{
					//Get the character
					Character plCharacter = plService.GetCharacter();
					//Prepend the race name
					tname = plCharacter.characterRace.name + tname;
				}
			}
			
			//Get the table
			StatLevelTable table = ieService.GetLoadedTable(tname);

			//Return the level's base value (past the last entry, the last entry holds)
			//Also make sure to apply any modifiers
			return ApplyModifiers(context, table.levels[System.Math.Min(level, table.levels.Count)-1].GetValue(context));
		}

		//Overrridden SetValue to do nothing as we don't support set values
		public override void SetValue(CATContext context, float val)
		{

		}
	}
}
