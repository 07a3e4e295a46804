using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Player;
using EldeVia.RPG.Stats;
using EldeVia.Storage;

namespace EldeVia.RPG.Progression {
	/** 
	 * <summary>Manages progression points and skill points for a given entity.</summary>
	 */
	public class ProgressionManager : CATEventManager, IStorable {
		/** <data name="experience">How much experience this progression manager has.</data> */
		public int experience = 0;
		/** <data name="level">The current level.</data> */
		public int level = 1;
		/** <summary>How many skill points this progression manager has.</summary> */
		public int skillPoints = 0;
		/** <summary>The list of purchased skill tree items.</summary> */
		public List<PurchasedSkillTreeItem> treeItems = new List<PurchasedSkillTreeItem>();

		/** <summary>The current experience table.</summary> */
		public ExperienceTable table;

		/** <summary>The level at which to store this progression manager's state.</summary> */
		public StorageLevel storageLevel;
		/** <summary>An optional key to store with. If unset, a random key will be generated at save time.</summary> */ 
		public string storageKey;

		/// <summary>
		/// Set while a delayed save is pending, so that further changes in that window do not start
		/// a second coroutine.
		/// </summary>
		private bool delaySave = false;

		private void Awake() {
			// Progress is reloaded each time a character is selected, so the table and values
			// follow the active character.
			SubscribeGlobal("OnSelectCharacter", (evt) => {
				LoadData();
			});
		}

		protected override void Start() {
			base.Start();
			// Progress is also loaded when the manager starts, for a character selected before it
			// came.
			Conductor conductor = Conductor.GetConductor();
			if(conductor != null) conductor.CallOnInitialized((Conductor c) => { LoadData(); });
		}

		/**
		 * <summary>Loads the progression manager's data from storage.</summary>
		 * <returns>A Deferred to load the data.</returns>
		 */
		public Deferred LoadData() {
			// With StorageLevel.None nothing is persisted, so loading succeeds without touching
			// storage.
			if(storageLevel == StorageLevel.None) return Deferred.Succeed(true);

			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) return Deferred.Fail(new Exception("No storage service."));
			IStorageService service = conductor.GetLocalServiceByInterface<IStorageService>();
			if(service == null) return Deferred.Fail(new Exception("No storage service."));

			// The player object is recognized either by a name of "player" in any case or by the
			// Player tag. This test gates all global events below.
			if(this.name.ToLower() == "player" || this.tag == "Player") {
				if(table == null) {
					IPlayerService pService = conductor.GetLocalServiceByInterface<IPlayerService>();
					if(pService != null) {
						Character character = pService.GetCharacter();
						if(character != null) {
							this.table = character.GetProperty<ExperienceTable>();
						}
					}
				}
			}

			// The lookup keys are the generic keys for the storage level followed by this
			// manager's own storageKey.
			List<string> keys = StorageUtilities.GenerateGenericStorageKeys(storageLevel);
			keys.Add(storageKey);

			Deferred d = service.Load<ProgressionManager>(keys, gameObject);
			d.AddCallback((object res, object[] p) => {
				// The player's table is read again after loading, because the selected character may
				// have changed since the request was made.
				IPlayerService pService = conductor.GetLocalServiceByInterface<IPlayerService>();
				if(pService != null && (this.name.ToLower() == "player" || this.tag == "Player")) {
					Character character = pService.GetCharacter();
					if(character != null) {
						this.table = character.GetProperty<ExperienceTable>();
					}
				}

				//Fire an event to update UIs that this progression changed.
				FireEvent("SkillPointsChanged", skillPoints);
				FireEvent("SkillItemsChanged", skillPoints);
				FireEvent("ExperiencePointsChanged", experience);
				FireEvent("LevelChanged", level);
				if(this.name.ToLower() == "player" || this.tag == "Player") {
					FireGlobalEvent(this.gameObject, "CharacterProgression", this);
					FireGlobalEvent(this.gameObject, "SkillPointsChanged", skillPoints);
					FireGlobalEvent(this.gameObject, "SkillItemsChanged", treeItems);
					FireGlobalEvent(this.gameObject, "ExperiencePointsChanged", experience);
					FireGlobalEvent(this.gameObject, "LevelChanged", level);
				}

				return res;
			}).AddErrback((object res, object[] p) => {
				// A load failure is logged and then passed on to the caller's errbacks.
				Debug.LogException(res as Exception);
				return res;
			});

			return d;
		}

		/**
		 * <summary>Grants experience points to this progression manager.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="amount">The amount of experience to grant.</param>
		 * <returns>A Deferred to grant the experience.</returns>
		 */
		public Deferred GrantExperience(CATContext context, int amount) {
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) return Deferred.Fail(new Exception("No conductor."));
			IPlayerService playerService = conductor.GetLocalServiceByInterface<IPlayerService>();
			if(playerService == null) return Deferred.Fail(new Exception("No player service."));
			Character character = (this.name.ToLower() == "player" || this.gameObject.tag == "Player") ? playerService.GetCharacter() : null;

