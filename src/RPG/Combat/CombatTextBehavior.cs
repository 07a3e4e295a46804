using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;

namespace EldeVia.RPG.Combat {
	/// <summary>
	/// Show combat text on a character.
	/// </summary>
	[CATegory("Action/RPG/Combat"), CATDescription(
		"Show combat text on a character shich as damage amounts or dodging.",
		"target: The character to show the text on.",
		"parent: Where to set the parent of the text.",
		"healthBarPrefab: A prefab for the health bar UI.",
		"healthBarDisplayType: When to show the health bar.",
		"damagePrefab: Prefab to show damage text.",
		"healPrefab: Prefab to show heal text.",
		"missPrefab: Prefab to show when missed in combat." ,
		"blockPrefab: Prefab to show when blocking in combat.",
		"dodgePrefab: Prefab to show when dodging in combat."
	)]
	public class CombatTextBehavior : CATAction {

		/// <summary>
		/// The character to show the text on.
		/// </summary>
		[Tooltip("The character to show the text on.")]
		public CATarget target;

		/// <summary>
		/// Where to set the parent of the text.
		/// </summary>
		[Tooltip("Where to set the parent of the text.")]
		public CATarget parent;

		/// <summary>
		/// A prefab for the health bar UI.
		/// </summary>
		[Tooltip("A prefab for the health bar UI.")]
		public GameObjectValue healthBarPrefab;

		/// <summary>
		/// When to show the health bar.
		/// </summary>
		[Tooltip("When to show the health bar.")]
		public HealthBarDisplayType healthBarDisplayType;

		/// <summary>
		/// Prefab to show damage text.
		/// </summary>
		[Tooltip("Prefab to show damage text.")]
		public GameObjectValue damagePrefab;

		/// <summary>
		/// Prefab to show heal text.
		/// </summary>
		[Tooltip("Prefab to show heal text.")]
		public GameObjectValue healPrefab;

		/// <summary>
		/// Prefab to show when missed in combat.
		/// </summary>
		[Tooltip("Prefab to show when missed in combat.")]
		public GameObjectValue missPrefab;

		/// <summary>
		/// Prefab to show when blocking in combat.
		/// </summary>
		[Tooltip("Prefab to show when blocking in combat.")]
		public GameObjectValue blockPrefab;

		/// <summary>
		/// Prefab to show when dodging in combat.
		/// </summary>
		[Tooltip("Prefab to show when dodging in combat.")]
		public GameObjectValue dodgePrefab;

		/// <summary>
		/// List of subscriptions.
		/// </summary>
		private List<EventSubscription> subs;

		/// <summary>
		/// Health bar instance.
		/// </summary>
		private GameObject healthBar;

		/// <summary>
		/// Health bar instances by the character they were shown on.
		/// </summary>
		private Dictionary<GameObject, GameObject> healthBars = new Dictionary<GameObject, GameObject>();

