/*
 * Keeps a per-object threat table sorted so that the highest threat sits at index 0, and raises
 * OnThreatChanged with the affected target whenever the table changes. Threat comes from the
 * sibling CombatManager's OnInCombat and OnThreatened events and from direct AddThreat,
 * RemoveThreat and SetThreat calls. RemoveThreat and SetThreat drop entries that reach zero or
 * below. IsThreatenedCondition and IsThreatenedTrigger read TopThreatAmount and GetThreat, and the
 * trigger rechecks on each OnThreatChanged.
 */
using System;
using System.Collections.Generic;

using EldeVia.CAT;
using EldeVia.CAT.Values;

using EldeVia.RPG.Combat;

using UnityEngine;

namespace EldeVia.RPG.ThreatLists {
	/// <summary>Component which manages the threat list for a given object.</summary>
	/// 
	/// <remarks>When this game object sustains combat, it will add the threatWhenAttacked amount to that threat.</remarks>
	/// <remarks>When an ally of this game object goes into combat, it will add the threatWhenThreatened amount to that threat.</remarks>
	
	public class ThreatManager : CAT.CATEventManager {
		[Serializable]
		public class ThreatListEntry {
			public GameObject target;
			public float threat;
		}
		
		/// <summary>
		/// Orders entries by descending threat, so Sort puts the largest first. Equal threats
		/// compare as 0 and, because List.Sort is not stable, may swap places.
		/// </summary>
		private class ThreatListComparer : Comparer<ThreatListEntry> {
			public override int Compare(ThreatListEntry x, ThreatListEntry y) {
				if(x.threat > y.threat) {
					return -1;
				} else if(y.threat > x.threat) {
					return 1;
				} else {
					return 0;
				}
			}
		}
		
		/// <summary>The amount of threat to add when attacked.</summary>
		[Tooltip("The amount of threat to add when attacked.")]
		public CAT.Values.FloatValue threatWhenAttacked;
		
		/// <summary>The amount of threat to add when threatened.</summary>
		[Tooltip("The amount of threat to add when threatened.")]
		public CAT.Values.FloatValue threatWhenThreatened;
		
		/// <summary>A list of threats.</summary>
		[Tooltip("A list of threats.")]
		public List<ThreatListEntry> threatList;
		
		/// <summary>
		/// Unity makes destroyed objects compare equal to null, so dead entries at the front are
		/// removed before index 0 is read. Dead entries further down stay until they reach the
		/// front. Returns null when the list is empty.
		/// </summary>
		public GameObject TopThreat {
			get {
				while(this.threatList.Count > 0 && this.threatList[0].target == null) {
					this.threatList.RemoveAt(0);
				}
				
				if(this.threatList.Count == 0) {
					return null;
				}
				
				return this.threatList[0].target;
			}
		}
		
		/// <summary>
		/// Uses the same pruning as TopThreat. An empty list gives 0, the same value GetThreat
		/// returns for an unknown target.
		/// </summary>
		public float TopThreatAmount {
			get {
				while(this.threatList.Count > 0 && this.threatList[0].target == null) {
					this.threatList.RemoveAt(0);
				}
				
				if(this.threatList.Count == 0) {
					return 0;
				}
				
				return this.threatList[0].threat;
			}
		}
		
		/// <summary>
		/// Returns a new list in table order, highest threat first. It does no pruning, so
		/// destroyed targets can appear as null.
		/// </summary>
		public List<GameObject> Threats {
			get {
				List<GameObject> retVal = new List<GameObject>();
				
				for(int i = 0; i < this.threatList.Count; i++) {
					retVal.Add(this.threatList[i].target);
				}
				
				return retVal;
			}
		}
		