			List<Deferred> innerDs = new List<Deferred>();
			this.experience += amount;
			FireEvent("ExperiencePointsChanged", experience);
			if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
				FireGlobalEvent(this.gameObject, "ExperiencePointsChanged", experience);
			}

			if(table != null) {
				// levels[level] is the entry for the next level, so level 1 checks index 1. With
				// level 1, 150 experience and index 1 needing 100, the level becomes 2 and entry 1
				// is granted. The loop repeats, so several levels can be gained in one grant, and
				// it stops at the last entry.
				while(level < table.levels.Count && table.levels[level].experienceRequired <= experience) {
					level++;
					// The grant actions run in order; their Deferreds are gathered instead of
					// waited on one by one.
					innerDs.Add(table.levels[level-1].Grant(context, character));
					FireEvent("LevelChanged", level);
					if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
						FireGlobalEvent(this.gameObject, "LevelChanged", level);
					}
				}
			}
			// The save is queued even when no level changed, because the experience itself
			// changed.
			DelaySave();

			if(innerDs.Count > 0) {
				return Deferred.GatherResults(innerDs);
			} else {
				return Deferred.Succeed(true);
			}
		}

		/**
		 * <summary>Removes experience points to this progression manager.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="amount">The amount of experience to remove.</param>
		 * <returns>A Deferred to remove the experience.</returns>
		 */
		public Deferred RemoveExperience(CATContext context, int amount) {
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) return Deferred.Fail(new Exception("No conductor."));
			IPlayerService playerService = conductor.GetLocalServiceByInterface<IPlayerService>();
			if(playerService == null) return Deferred.Fail(new Exception("No player service."));
			Character character = (this.name.ToLower() == "player" || this.gameObject.tag == "Player") ? playerService.GetCharacter() : null;

			List<Deferred> innerDs = new List<Deferred>();
			this.experience -= amount;
			FireEvent("ExperiencePointsChanged", experience);
			if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
				FireGlobalEvent(this.gameObject, "ExperiencePointsChanged", experience);
			}

			if(table != null) {
				// A level is dropped while the entry for the current level needs more experience
				// than remains. Level 1 is the floor, so experience can go negative without going
				// below level 1.
				while(level > 1 && table.levels[level-1].experienceRequired > experience) {
					level--;
					// After the decrement, levels[level] is the entry being lost. Going from 3 to
					// 2 removes entry 2.
					innerDs.Add(table.levels[level].Remove(context, character, this));
					FireEvent("LevelChanged", level);
					if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
						FireGlobalEvent(this.gameObject, "LevelChanged", level);
					}
				}
			}
			DelaySave();

			if(innerDs.Count > 0) {
				return Deferred.GatherResults(innerDs);
			} else {
				return Deferred.Succeed(true);
			}
		}	

		/**
		 * <summary>Grants levels to this progression manager without granting the experience.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="levels">The number of levels to grant.</param>
		 * <returns>A Deferred to grant the levels.</returns>
		 */
		public Deferred GrantLevels(CATContext context, int levels) {
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) return Deferred.Fail(new Exception("No conductor."));
			IPlayerService playerService = conductor.GetLocalServiceByInterface<IPlayerService>();
			if(playerService == null) return Deferred.Fail(new Exception("No player service."));
			Character character = (this.name.ToLower() == "player" || this.gameObject.tag == "Player") ? playerService.GetCharacter() : null;
			List<Deferred> innerDs = new List<Deferred>();

			if(table != null) {
				// Levels are granted without touching experience, so a later experience change can
				// move the level back toward what the table implies.
				while(levels > 0 && level < table.levels.Count) {
					level++;
					levels--;
					innerDs.Add(table.levels[level-1].Grant(context, character));
					FireEvent("LevelChanged", level);
					if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
						FireGlobalEvent(this.gameObject, "LevelChanged", level);
					}
				}
			}
			DelaySave();

			if(innerDs.Count > 0) {
				return Deferred.GatherResults(innerDs);
			} else {
				return Deferred.Succeed(true);
			}
		}

		/**
		 * <summary>Removes levels to this progression manager without removing the experience.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="levels">The number of levels to revoke.</param>
		 * <returns>A Deferred to revoke the levels.</returns>
		 */
		public Deferred RemoveLevels(CATContext context, int levels) {
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) return Deferred.Fail(new Exception("No conductor."));
			IPlayerService playerService = conductor.GetLocalServiceByInterface<IPlayerService>();
			if(playerService == null) return Deferred.Fail(new Exception("No player service."));
			Character character = (this.name.ToLower() == "player" || this.gameObject.tag == "Player") ? playerService.GetCharacter() : null;
			List<Deferred> innerDs = new List<Deferred>();

			if(table != null) {
				// Removal is capped at level 1. It still needs a table, because each step runs
				// that entry's remove actions.
				while(levels > 0 && level > 1) {
					level--;
					levels--;
					innerDs.Add(table.levels[level].Remove(context, character, this));
					FireEvent("LevelChanged", level);
					if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
						FireGlobalEvent(this.gameObject, "LevelChanged", level);
					}
				}
			}
			DelaySave();

			if(innerDs.Count > 0) {
				return Deferred.GatherResults(innerDs);
			} else {
				return Deferred.Succeed(true);
			}
		}

		/**
		 * <summary>Gets whether or not a skill tree item can be purchased.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="item">The item in question.</param>
		 * <returns>A Deferred to check whether we can purchase the item.</returns>
		 */
		public Deferred CanPurchaseTreeItem(CATContext context, SkillTreeItem item) {
			// This check is repeated in CanGrant; the test here also avoids running any conditions
			// when points are too few.
			if(skillPoints < item.skillPointCost.GetValue(context)) return Deferred.Succeed(false);
			// An item already in treeItems cannot be bought twice. Items are matched by GameObject
			// name and tree name.
			if(HasSkillTreeItem(item.Tree.name, item.name)) return Deferred.Succeed(false);
			return item.CanGrant(context, this);
		}

		/**
		 * <summary>Gets whether or not a skill tree item has already been bought.</summary>
		 * <param name="treeName">The name of the tree the item is in.</param>
		 * <param name="itemName">The name of the item in question.</param>
		 */
		public bool HasSkillTreeItem(string treeName, string itemName) {
			for(int i = 0, n = treeItems.Count; i < n; ++i) {
				if(treeItems[i].itemName == itemName && treeItems[i].treeName == treeName) {
					return true;
				}
			}
			return false;
		}

		/**
		 * <summary>Purchases a skill tree item.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="item">The item in question.</param>
		 * <returns>A Deferred to check whether we can purchase the item.</returns>
		 */
		public Deferred PurchaseSkillTreeItem(CATContext context, SkillTreeItem item) {
			return CanPurchaseTreeItem(context, item).AddCallback((object res, object[] p) => {
				// A purchase that is refused leaves points and items untouched and passes the
				// false result on.
				if(!((bool) res)) return res;
				// The cost is evaluated again at purchase time, so a context-dependent cost is
				// charged at its current value.
				skillPoints -= item.skillPointCost.GetValue(context);
				treeItems.Add(new PurchasedSkillTreeItem(){ treeName = item.Tree.name, itemName = item.name });
				// The item's actions are started without waiting, and their outcome does not
				// affect the purchase result.
				item.Grant(context);
				DelaySave();
				FireEvent("SkillPointsChanged", skillPoints);
				if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
					FireGlobalEvent(this.gameObject, "SkillPointsChanged", skillPoints);
				}
				FireEvent("SkillItemsChanged", skillPoints);
				if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
					FireGlobalEvent(this.gameObject, "SkillItemsChanged", treeItems);
				}
				return res;
			});
		}

		/**
		 * <summary>Grants skill points.</summary>
		 * <param name="points">The points to add.</param>
		 */
		public void GrantSkillPoints(int points) {
			skillPoints += points;
			DelaySave();
			FireEvent("SkillPointsChanged", skillPoints);
			if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
				FireGlobalEvent(this.gameObject, "SkillPointsChanged", skillPoints);
			}
		}

		/**
		 * <summary>Revokes skill points.</summary>
		 * <param name="points">The points to remove.</param>
		 */
		public void RevokeSkillPoints(int points) {
			skillPoints -= points;
			// Points are clamped at 0, so revoking more than is held never leaves a negative
			// balance.
			if(skillPoints < 0) skillPoints = 0;
			DelaySave();
			FireEvent("SkillPointsChanged", skillPoints);
			if(this.name.ToLower() == "player" || this.gameObject.tag == "Player") {
				FireGlobalEvent(this.gameObject, "SkillPointsChanged", skillPoints);
			}
		}

		/**
		 * <summary>Resets progression.</summary>
		 * <param name="context">The context to run with.</param>
		 * <returns>A deferred to reset progression.</returns>
		 */
		public Deferred ResetProgression(CATContext context) {
			// This removes all current experience. Levels then fall back to the lowest level the
			// table allows, while skill points and purchased items stay.
			return RemoveExperience(context, experience);
		}

		/**
		 * <summary>Gets the native type name to serialize.</summary>
		 * <param name="service">The service requesting.</param>
		 * <returns>The type name.</returns>
		 */
		public virtual string GetTypeName(IStorageService service) {
			return this.GetType().Name;
		}
		/**
		 * <summary>Gets the storage keys for this object.</summary>
		 * <param name="service">The service requesting.</param>
		 * <returns>A list of keys that uniquely identify the object.</returns>
		 */
		public virtual List<string> GetStorageKeys(IStorageService service) {
			List<string> result = StorageUtilities.GetGenericStorageKeys(storageLevel);
			// The literal "storageKey" names the state field that carries the key, not the key
			// value.
			result.Add("storageKey");
			return result;
		}

		/**
		 * <summary>Gets the state of the object.</summary>
		 * <param name="service">The service requesting.</param>
		 * <returns>A list of properties.</returns>
		 */
		public virtual Dictionary<string, System.Object> GetState(IStorageService service) {
			Dictionary<string, System.Object> result = new Dictionary<string, System.Object>();
			StorageUtilities.AddGenericStorageKeys(storageLevel, result);
			// A missing key gets a new GUID on the first save, and this change to the field is
			// kept, so later saves reuse the same key.
			if(String.IsNullOrEmpty(storageKey)) storageKey = Guid.NewGuid().ToString();
			result["storageKey"] = storageKey;

			result["experience"] = experience;
			result["level"] = level;
			result["skillPoints"] = skillPoints;

			List<Dictionary<string, System.Object>> serializedItems = new List<Dictionary<string, System.Object>>();
			for(int i = 0, n = treeItems.Count; i < n; ++i) {
				serializedItems.Add(treeItems[i].GetState(service));
			}
			result["treeItems"] = serializedItems;

			return result;
		}

		/**
		 * <summary>Sets the state of the object.</summary>
		 * <param name="service">The service requesting.</param>
		 * <param name="state">The new state.</param>
		 */
		public virtual void SetState(IStorageService service, Dictionary<string, System.Object> state) {
			// The stored values are cast directly, so a missing key or a non-int value throws
			// here.
			experience = ((int) state["experience"]);
			level = ((int) state["level"]);
			skillPoints = ((int) state["skillPoints"]);

			// The tree items are expected as an object array of dictionaries, and the list is
			// replaced rather than merged.
			System.Object[] serializedItems = state["treeItems"] as System.Object[];
			treeItems = new List<PurchasedSkillTreeItem>();
			for(int i = 0, n = serializedItems.Length; i < n; ++i) {
				Dictionary<string, System.Object> serializedItem = serializedItems[i] as Dictionary<string, System.Object>;
				PurchasedSkillTreeItem item = new PurchasedSkillTreeItem();
				item.SetState(service, serializedItem);
				treeItems.Add(item);
			} 
		}

		/**
		 * <summary>Saves the object to storage.</summary>
		 * <returns>A deferred to save the object.</returns>
		 */
		public Deferred Save() {
			if(storageLevel == StorageLevel.None) return Deferred.Succeed(true);

			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) return Deferred.Fail(new Exception("No storage service."));
			IStorageService service = conductor.GetLocalServiceByInterface<IStorageService>();
			if(service == null) return Deferred.Fail(new Exception("No storage service."));
			return service.Save(this);
		}

		/**
		 * <summary>Delays saving until no change has happened for .5 seconds.</summary>
		 */
		public void DelaySave() {
			// Only the first change in a window starts the timer. Later changes in the next 0.5 s
			// are included in that one save.
			if(delaySave || storageLevel == StorageLevel.None) return;
			StartCoroutine(DelaySaveCoroutine());
		}
		private IEnumerator DelaySaveCoroutine() {
			delaySave = true;
			yield return new WaitForSeconds(.5f);
			// The state is read at save time, so everything changed while waiting is written.
			if(delaySave) Save();
			delaySave = false;
		}
	}

	/** <summary>Stores a node for a purchased skill tree item.</summary> */
	public class PurchasedSkillTreeItem {
		/** 
		 * <data name="treeName">The name of the tree.</data>
		 */
		public string treeName;

		/** 
		 * <data name="itemName">The name of the item.</data>
		 */
		public string itemName;

		/**
		 * <summary>Gets the state of the object.</summary>
		 * <param name="service">The service requesting.</param>
		 * <returns>A list of properties.</returns>
		 */
		public virtual Dictionary<string, System.Object> GetState(IStorageService service) {
			// Trees and items are identified only by name, so renaming either makes a stored
			// purchase unmatched.
			return new Dictionary<string, System.Object>(){
				{ "treeName", treeName },
				{ "itemName", itemName }
			};
		}

		/**
		 * <summary>Sets the state of the object.</summary>
		 * <param name="service">The service requesting.</param>
		 * <param name="state">The new state.</param>
		 */
		public virtual void SetState(IStorageService service, Dictionary<string, System.Object> state) {
			treeName = (string) state["treeName"];
			itemName = (string) state["itemName"];
		}
	}
}
