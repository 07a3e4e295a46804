/*
 * Defines an inventory item as a state machine whose child states OnEquip, OnUse and Default drive
 * what equipping and using do. Its name and description come from localized values passed through
 * each child Attachment in turn. Attachments are attached on Start, added as named copies and
 * removed by name, and each change queues a save on the InventoryManager above the item. CanEquip
 * and CanUse gather the CATCondition checks under the matching state into one Deferred that is
 * true only if every check returned true. Equip and Use then switch into that state, and Use
 * returns to the prior state once the state's actions finish.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.RPG.Inventory
{
	[CAT.CATegory("RPG/Inventory")]
	public class InventoryItem : StateMachine
	{
		/// <summary>
		/// Events fired on the item when an ability used with it hits or kills.
		/// </summary>
		public const string OnAbilityHit = "OnAbilityHit", OnAbilityKill = "OnAbilityKill";

		[Tooltip("The name of the item.")]
		[SerializeField]
		private LocalizedValue itemName;

		[Tooltip("A description of the item.")]
		[SerializeField]
		private LocalizedValue description;
		
		[Tooltip("The type of the item.")]
		public InventoryItemType itemType;

		[Tooltip("How many of this item are in the inventory.")]
		public int count = 1;

		[Tooltip("An icon to use in the inventory window or elsewhere.")]
		public Sprite icon;

		[Tooltip("An optional Placed Item for this Item which will override the default.")]
		[FormerlySerializedAs("model"),FormerlySerializedAs("placedItemPrefab")]
		public GameObject overridePlacedItemPrefab;

		[Tooltip("A model to use when this item is placed on the ground.")]
		public GameObject placedItemModel;

		[Tooltip("A prefab to be used to show the item when it is equipped.")]
		public GameObject equipPrefab;

		[Tooltip("The number of sockets on this item.")]
		public int socketCount;

		[Tooltip("How rare the item is.")]
		public Rarity rarity;

		[Tooltip("How much does the item weigh.")]
		public float weight;

		/// <summary>
		/// Read by SpawnPlacedItem, which fills the spawned PlacedItem from this rather than from
		/// the instance.
		/// </summary>
		public InventoryItem prefab { get; set; }
		
		public EldeVia.AssetBundles.BundledItemReference bundledItem { get; set; }

		public bool IsStackable
		{
			get
			{
				// itemType is tested as bit flags, so the item is stackable whenever the Stackable
				// bit is set, whatever other bits are on.
				return (itemType & EldeVia.RPG.Inventory.InventoryItemType.Stackable) > 0;
			}
		}


		public string ItemName
		{
			get
			{
				var attachments = Attachments;
				var context = new CATContext(gameObject);
				var value = itemName.GetValue(context);

				// Each attachment rewrites the value returned by the one before it, so attachments
				// A then B give B.ModifyName(A.ModifyName(base)); with no attachments the
				// localized name comes back unchanged.
				for (var i = 0; i < attachments.Count; i++)
				{
					value = attachments[i].ModifyName(context,value);
				}
				return value;
			}
		}

		public string Description
		{
			get
			{
				var attachments = Attachments;
				var context = new CATContext(gameObject);
				var value = description.GetValue(context);

				// Same chaining as ItemName, through ModifyDescription in child order.
				for (var i = 0; i < attachments.Count; i++)
				{
					value = attachments[i].ModifyDescription(context, value);
				}
				return value;
			}
		}

		public GameObject Owner
		{
			get
			{
				// GetComponentInParent searches this object and its ancestors, so the owner is the
				// nearest InventoryManager's object, or null outside any inventory.
				var manager = this.GetComponentInParent<InventoryManager>();
				if (manager == null)
				{
					return null;
				}
				return manager.gameObject;
			}
		}

		public EquipSlot Slot
		{
			get
			{
				return this.GetComponentInParent<EquipSlot>();
			}
		}
		

		public GameObject BindableSlot
		{
			get
			{
				var slot = this.GetComponentInParent<EquipSlot>();
				if (slot != null)
				{
					return slot.gameObject;
				}
				return null;
			}
		}

		public List<Attachment> Attachments
		{
			get
			{
				return FilterChildren<Attachment>(null, false);
			}
		}

		public List<Attachment> Sockets
		{
			get
			{
				// Same search as Attachments, keeping only those whose attachmentType is Socket.
				return FilterChildren<Attachment>((att) => att.attachmentType == AttachmentType.Socket, false);
			}
		}

		protected override void Start()
		{
			base.Start();
			// Runs after the base start-up so every attachment already in the hierarchy is
			// attached to this item.
			var attachments = Attachments;
			var context = new CATContext(gameObject);
			for (var i = 0; i < attachments.Count; i++)
			{
				attachments[i].Attach(context, this.gameObject);
			}
		}

		/// <summary>
		/// Creates any missing OnEquip and OnUse children with an InventoryItemState and a Default
		/// child with a State, adds the component to an existing OnEquip or OnUse lacking it, and
		/// points an empty InitialState at Default.
		/// </summary>
		protected virtual void OnValidate()
		{
			Transform transform = null;

			transform = this.transform.Find("OnEquip");
			GameObject obj = null;

			if (transform == null)
			{
				obj = new GameObject("OnEquip", new System.Type[] { typeof(InventoryItemState) });
				obj.transform.parent = this.transform;
			}
			else if (transform.GetComponent<InventoryItemState>() == null)
			{
				transform.gameObject.AddComponent<InventoryItemState>();
			}

			transform = this.transform.Find("OnUse");

			if (transform == null)
			{
				obj = new GameObject("OnUse", new System.Type[] { typeof(InventoryItemState) });
				obj.transform.parent = this.transform;
			}
			else if (transform.GetComponent<InventoryItemState>() == null)
			{
				transform.gameObject.AddComponent<InventoryItemState>();
			}

			transform = this.transform.Find("Default");

			if (transform == null)
			{
				obj = new GameObject("Default", new System.Type[] { typeof(State) });
				obj.transform.parent = this.transform;
			}

			if (this.InitialState != null && string.IsNullOrEmpty(this.InitialState.value))
			{
				this.InitialState.value = "Default";
			}
		}

		public GameObject SpawnPlacedItem(Vector3 position, Quaternion rotation, Transform parent)
		{
			var prefab = overridePlacedItemPrefab;
			// Without an override the generic placed-item prefab comes from the conductor's local
			// inventory service; if either is missing the error is logged and null is returned,
			// since prefab is still null here.
			if (prefab == null)
			{
				var conductor = Conductor.GetConductor();
				if (conductor == null)
				{
					Debug.LogError("A conductor is required!", this.gameObject);
					return prefab;
				}
				var inventory = conductor.GetLocalServiceByInterface<IInventoryService>();
				if (inventory == null)
				{
					Debug.LogError("The inventory service is required!", this.gameObject);
					return prefab;
				}
				prefab = inventory.GetPlacedItemPrefab();

			}

			var instance = Instantiate(prefab, position, rotation, parent);
			instance.name = this.name;

			var placedItem = instance.GetComponentInChildren<PlacedItem>();
			if (placedItem != null)
			{
				// The stack count comes from this instance, and the optional model is parented
				// under the PlacedItem's transform.
				placedItem.SetItemFrom(this.prefab);
				placedItem.count = count;
				if (placedItemModel != null)
				{
					Instantiate(placedItemModel, placedItem.transform);
				}
			}
			else
			{
				Debug.LogError("Placed Item " + instance.name + " missing PlacedItem component.", instance);
			}

			return instance;

		}

		public Deferred Equip(CATContext context, EquipSlot slot)
		{
			return ChangeState("OnEquip", context);
		}

		public Deferred Unequip(CATContext context)
		{
			// A typed null local selects the ChangeState overload taking a State rather than a
			// string name.
			State state = null;
			return ChangeState(state, context);
		}
		

		public Deferred Use(CATContext context)
		{
			// Captured before switching so the callback below can return to it.
			var prevState = CurrentState;

			// Using an item already in OnUse succeeds with false and fires no events.
			if (CurrentState.name == "OnUse")
			{
				return Deferred.Succeed(false);
			}

			FireEvent("OnUse", this.gameObject);

			InventoryManager inventory = GetComponentInParent<InventoryManager>();

			if (inventory != null)
			{
				// The event goes to the item, then to the owning InventoryManager if any, before
				// the state changes.
				inventory.FireEvent("OnUse", this.gameObject);
			}

			ChangeState("OnUse", context);

			// The result is the OnUse state's actions Deferred; when it completes the machine
			// changes back to the captured state.
			return CurrentState.ActionsDeferred.AddCallback((result, args) =>
			{
				ChangeState(prevState, context);

				return null;
			});
		}

		public Deferred CanEquip(CATContext context, EquipSlot slot)
		{
			// Returns null, not a Deferred, when there is no OnEquip InventoryItemState, so
			// callers must handle a null result.
			var onEquipState = GetStateByName("OnEquip") as InventoryItemState;
			if (onEquipState == null)
			{
				return null;
			}

			// The slot goes in as its GameObject, so a condition's CATarget (Local "slot") can
			// reach it.
			var newContext = new CATContext(context);
			newContext.scope["item"] = new InventoryItemValue(this);
			newContext.scope["slot"] = new GameObjectValue(slot != null ? slot.gameObject : null);

			var dlist = new List<Deferred>();
			var newTargets = new List<GameObject>();
			// The predicate always returns false, so FilterChildren only serves to visit each
			// CATCondition under the state and collect its check.
			onEquipState.FilterChildren<CATCondition>(arg =>
			{
				dlist.Add(arg.Check(newContext, newTargets));
				return false;
			}, false);

			// With no conditions equipping is allowed at once.
			if (dlist.Count == 0)
			{
				return Deferred.Succeed(true);
			}

			return Deferred.GatherResults(dlist).AddCallback((result, args) =>
			{
				var results = result as List<object>;

				// Any false result rejects: results [true, false, true] return false at index 1.
				for (var i = 0; i < results.Count; i++)
				{
					if (!(bool)results[i])
					{
						return false;
					}
				}
				return true;
			});
		}

		public Deferred CanUse(CATContext context)
		{
			var onUseState = GetStateByName("OnUse") as InventoryItemState;
			if (onUseState == null)
			{
				return null;
			}

			if (CurrentState == onUseState)
			{
				return Deferred.Succeed(false);
			}

			// Unlike CanEquip, this context is also given the item's own GameObject, and no slot
			// is put in scope.
			var newContext = new CATContext(context, this.gameObject);
			newContext.scope["item"] = new InventoryItemValue(this);

			var dlist = new List<Deferred>();
			var newTargets = new List<GameObject>();

			// An OnUse state with no start actions makes the item unusable, checked before any
			// condition runs.
			if (onUseState.StartActions.Count == 0)
			{
				return Deferred.Succeed(false);
			}

			onUseState.FilterChildren<CATCondition>(arg =>
			{
				dlist.Add(arg.Check(newContext, newTargets));
				return false;
			}, false);

			if (dlist.Count == 0)
			{
				return Deferred.Succeed(true);
			}

			return Deferred.GatherResults(dlist).AddCallback((result, args) =>
			{
				var results = result as List<object>;

				for (var i = 0; i < results.Count; i++)
				{
					if (!(bool)results[i])
					{
						return false;
					}
				}
				return true;
			});
		}

		public Deferred AddAttachment(CATContext context, Attachment attachment)
		{
			// If CanAttach yields false, that false is passed on and nothing is created.
			return attachment.CanAttach(context, this.gameObject).AddCallback((res, p) =>
			{
				if (!(bool)res)
				{
					return res;
				}
				var newAttach = Instantiate(attachment, this.transform);
				// Instantiate adds a (Clone) suffix, so the original name is restored for
				// RemoveAttachment's name match.
				newAttach.name = attachment.name;
				// The save is queued before Attach runs, and the Deferred returned by Attach
				// becomes the result.
				QueueOwnerSave();
				return newAttach.Attach(context, this.gameObject);
			});
		}

		public void RemoveAttachment(string attachmentName)
		{
			var attachments = Attachments;
			// Every attachment with the given name is detached and destroyed, not just the first,
			// and the save is queued even if none matched.
			for (var i = 0; i < attachments.Count; i++)
			{
				if (attachments[i].name == attachmentName)
				{
					attachments[i].Detach();
					Destroy(attachments[i].gameObject);
				}
			}
			QueueOwnerSave();
 		}

		// Attachment changes are kept by the owning inventory's save.
		void QueueOwnerSave()
		{
			// Does nothing when no InventoryManager is found on the item or its ancestors.
			InventoryManager inventory = GetComponentInParent<InventoryManager>();

			if (inventory != null)
			{
				inventory.QueueSave();
			}
		}
	}
}