		/// <summary>
		/// Run this action.
		/// </summary>
		/// <param name="context">Context to run in.</param>
		/// <returns>Deferred object.</returns>
		public override Deferred Run(CATContext context) {
			// A second Run while already running adds no subscriptions, so events are never
			// handled twice.
			if(IsRunning)
				return base.Run(context);
			var def = base.Run(context);
			// A fresh list per run; Stop walks it to unsubscribe every handler added below.
			subs = new List<EventSubscription>();
			target.WithTargets(context,
				(obj) => {
					// Targets without a CombatManager get no text and no health bar.
					var manager = obj.GetComponent<CombatManager>();
					if(manager == null)
						return;
					// Always shows the bar at once; the other two modes only show and hide it on
					// the manager's events.
					switch(healthBarDisplayType) {
						case HealthBarDisplayType.Always:
							ShowHealthBar(obj, context);
							break;
						case HealthBarDisplayType.WhenInCombat:
							// The handlers take the character from evt.source rather than obj, so
							// the bar follows whichever manager fired.
							subs.Add(manager.Subscribe("OnInCombat", (evt) => {
								ShowHealthBar(evt.source, context);
							}));
							subs.Add(manager.Subscribe("OnLeftCombat", (evt) => {
								HideHealthBar(evt.source, context);
							}));
							break;
						case HealthBarDisplayType.WhenThreatened:
							subs.Add(manager.Subscribe("OnThreatened", (evt) => {
								ShowHealthBar(evt.source, context);
							}));
							subs.Add(manager.Subscribe("OnThreatEnded", (evt) => {
								HideHealthBar(evt.source, context);
							}));
							break;
					}

					// Each text type is subscribed only when its prefab resolves, so a missing
					// prefab means that event is ignored rather than instantiating null.
					if(damagePrefab.GetValue(context) != null) {
						subs.Add(manager.Subscribe("OnHit", (evt) => {
							// OnHit carries the damage as a boxed float; any other payload type
							// makes this cast throw.
							ShowDamage(evt.source, (float)evt.data, context);
						}));
					}

					if(missPrefab.GetValue(context) != null) {
						subs.Add(manager.Subscribe("OnMiss", (evt) => {
							ShowMiss(evt.source, context);
						}));
					}

					if(healPrefab.GetValue(context) != null) {
						subs.Add(manager.Subscribe("OnHeal", (evt) => {
							ShowHeal(evt.source, (float)evt.data, context);
						}));
					}

					if(blockPrefab.GetValue(context) != null) {
						subs.Add(manager.Subscribe("OnBlock", (evt) => {
							ShowBlock(evt.source, context);
						}));
					}

					if(dodgePrefab.GetValue(context) != null) {
						subs.Add(manager.Subscribe("OnDodge", (evt) => {
							ShowDodge(evt.source, context);
						}));
					}

				}
			);
			return def;
		}

		/// <summary>
		/// Stop this action.
		/// </summary>
		public override bool Stop() {
			if(!IsRunning)
				return base.Stop();

			// Unsubscribe first so no handler can spawn a new bar after it is destroyed below.
			for(int i = 0; i < subs.Count; i++) {
				subs[i].Unsubscribe();
			}
			// Clearing the list ties it to one run; the next Run builds a new one.
			subs = null;
			// Every bar shown for any target is destroyed here.
			foreach(var bar in healthBars.Values) {
				if(bar != null)
					GameObject.Destroy(bar);
			}
			healthBars.Clear();
			healthBar = null;
			return base.Stop();
		}



		/// <summary>
		/// Show health bar.
		/// </summary>
		/// <param name="target">Target to show health bar on.</param>
		/// <param name="context">Context to show health bar in.</param>
		public void ShowHealthBar(GameObject target, CATContext context) {
			// A child context whose target is the character, so parent and the prefab value
			// resolve relative to it.
			context = new CATContext(context, target);
			var p = parent.First(context);
			Transform pp = null;
			// With no parent the instance is created at the scene root.
			if(p != null)
				pp = p.transform;
			// Each target keeps one bar; a bar shown earlier for the same target is destroyed.
			GameObject previous;
			if(healthBars.TryGetValue(target, out previous) && previous != null)
				GameObject.Destroy(previous);
			healthBar = GameObject.Instantiate<GameObject>(healthBarPrefab.GetValue(context), pp);
			healthBars[target] = healthBar;
			var binder = healthBar.GetComponent<DataBindBase>();
			// A binder on the root takes the context; otherwise each direct child's binder gets
			// it, and deeper descendants are not searched.
			if(binder != null) {
				binder.SetContext(context);
			}
			else {
				for(int i = 0; i < healthBar.transform.childCount; i++) {
					var c = healthBar.transform.GetChild(i);
					binder = c.GetComponent<DataBindBase>();
					if(binder != null)
						binder.SetContext(context);
				}
			}
		}

		/// <summary>
		/// Hide heal bar.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="context">Context.</param>
		public void HideHealthBar(GameObject target, CATContext context) {
			// Destroys the bar shown for the target the event came from.
			GameObject bar;
			if(healthBars.TryGetValue(target, out bar)) {
				healthBars.Remove(target);
				if(bar != null)
					GameObject.Destroy(bar);
			}
		}

		/// <summary>
		/// Show a block.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="context">Context.</param>
		public void ShowBlock(GameObject target, CATContext context) {
			context = new CATContext(context, target);
			var p = parent.First(context);
			Transform pp = null;
			if(p != null)
				pp = p.transform;
			var obj = GameObject.Instantiate<GameObject>(blockPrefab.GetValue(context), pp);
			var binder = obj.GetComponent<DataBindBase>();
			if(binder != null) {
				binder.SetContext(context);
			} else {
				for(int i = 0; i < obj.transform.childCount; i++) {
					var c = obj.transform.GetChild(i);
					binder = c.GetComponent<DataBindBase>();
					if(binder != null)
						binder.SetContext(context);
				}
			}
		}