		protected override void Start() {
			base.Start();
			
			// Without a CombatManager on this object, threat changes only through direct calls.
			// Each handler takes the event data as the other object and evaluates the configured
			// amount in a context owned by this object that targets that object.
			CombatManager cm = this.GetComponent<CombatManager>();
			if(cm != null) {
				cm.Subscribe("OnInCombat",(evt) => {
					GameObject target = evt.data as GameObject;
					CATContext context = new CATContext(this.gameObject,new List<GameObject>() { target });
					
					this.AddThreat(target,this.threatWhenAttacked.GetValue(context));
				});
				
				cm.Subscribe("OnThreatened", (evt) => {
					GameObject target = evt.data as GameObject;
					CATContext context = new CATContext(this.gameObject, new List<GameObject>() { target });
					
					this.AddThreat(target, this.threatWhenThreatened.GetValue(context));
				});
			}
		}
		
		/// <summary>
		/// For an existing entry it adds the amount and returns the new total; for example, 5 plus
		/// 3 returns 8. A new target is appended with the amount as given, and that amount is
		/// returned. Either way the list is resorted before OnThreatChanged fires, so listeners see
		/// the new order.
		/// </summary>
		public float AddThreat(GameObject target, float threat) {
			for(int i = 0; i < this.threatList.Count; i++) {
				if(this.threatList[i].target == target) {
					this.threatList[i].threat += threat;
					float retVal = this.threatList[i].threat;
					this.threatList.Sort(new ThreatListComparer());
					this.FireEvent("OnThreatChanged",target);
					return retVal;
				}
			}
			
			this.threatList.Add(new ThreatListEntry() { target = target, threat = threat });
			
			// This runs only when an entry is first added: the OnDeath handler sets the event
			// source's threat to 0, which SetThreat treats as removal.
			CombatManager cm = target.GetComponent<CombatManager>();
			if(cm != null) {
				cm.Subscribe("OnDeath", (evt) => {
					this.SetThreat(evt.source,0);
				});
			}
			
			this.threatList.Sort(new ThreatListComparer());
			this.FireEvent("OnThreatChanged",target);
			return threat;
		}
		
		/// <summary>
		/// Subtracts and returns what is left. At zero or below the entry is removed and 0 is
		/// returned; for example, 5 minus 7 gives -2, so the entry goes and the result is 0.
		/// </summary>
		public float RemoveThreat(GameObject target, float threat) {
			for(int i = 0; i < this.threatList.Count; i++) {
				if(this.threatList[i].target == target) {
					this.threatList[i].threat -= threat;
					float retVal = this.threatList[i].threat;
					
					if(this.threatList[i].threat <= 0) {
						this.threatList.RemoveAt(i);
						retVal = 0;
					}
					
					this.threatList.Sort(new ThreatListComparer());
					this.FireEvent("OnThreatChanged",target);
					return retVal;
				}
			}
			
			// An unknown target has no threat to remove: nothing changes.
			return 0;
		}
		
		/// <summary>
		/// Overwrites an existing entry's threat, or removes the entry when the new value is zero
		/// or below. Either case resorts the list and fires the event.
		/// </summary>
		public void SetThreat(GameObject target, float threat) {
			for(int i = 0; i < this.threatList.Count; i++) {
				if(this.threatList[i].target == target) {
					if(threat <= 0) {
						this.threatList.RemoveAt(i);
					} else {
						this.threatList[i].threat = threat;
					}
					
					this.threatList.Sort(new ThreatListComparer());
					this.FireEvent("OnThreatChanged",target);
					return;
				}
			}
			
			// An unknown target is added only with a threat above 0.
			if(threat <= 0) {
				return;
			}
			// Unlike AddThreat, this makes no OnDeath subscription for a target added here.
			this.threatList.Add(new ThreatListEntry() { target = target, threat = threat });
			this.threatList.Sort(new ThreatListComparer());
			this.FireEvent("OnThreatChanged",target);
		}
		
		/// <summary>
		/// Linear search that returns 0 for a target with no entry, so having no threat and being
		/// absent look the same to callers.
		/// </summary>
		public float GetThreat(GameObject target) {
			for(int i = 0; i < this.threatList.Count; i++) {
				if(this.threatList[i].target == target) {
					return this.threatList[i].threat;
				}
			}
			
			return 0;
		}
	}
}
