/*
 * Keeps a character's items in the EquipSlot children of this object, adding, moving, stacking and
 * removing them and persisting the result. Adds and moves run as coroutines that ask the item and
 * then the slot whether the change is allowed before touching anything, and they answer through a
 * Deferred. While such a check is pending, the incoming map reserves the slot so that a second add
 * does not pick it too. Changes fire inventory events and call QueueSave, which batches them into
 * one delayed Save through the Conductor's storage service. Load runs once the Conductor is
 * initialized and restores slots by name through SetState.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.Storage;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.RPG.Inventory
{
	[CATAllowSubObjects(typeof(EquipSlot))]
	public class InventoryManager : CATEventManager, IStorable
	{
		[Tooltip("Create a new bag slot if none are available when adding an item.")]
		public bool autoExpandBag;

		[Tooltip("If a stackable item is already in the inventory, add newly acquired stackables of the same type to it.")]
		public bool autoStackStackables;

		[Tooltip("The level to store the inventory at. Typically, Character")]
		public StorageLevel storageLevel;
		[Tooltip("A unique key to store the inventory under.")]
		public string storageKey;

		/// <summary>
		/// Pending delayed save. Non-null means a save is already scheduled, so QueueSave adds no
		/// second one and OnDestroy flushes it.
		/// </summary>
		private DelayedCall queuedSaveCall;

		// Items on their way into a slot: the slot is taken from the moment it is chosen.
		private Dictionary<EquipSlot, InventoryItem> incoming = new Dictionary<EquipSlot, InventoryItem>();

		/// <summary>
		/// Loading waits for the Conductor to finish initializing, because Load asks it for the
		/// storage service; with no Conductor the inventory is not loaded here.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			Conductor conductor = Conductor.GetConductor();
			if (conductor != null)
			{
				conductor.CallOnInitialized((Conductor c) =>
					{
						Load();
					});
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Writes a change that is still waiting out the save delay before the object goes
			// away.
			if (queuedSaveCall != null)
				Save();
		}

		public EquipSlot GetSlotByName(string slotName)
		{
			// Transform.Find looks up a child by name or path under this object, so the slot must
			// be named exactly slotName.
			Transform slot = transform.Find(slotName);
			if (slot == null)
				return null;
			return slot.GetComponent<EquipSlot>();
		}

		/// <summary>
		/// Mirrors AddItem's slot choice: with auto-stacking, a stackable item whose name is
		/// already held always fits; otherwise a free slot is needed. With autoExpandBag on,
		/// FindAvailableSlot creates a new bag slot, so this check can add one.
		/// </summary>
		public bool HasAvailableSlot(InventoryItem item)
		{
			if (autoStackStackables && item.IsStackable)
			{
				List<EquipSlot> slots = Slots;
				for (int s = 0; s < slots.Count; ++s)
				{
					InventoryItem sItem = ItemIn(slots[s]);
					if (sItem != null && sItem.name == item.name)
						return true;
				}
			}
			return FindAvailableSlot(item) != null;
		}

		/// <summary>
		/// Resolves true when the item merges into a stack, with the equipped item when it is
		/// equipped, or false when no slot takes it. With instantiate set, item is a template and a
		/// clone holding count units is added; without it, item itself goes in and count is not
		/// used.
		/// </summary>
		public Deferred AddItem(InventoryItem item, EquipSlot slot = null, bool instantiate = false, int count = 1)
		{
			// Remembers whether a clone was asked for, so the incoming object is destroyed only when
			// it is not the template.
			bool origInstantiate = instantiate;
			// With auto-stacking, a slot already holding an item of the same name overrides the
			// given slot. The loop does not stop, so the last such slot wins, and no clone is made
			// because only counts will be merged.
			if (autoStackStackables && item.IsStackable)
			{
				List<EquipSlot> slots = Slots;
				for (int s = 0; s < slots.Count; ++s)
				{
					InventoryItem sItem = ItemIn(slots[s]);
					if (sItem != null && sItem.name == item.name)
					{
						slot = slots[s];
						instantiate = false;
					}
				}
			}
			if (instantiate)
			{
				InventoryItem prefab = item;
				item = Instantiate(item.gameObject).GetComponent<InventoryItem>();
				item.prefab = prefab;
				item.count = count;
				item.bundledItem = prefab.bundledItem;
				// The clone keeps the template's asset reference and drops Unity's "(Clone)"
				// suffix, so name comparisons with stacks and lookups still match.
				item.gameObject.name = item.gameObject.name.Replace("(Clone)", string.Empty);
			}
			if (slot == null)
				slot = FindAvailableSlot(item);
			if (slot == null)
			{
				// A clone made here for an item that is not added is not left in the scene.
				if (instantiate)
					UnityEngine.Object.Destroy(item.gameObject);
				return Deferred.Succeed(false);
			}
			if (item.IsStackable && ItemIn(slot) != null)
			{
				InventoryItem slotItem = ItemIn(slot);
				if (slotItem.name == item.name)
				{
					// From a template the requested count is added; otherwise the incoming item's
					// own count is added. Example: a stack of 5 plus a template add of 3 gives 8;
					// adding a loose item holding 2 gives 7.
					slotItem.count += origInstantiate ? count : item.count;
					// A template is kept, while a clone or a loose item that has been merged in is
					// destroyed.
					if (instantiate || !origInstantiate)
						UnityEngine.Object.Destroy(item.gameObject);
					FireEvent("OnInventoryChanged", item);
					FireEvent("OnInventoryItemAdded", item);
					QueueSave();
					return Deferred.Succeed(true);
				}
			}
			return Equip(item, slot).AddCallback((res, p) =>
			{
				// A clone that did not end up equipped is destroyed; the result passes on
				// unchanged.
				if (instantiate && !(res is InventoryItem))
					UnityEngine.Object.Destroy(item.gameObject);
				return res;
			});
		}

		/// <summary>
		/// Resolves false at once if the slot holds or is reserved for an item. Otherwise the slot
		/// is reserved before the coroutine starts, so FindAvailableSlot and other Equip calls
		/// treat it as taken while the checks are pending.
		/// </summary>
		public Deferred Equip(InventoryItem item, EquipSlot slot)
		{
			Deferred deferred = new Deferred();
			if (ItemIn(slot) != null)
				return Deferred.Succeed(false);
			incoming[slot] = item;
			StartCoroutine(DoEquip(item, slot, deferred));
			return deferred;
		}

		private IEnumerator DoEquip(InventoryItem item, EquipSlot slot, Deferred deferred)
		{
			List<GameObject> targets = new List<GameObject>();
			targets.Add(item.gameObject);
			CATContext context = new CATContext(gameObject, targets);
			// CAT rules see the target slot under the scope name "slot".
			context.scope["slot"] = new CATValues.UntypedValue(slot);

			Deferred dfrd = item.CanEquip(context, slot);
			yield return dfrd;

			if (!(bool)dfrd.result)
			{
				// Every refusal drops the reservation before resolving false; on success it is
				// dropped only after slot.Equip finishes.
				incoming.Remove(slot);
				deferred.Callback(false);
				yield break;
			}

			dfrd = slot.CanEquip(context, item);
			if (!(bool)dfrd.result)
			{
				incoming.Remove(slot);
				deferred.Callback(false);
				yield break;
			}

			yield return slot.Equip(context, item);
			incoming.Remove(slot);

			// The item learns its slot only after the slot has accepted it. The Deferred resolves
			// with the item itself, which is how AddItem tells success from failure.
			item.Equip(context, slot);
			FireEvent("OnInventoryChanged", item);
			FireEvent("OnInventoryItemAdded", item);
			QueueSave();
			deferred.Callback(item);
		}

		/// <summary>
		/// Uses FindAvailableSlot when destination is null. Resolves false at once for a null or
		/// empty source or when no slot is found, otherwise with DoMove's answer.
		/// </summary>
		public Deferred MoveItem(EquipSlot source, EquipSlot destination)
		{
			Deferred deferred = new Deferred();
			if (source == null || !source.Occupied)
				return Deferred.Succeed(false);
			if (destination == null)
				destination = FindAvailableSlot(source.Item);
			if (destination == null)
				return Deferred.Succeed(false);
			StartCoroutine(DoMove(source, destination, deferred));
			return deferred;
		}

		/// <summary>
		/// There are three outcomes: a plain move into an empty slot, a swap in which the displaced
		/// item goes to source or elsewhere, or a merge of two stackable items that share a name.
		/// All checks run before anything is unequipped, so a refusal leaves both slots as they
		/// were.
		/// </summary>
		private IEnumerator DoMove(EquipSlot source, EquipSlot destination, Deferred deferred)
		{
			List<GameObject> targets = new List<GameObject>();
			InventoryItem item = source.Item;
			bool doStack = false;

			targets.Add(item.gameObject);
			CATContext context = new CATContext(gameObject, targets);
			context.scope["slot"] = new EquipSlotValue(destination);

			InventoryItem ditem = null;

			if (destination.Occupied)
			{
				ditem = destination.Item;
				if (item.IsStackable && item.name == ditem.name)
					doStack = true;
			}

			Deferred dfrd = item.CanEquip(context, destination);
			yield return dfrd;

			if (!(bool)dfrd.result)
			{
				deferred.Callback(false);
				yield break;
			}

			dfrd = destination.CanEquip(context, item);
			if (!(bool)dfrd.result)
			{
				deferred.Callback(false);
				yield break;
			}

			// The displaced item goes to the source slot unless it or that slot refuses, in which
			// case it falls back to any available slot; with no such slot, or one that it or the
			// slot refuses too, the move is refused.
			EquipSlot ditemSlot = source;
			if (ditem != null && !doStack)
			{
				dfrd = ditem.CanEquip(context, source);
				yield return dfrd;
				if (!(bool)dfrd.result)
					ditemSlot = FindAvailableSlot(ditem);
				if (ditemSlot == null)
				{
					deferred.Callback(false);
					yield break;
				}

				dfrd = ditemSlot.CanEquip(context, ditem);
				yield return dfrd;
				if (!(bool)dfrd.result)
				{
					ditemSlot = FindAvailableSlot(ditem);
					if (ditemSlot != null)
					{
						dfrd = ditemSlot.CanEquip(context, ditem);
						yield return dfrd;
					}
				}
				// A fallback slot also needs the displaced item's own consent; so far that was
				// asked only for source.
				if (ditemSlot != null && ditemSlot != source && (bool)dfrd.result)
				{
					dfrd = ditem.CanEquip(context, ditemSlot);
					yield return dfrd;
				}
				if (ditemSlot == null || !(bool)dfrd.result)
				{
					deferred.Callback(false);
					yield break;
				}

				// The displaced item leaves destination before the moving item leaves source, so
				// both slots are empty before either one is filled.
				yield return ditem.Unequip(context);
				yield return destination.Unequip(context, ditem);
			}

			yield return item.Unequip(context);
			yield return source.Unequip(context, item);

			if (!doStack)
			{
				yield return destination.Equip(context, item);
				item.Equip(context, destination);
				if (ditem != null)
				{
					yield return ditemSlot.Equip(context, ditem);
					ditem.Equip(context, ditemSlot);
				}
			}
			else
			{
				// The destination stack takes the moved count, so 4 onto 6 gives 10, and the
				// moving item is destroyed.
				ditem.count += item.count;
				UnityEngine.Object.Destroy(item.gameObject);
			}

			QueueSave();
			deferred.Callback(true);
			FireEvent("OnInventoryChanged", item);
		}

		/// <summary>
		/// Works only for an item whose parent has an EquipSlot; any other item resolves false.
		/// Both unequips start together, and once they finish the events fire, a save is queued and
		/// the GameObject is destroyed. Errors are logged and passed on.
		/// </summary>
		public Deferred RemoveItem(InventoryItem item)
		{
			List<GameObject> targets = new List<GameObject>();
			targets.Add(item.gameObject);
			CATContext context = new CATContext(gameObject, targets);

			List<Deferred> deferreds = new List<Deferred>();
			Transform parent = item.transform.parent;
			if (parent == null)
				return Deferred.Succeed(false);

			EquipSlot slot = parent.GetComponent<EquipSlot>();
			if (slot == null)
				return Deferred.Succeed(false);

			deferreds.Add(item.Unequip(context));
			deferreds.Add(slot.Unequip(context, item));

			return Deferred.GatherResults(deferreds).AddCallback((res, p) =>
			{
				FireEvent("OnInventoryChanged", item);
				FireEvent("OnInventoryItemRemoved", item);
				QueueSave();
				UnityEngine.Object.Destroy(item.gameObject);
				return res;
			}).AddErrback((res, p) =>
			{
				UnityEngine.Debug.LogError(res as Exception);
				return res;
			});
		}

		/// <summary>
		/// A null item or a count above what is held changes nothing and resolves false. A smaller
		/// count leaves the rest, so 5 minus 2 leaves 3, and an exact count removes the whole item.
		/// </summary>
		public Deferred RemoveItem(InventoryItem item, int count)
		{
			if (item == null)
				return Deferred.Succeed(false);
			if (item.count < count)
				return Deferred.Succeed(false);
			if (item.count > count)
			{
				item.count -= count;
				QueueSave();
				FireEvent("OnInventoryChanged", item);
				FireEvent("OnInventoryItemRemoved", item);
				return Deferred.Succeed(true);
			}
			return RemoveItem(item);
		}

		public Deferred RemoveItem(string itemName)
		{
			InventoryItem item = GetItemByName(itemName);
			if (item == null)
				return Deferred.Succeed(false);
			return RemoveItem(item);
		}

		public Deferred RemoveItem(string itemName, int count)
		{
			// The count is taken across the items of that name; more than they hold together
			// removes nothing.
			if (GetItemCount(itemName) < count)
				return Deferred.Succeed(false);
			List<InventoryItem> items = GetItemsByName(itemName);
			List<Deferred> dfrs = new List<Deferred>();
			// Stacks drain in the order Items lists them. Example: with stacks of 4 and 3 and a
			// count of 6, the first is removed whole, the second drops to 1, and the loop ends at
			// 0.
			for (int i = 0; i < items.Count && count > 0; ++i)
			{
				int taken = Math.Min(count, items[i].count);
				dfrs.Add(RemoveItem(items[i], taken));
				count -= taken;
			}
			// Resolves true whatever the individual removals returned.
			return Deferred.GatherResults(dfrs).AddCallback((res, p) =>
			{
				return true;
			});
		}

		public Deferred RemoveAllItems()
		{
			List<Deferred> dfrs = new List<Deferred>();
			List<InventoryItem> items = Items;
			for (int i = 0; i < items.Count; ++i)
			{
				dfrs.Add(RemoveItem(items[i]));
			}
			return Deferred.GatherResults(dfrs);
		}

		public bool HasItem(string itemName)
		{
			List<InventoryItem> items = Items;
			for (int i = 0; i < items.Count; ++i)
				if (items[i].name == itemName)
					return true;
			return false;
		}

		/// <summary>
		/// Sums counts over every stack of that name, so stacks of 4 and 3 give 7; a name not held
		/// gives 0.
		/// </summary>
		public int GetItemCount(string itemName)
		{
			List<InventoryItem> items = Items;
			int count = 0;
			for (int i = 0; i < items.Count; ++i)
				if (items[i].name == itemName)
					count += items[i].count;
			return count;
		}

		public InventoryItem GetItemByName(string itemName)
		{
			List<InventoryItem> items = Items;
			for (int i = 0; i < items.Count; ++i)
				if (items[i].name == itemName)
					return items[i];
			return null;
		}

		public List<InventoryItem> GetItemsByName(string itemName)
		{
			List<InventoryItem> items = Items;
			List<InventoryItem> outItems = new List<InventoryItem>();
			for (int i = 0; i < items.Count; ++i)
				if (items[i].name == itemName)
					outItems.Add(items[i]);
			return outItems;
		}

		public EquipSlot FindAvailableSlot(InventoryItem item)
		{
			// Search order: first a free slot whose allowed type equals the item type exactly,
			// then any free Bag slot, then a new bag if auto-expand is on. A slot with an item on
			// its way into it is not free.
			List<EquipSlot> slots = FilterChildren<EquipSlot>(null, false);
			for (int i = 0; i < slots.Count; ++i)
			{
				if (slots[i].allowedItemTypes == item.itemType && ItemIn(slots[i]) == null)
					return slots[i];
			}
			for (int i = 0; i < slots.Count; ++i)
			{
				if (slots[i].slotType == EquipSlotType.Bag && ItemIn(slots[i]) == null)
					return slots[i];
			}
			if (autoExpandBag)
			{
				// The new bag is named from the current slot count, so six slots give "Bag6". It
				// accepts every item type and is parented here so that later slot queries include
				// it.
				GameObject obj = new GameObject("Bag" + slots.Count, typeof(EquipSlot));
				obj.transform.parent = transform;
				EquipSlot slot = obj.GetComponent<EquipSlot>();
				slot.slotType = EquipSlotType.Bag;
				slot.allowedItemTypes = InventoryItemType.All;
				return slot;
			}
			return null;
		}

		// The item in the slot, or the one on its way into it.
		private InventoryItem ItemIn(EquipSlot slot)
		{
			InventoryItem item;
			return incoming.TryGetValue(slot, out item) ? item : slot.Item;
		}

		/// <summary>
		/// FilterChildren is used only to visit each slot; the predicate collects the items of
		/// occupied slots, and the call's own return value is ignored. Items still on their way
		/// into a reserved slot are not listed.
		/// </summary>
		public List<InventoryItem> Items
		{
			get
			{
				List<InventoryItem> items = new List<InventoryItem>();
				FilterChildren<EquipSlot>(slot =>
				{
					if (slot.Occupied)
						items.Add(slot.Item);
					return false;
				}, false);
				return items;
			}
		}

		public List<EquipSlot> Slots
		{
			get
			{
				return FilterChildren<EquipSlot>(null, false);
			}
		}

		public List<GameObject> BindableSlots
		{
			get
			{
				List<EquipSlot> slots = FilterChildren<EquipSlot>(null, false);
				List<GameObject> bindables = new List<GameObject>();
				for (int i = 0; i < slots.Count; ++i)
					bindables.Add(slots[i].gameObject);
				return bindables;
			}
		}

		public List<GameObject> BindableItems
		{
			get
			{
				List<GameObject> items = new List<GameObject>();
				FilterChildren<EquipSlot>(slot =>
				{
					if (slot.Occupied)
						items.Add(slot.Item.gameObject);
					return false;
				}, false);
				return items;
			}
		}

		/// <summary>
		/// Only slots whose allowed type is exactly Weapon count here.
		/// </summary>
		public List<GameObject> BindableEquippedItems
		{
			get
			{
				List<GameObject> items = new List<GameObject>();
				FilterChildren<EquipSlot>(slot =>
				{
					if (slot.Occupied && slot.allowedItemTypes == InventoryItemType.Weapon)
						items.Add(slot.Item.gameObject);
					return false;
				}, false);
				return items;
			}
		}

		public float TotalWeight
		{
			get
			{
				List<EquipSlot> slots = Slots;
				float weight = 0f;
				for (int i = 0; i < slots.Count; ++i)
					weight += slots[i].Weight;
				return weight;
			}
		}

		public String GetTypeName(IStorageService service)
		{
			return GetType().Name;
		}

		/// <summary>
		/// Returns the generic key names for storageLevel plus "storageKey", matching the entries
		/// that GetState writes.
		/// </summary>
		public List<String> GetStorageKeys(IStorageService service)
		{
			List<String> keys = StorageUtilities.GetGenericStorageKeys(storageLevel);
			keys.Add("storageKey");
			return keys;
		}

		/// <summary>
		/// Each slot's own state goes under "slots", keyed by slot name, so slots are matched by
		/// name on load; a later slot with a duplicate name overwrites the earlier entry.
		/// </summary>
		public Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string, object> state = new Dictionary<string, object>();
			StorageUtilities.AddGenericStorageKeys(storageLevel, state);
			state.Add("storageKey", storageKey);
			List<EquipSlot> slots = Slots;
			Dictionary<string, object> slotsObj = new Dictionary<string, object>();
			for (int i = 0; i < slots.Count; ++i)
			{
				EquipSlot slot = slots[i];
				slotsObj[slot.name] = slot.GetState(service);
			}
			state["slots"] = slotsObj;
			return state;
		}

		/// <summary>
		/// Without auto-expand, only existing slots are restored: a slot with no saved entry is
		/// logged and left as it is, and saved entries with no matching slot are dropped. With
		/// auto-expand, every saved entry is restored, and one with no slot of that name gets a new
		/// Bag slot that accepts all types.
		/// </summary>
		public void SetState(IStorageService service, Dictionary<string, object> state)
		{
			storageKey = (string)state["storageKey"];
			List<EquipSlot> slots = Slots;
			Dictionary<string, object> slotsObj = state["slots"] as Dictionary<string, object>;
			if (!autoExpandBag)
			{
				for (int i = 0; i < slots.Count; ++i)
				{
					EquipSlot slot = slots[i];
					if (!slotsObj.ContainsKey(slot.name))
					{
						Debug.LogWarning("[Inventory] Missing slot on load: " + slot.name);
						continue;
					}
					slot.SetState(service, slotsObj[slot.name] as Dictionary<string, object>);
				}
			}
			else
			{
				foreach (KeyValuePair<string, object> info in slotsObj)
				{
					bool added = false;
					for (int i = 0; i < slots.Count; ++i)
					{
						if (slots[i].name == info.Key)
						{
							slots[i].SetState(service, info.Value as Dictionary<string, object>);
							added = true;
							break;
						}
					}
					if (!added)
					{
						GameObject obj = new GameObject(info.Key, typeof(EquipSlot));
						obj.transform.parent = transform;
						EquipSlot slot = obj.GetComponent<EquipSlot>();
						slot.slotType = EquipSlotType.Bag;
						slot.allowedItemTypes = InventoryItemType.All;
						slot.SetState(service, info.Value as Dictionary<string, object>);
					}
				}
			}
		}

		/// <summary>
		/// The first change schedules Save after a 0.5 delay through the Conductor, and later
		/// changes in that window add nothing. Nothing is scheduled when storage is off or there is
		/// no Conductor.
		/// </summary>
		public void QueueSave()
		{
			if (storageLevel == StorageLevel.None)
				return;
			if (queuedSaveCall != null)
				return;
			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
				return;
			queuedSaveCall = conductor.CallLater((param) =>
			{
				// Save cancels and clears queuedSaveCall, so a save already made directly turns
				// this call into a no-op.
				if (queuedSaveCall == null)
					return;
				Save();
			}, 0.5f);
		}

		/// <summary>
		/// Cancels any pending delayed save, because this call writes the current state. Fails with
		/// an exception when the Conductor or its storage service is missing.
		/// </summary>
		public Deferred Save()
		{
			if (storageLevel == StorageLevel.None)
				return Deferred.Succeed(true);
			if (queuedSaveCall != null)
			{
				queuedSaveCall.Cancel();
				queuedSaveCall = null;
			}
			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
				return Deferred.Fail(new Exception("No conductor."));

			IStorageService storageServ = conductor.GetLocalServiceByInterface<IStorageService>();
			if (storageServ == null)
				return Deferred.Fail(new Exception("No storage service."));
			Deferred result = storageServ.Save(this);
			return result;
		}

		/// <summary>
		/// Each held item first gets an asset reference named after itself, even when storage is
		/// off. The load keys are the generic ones for storageLevel plus the storageKey value, and
		/// OnInventoryChanged fires with a null item once loading resolves.
		/// </summary>
		public Deferred Load()
		{
			List<InventoryItem> items = Items;
			for (int i = 0; i < items.Count; ++i)
			{
				items[i].bundledItem = new BundledItemReference()
				{
					assetName = items[i].name
				};
			}

			if (storageLevel == StorageLevel.None)
				return Deferred.Succeed(true);

			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
				return Deferred.Fail(new Exception("No conductor."));

			IStorageService storageServ = conductor.GetLocalServiceByInterface<IStorageService>();
			if (storageServ == null)
				return Deferred.Fail(new Exception("No storage service."));
			List<String> keys = StorageUtilities.GenerateGenericStorageKeys(storageLevel);
			keys.Add(storageKey);

			return storageServ.Load<InventoryManager>(keys, gameObject, false, null).AddCallback((res, p) =>
			{
				FireEvent("OnInventoryChanged", null);
				return res;
			});
		}
	}
}