		/// <summary>
		/// Show a dodge.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="context">Context.</param>
		public void ShowDodge(GameObject target, CATContext context) {
			context = new CATContext(context, target);
			var p = parent.First(context);
			Transform pp = null;
			if(p != null)
				pp = p.transform;
			var obj = GameObject.Instantiate<GameObject>(dodgePrefab.GetValue(context), pp);
			var binder = obj.GetComponent<DataBindBase>();
			if(binder != null) {
				binder.SetContext(context);
			} else {
				for(int i = 0; i < obj.transform.childCount; i++) {
					var c = obj.transform.GetChild(i);
					binder = c.GetComponent<DataBindBase>();
					if(binder != null)
						binder.SetContext(context);
				}
			}
		}

		/// <summary>
		/// Show a heal.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="amount">Damage amount.</param>
		/// <param name="context">Context.</param>
		public void ShowHeal(GameObject target, float amount, CATContext context) {
			context = new CATContext(context, target);
			// Exposed as "healing" so the prefab's bindings can display the amount.
			context.scope["healing"] = new FloatValue(amount);
			var p = parent.First(context);
			Transform pp = null;
			if(p != null)
				pp = p.transform;
			var obj = GameObject.Instantiate<GameObject>(healPrefab.GetValue(context), pp);
			var binder = obj.GetComponent<DataBindBase>();
			if(binder != null) {
				binder.SetContext(context);
			} else {
				for(int i = 0; i < obj.transform.childCount; i++) {
					var c = obj.transform.GetChild(i);
					binder = c.GetComponent<DataBindBase>();
					if(binder != null)
						binder.SetContext(context);
				}
			}
		}

		/// <summary>
		/// Show a damage.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="amount">Damage amount.</param>
		/// <param name="context">Context.</param>
		public void ShowDamage(GameObject target, float amount, CATContext context) {
			context = new CATContext(context, target);
			// Exposed as "damage" so the prefab's bindings can display the amount.
			context.scope["damage"] = new FloatValue(amount);
			var p = parent.First(context);
			Transform pp = null;
			if(p != null)
				pp = p.transform;
			var obj = GameObject.Instantiate<GameObject>(damagePrefab.GetValue(context), pp);
			var binder = obj.GetComponent<DataBindBase>();
			if(binder != null) {
				binder.SetContext(context);
			} else {
				for(int i = 0; i < obj.transform.childCount; i++) {
					var c = obj.transform.GetChild(i);
					binder = c.GetComponent<DataBindBase>();
					if(binder != null)
						binder.SetContext(context);
				}
			}
		}

		/// <summary>
		/// Show a miss.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="context">Context.</param>
		public void ShowMiss(GameObject target, CATContext context) {
			context = new CATContext(context, target);
			var p = parent.First(context);
			Transform pp = null;
			if(p != null)
				pp = p.transform;
			var obj = GameObject.Instantiate<GameObject>(missPrefab.GetValue(context), pp);
			var binder = obj.GetComponent<DataBindBase>();
			if(binder != null) {
				binder.SetContext(context);
			} else {
				for(int i = 0; i < obj.transform.childCount; i++) {
					var c = obj.transform.GetChild(i);
					binder = c.GetComponent<DataBindBase>();
					if(binder != null)
						binder.SetContext(context);
				}
			}
		}


		/// <summary>
		/// Validate this instance.
		/// </summary>
		public override List<ValidationResult> Validate() {
			// Every field is validated, including the optional text prefabs that Run skips when
			// empty.
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("parent"));
			results.AddRange(ValidateField("healthBarPrefab"));
			results.AddRange(ValidateField("damagePrefab"));
			results.AddRange(ValidateField("healPrefab"));
			results.AddRange(ValidateField("missPrefab"));
			results.AddRange(ValidateField("blockPrefab"));
			results.AddRange(ValidateField("dodgePrefab"));
			return results;
		}
	}
}
