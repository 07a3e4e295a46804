using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.Player;
using EldeVia.Storage;
using EldeVia.AssetBundles;
using EldeVia.RPG.Abilities;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Stats;
using Xunit;

namespace EldeVia.Tests
{
	public class AbilityTests
	{
		/// <summary>
		/// Adds the services in this order and runs until the conductor reports it has started,
		/// failing the test if that takes longer than the limit of 10. keepData is handed to
		/// Scene.NewConductor; the saving test passes true so that a second run reads back what the
		/// first one stored.
		/// </summary>
		internal static AbilityService Start(bool keepData = false)
		{
			Conductor conductor = Scene.NewConductor(keepData);
			Scene.AddService<NameService>(conductor);
			Scene.AddService<LocalStorageService>(conductor);
			Scene.AddService<PlayerService>(conductor);
			Scene.AddService<CombatService>(conductor);
			AbilityService service = Scene.AddService<AbilityService>(conductor);
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return service;
		}

		/// <summary>
		/// An ability prefab as the designer saves it: warmup, release with one instant effect group
		/// that damages its targets, and cooldown; range 0..5, costing Mana.
		/// </summary>
		internal static Ability Bolt(AbilityService service, string name, float damage, float mana, float warmup = 0.5f, float cooldown = 1f)
		{
			// Stage durations come from the warmup and cooldown arguments, which default to 0.5 s
			// and 1 s; most later tests pass 0 for both so that only the release matters to their
			// timing.
			GameObject prefab = StandIn.NewPrefab(name);
			Ability ability = prefab.AddComponent<Ability>();
			ability.minRange = new FloatValue(0f);
			ability.maxRange = new FloatValue(5);
			// The fuel is named Mana to match the key under which Caster stores the FuelStat. The
			// checks below show the cost taken as given: a cost of 4 takes 10 mana down to 6.
			ability.fuelCosts.Add(new FuelCost { fuelName = new StringValue("Mana"), cost = new FloatValue(mana), operations = new List<FloatOperation>() });
			Scene.Child<WarmupStage>(prefab, "WarmupStage").duration = new FloatValue(warmup);
			ReleaseStage release = Scene.Child<ReleaseStage>(prefab, "ReleaseStage");
			Scene.Child<CooldownStage>(prefab, "CooldownStage").duration = new FloatValue(cooldown);
			EffectGroup effect = Scene.Child<EffectGroup>(release.gameObject, "Effect");
			DamageAction burn = Scene.Child<DamageAction>(effect.gameObject, "Burn");
			// Equal minimum and maximum make every hit deal exactly the given damage, and canMiss
			// false stops it missing, so the health checks are plain sums: 20 less 6 is 14.
			burn.minDamageAmount = burn.maxDamageAmount = new FloatValue(damage);
			burn.canMiss = new BoolValue(false);
			service.abilities.Add(ability);
			return ability;
		}

		/// <summary>A caster with Mana, whose manager holds the named abilities (found through the AbilityService).</summary>
		internal static AbilityManager Caster(string name, float mana, params string[] abilities)
		{
			// The second argument is the fighter's starting health, as the wolf's 20 shows in the
			// checks below.
			CombatManager fighter = CombatTests.Fighter(name, 50);
			FuelStat fuel = Scene.Child<FuelStat>(fighter.gameObject, "Mana");
			fuel.value = mana;
			fuel.maxValue = new FloatValue(mana);
			// Held under Mana in the fighter's ValueHolder, this stat is what the abilities' Mana
			// cost draws from and what the Mana helper reads back.
			fighter.GetComponent<ValueHolder>()["Mana"] = fuel;
			AbilityManager manager = fighter.gameObject.AddComponent<AbilityManager>();
			// A one second global cooldown; the first test relies on it to refuse a second ability
			// right after the first.
			manager.globalCooldown = new FloatValue(1);
			foreach (string ability in abilities)
				manager.abilityNames.Add(new BundledItemReference { assetName = ability });
			return manager;
		}

		static float Mana(Component caster)
		{
			// Reads the current mana by the same key Caster used; the cast throws if that entry is
			// not a FuelStat.
			return ((FuelStat)caster.GetComponent<ValueHolder>()["Mana"]).value;
		}

		/// <summary>The caster's CastAbilityAction of its ability at the named target.</summary>
		static CastAbilityAction Cast(AbilityManager caster, string ability, string target)
		{
			// Each call adds a new action under the caster; the first test keeps the one returned
			// for Firebolt at the wolf and runs it again instead of making another.
			CastAbilityAction cast = Scene.Child<CastAbilityAction>(caster.gameObject, "Cast " + ability);
			cast.caster = new CATarget(CATargetType.Owner);
			cast.target = new CATarget(CATargetType.Named, target);
			// This Local target named ability resolves only through the context scope, which Run
			// fills.
			cast.ability = new CATarget(CATargetType.Local) { referenceName = "ability" };
			return cast;
		}

		static Deferred Run(CastAbilityAction cast, AbilityManager caster, string ability)
		{
			CATContext context = new CATContext(caster.gameObject);
			// Puts the ability's game object in scope under the name the Local target looks up; if
			// the manager has not loaded the ability yet, GetAbility gives null and this line
			// throws.
			context.scope["ability"] = new GameObjectValue(caster.GetAbility(ability).gameObject);
			return cast.Run(context);
		}

		[Fact]
		public void AnAbilityWarmsUpReleasesAndCoolsDownSpendingFuelAndIsRefusedWhenItCannotBeCast()
		{
			AbilityService service = Start();
			Bolt(service, "Firebolt", 6, 4);
			Bolt(service, "Frostbolt", 1, 1);
			AbilityManager hero = Caster("Hero", 10, "Firebolt", "Frostbolt");
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			// At x 3 the wolf lies inside the 0 to 5 range; the far wolf at x 30 lies outside it,
			// which the out-of-range cast below relies on.
			wolf.transform.position = new Vector3(3, 0, 0);
			CombatTests.Fighter("Far wolf", 20).transform.position = new Vector3(30, 0, 0);
			List<string> log = new List<string>();
			foreach (string evt in new[] { "OnCast", "OnCastFailed", "GlobalCooldownStarted", "GlobalCooldownFinished" })
			{
				string e = evt;
				// Each handler records its own event name, so the log shows the order in which the
				// manager raised the events.
				hero.Subscribe(e, x => log.Add(e));
			}
			// The watcher listens for failed casts by Hero; its state goes from Waiting to Seen
			// once one is reported.
			StateMachine watcher = QuestTests.Watcher<FailedCastTrigger>(t => t.target = new CATarget(CATargetType.Named, "Hero"));
			// Three frames let the components start and the manager pick up its listed abilities
			// before GetAbility is asked.
			StandIn.RunFrames(3);
			Ability bolt = hero.GetAbility("Firebolt");
			Assert.NotNull(bolt);
			CastAbilityAction cast = Cast(hero, "Firebolt", "Wolf");

			// Timeline with a 0.5 s warmup and 10 mana: at 0.3 s nothing has changed; by 0.7 s the
			// release has taken 4 mana (10 to 6) and 6 health (20 to 14); by 2.9 s the cast's
			// Deferred is called and the global cooldown has finished.
			Deferred casting = Run(cast, hero, "Firebolt");
			StandIn.RunSeconds(0.3f);
			// Still warming up: nothing spent, nothing hit.
			Assert.Equal(10f, Mana(hero));
			Assert.Equal(20f, CombatTests.Health(wolf));
			StandIn.RunSeconds(0.4f);
			Assert.Equal(6f, Mana(hero));
			Assert.Equal(14f, CombatTests.Health(wolf));
			// Cooling down, then the global cooldown: no other cast now.
			Assert.False((bool)bolt.CanCast(new CATContext(hero.gameObject, new List<GameObject> { wolf.gameObject })).result);
			StandIn.RunSeconds(1.2f);
			Assert.Equal(new[] { "OnCast", "GlobalCooldownStarted" }, log);
			// A cast under the global cooldown is refused and reported.
			Run(Cast(hero, "Frostbolt", "Wolf"), hero, "Frostbolt");
			// The refusal is recorded at once: LastFailure is read without running a frame.
			Assert.Equal(CastFailureType.AlreadyCasting, hero.GetAbility("Frostbolt").LastFailure);
			CATContext atWolf = new CATContext(hero.gameObject, new List<GameObject> { wolf.gameObject });
			Assert.False((bool)hero.GetAbility("Frostbolt").CanCast(atWolf).result);
			StandIn.RunSeconds(1f);
			Assert.True(casting.called);
			Assert.True((bool)hero.GetAbility("Frostbolt").CanCast(atWolf).result);
			// The Frostbolt refusal lands between the start and the end of the global cooldown.
			Assert.Equal(new[] { "OnCast", "GlobalCooldownStarted", "OnCastFailed", "GlobalCooldownFinished" }, log);

			// Out of range: no targets.
			Run(Cast(hero, "Firebolt", "Far wolf"), hero, "Firebolt");
			StandIn.RunSeconds(0.1f);
			Assert.Equal(CastFailureType.NoTargets, bolt.LastFailure);
			Assert.Equal("OnCastFailed", log[log.Count - 1]);
			Assert.Equal("Seen", watcher.CurrentStateName);
			// A cast that finds no targets spends no fuel, so the mana stays at 6.
			Assert.Equal(6f, Mana(hero));

			// One more bolt leaves 2 mana, too little for a third.
			Run(cast, hero, "Firebolt");
			// Three seconds are more than the 0.5 s warmup, 1 s cooldown and 1 s global cooldown
			// together, so fuel alone decides the next cast: 6 less 4 leaves 2.
			StandIn.RunSeconds(3f);
			Assert.Equal(2f, Mana(hero));
			Run(cast, hero, "Firebolt");
			StandIn.RunSeconds(0.1f);
			// With 2 mana against a cost of 4 the cast is refused, so only the second hit counts:
			// 14 less 6 is 8.
			Assert.Equal(CastFailureType.InsufficientFuel, bolt.LastFailure);
			Assert.Equal(8f, CombatTests.Health(wolf));
		}

		/// <summary>
		/// The generic constraint does not expose target or abilityName, so both are found by
		/// reflection on T. abilityName must already hold a StringValue, because its value is
		/// changed in place.
		/// </summary>
		static T Do<T>(AbilityManager hero, string ability) where T : CATRevertOnStopAction
		{
			T action = Scene.Child<T>(hero.gameObject, typeof(T).Name);
			typeof(T).GetField("target").SetValue(action, new CATarget(CATargetType.Owner));
			((StringValue)typeof(T).GetField("abilityName").GetValue(action)).value = ability;
			// With revertOnStop set, Stop undoes the action; the saving test uses this to bring
			// back a removed ability and to take back a granted one.
			action.revertOnStop = true;
			action.Run(new CATContext(hero.gameObject));
			// Three frames let the grant or removal take effect before the caller asks GetAbility.
			StandIn.RunFrames(3);
			return action;
		}

		[Fact]
		public void GrantedAbilitiesAreSavedRemovedWithRevertAndCastFromTheirButton()
		{
			AbilityService service = Start();
			// Warmup and cooldown of 0, so a click's damage shows within the 0.3 s waits below.
			Bolt(service, "Firebolt", 6, 4, 0, 0);
			AbilityManager hero = Caster("Hero", 10);
			// Global storage under this key is what the second run, started with keepData, reads
			// back.
			hero.storageLevel = StorageLevel.Global;
			hero.storageKey = "hero abilities";
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			wolf.transform.position = new Vector3(3, 0, 0);
			StandIn.RunFrames(3);

			GrantAbilityAction grant = Do<GrantAbilityAction>(hero, "Firebolt");
			Ability bolt = hero.GetAbility("Firebolt");
			Assert.NotNull(bolt);

			// The button casts the ability at the wolf, and is not usable while it is cast.
			ValueHolder.Globals["bolt"] = new GameObjectValue(bolt.gameObject);
			// The data bind drives this Button's interactable flag, and the checks below read that
			// flag and invoke its onClick.
			GameObject buttonGo = new GameObject("Bolt button", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
			UIAbilityButtonDataBind button = buttonGo.AddComponent<UIAbilityButtonDataBind>();
			button.caster = new CATarget(CATargetType.Owner);
			// The ability comes from the global value set just above.
			button.ability = new CATarget(CATargetType.Global) { referenceName = "bolt" };
			button.target = new CATarget(CATargetType.Named, "Wolf");
			StandIn.Step();
			// The Owner caster resolves to the hero, who owns this context.
			button.SetContext(new CATContext(hero.gameObject));
			StandIn.RunSeconds(0.2f);
			// Bound again, only the new bind polls: the button stays usable.
			for (int frame = 0; frame < 20; frame++)
			{
				// Twenty steps of 0.05 s give one second of checks.
				StandIn.Step(0.05f);
				Assert.True(buttonGo.GetComponent<UnityEngine.UI.Button>().interactable);
			}
			// Invoking onClick directly skips OnPointerClick, so Button's own isActiveAndEnabled
			// and interactable checks are not applied on this path.
			buttonGo.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StandIn.RunSeconds(0.3f);
			// 20 less 6 is 14. The button is off during the cast and usable again 1.5 s later.
			Assert.Equal(14f, CombatTests.Health(wolf));
			Assert.False(buttonGo.GetComponent<UnityEngine.UI.Button>().interactable);
			StandIn.RunSeconds(1.5f);
			Assert.True(buttonGo.GetComponent<UnityEngine.UI.Button>().interactable);
			// Its casters a totem with no ability manager and the hero: the click still casts the hero's bolt.
			button.caster = new CATarget(CATargetType.Targeted);
			// The first targeted object has no AbilityManager, so the expected 8 (14 less 6) shows
			// the click reached the hero's bolt.
			button.SetContext(new CATContext(hero.gameObject, new List<GameObject> { new GameObject("Totem"), hero.gameObject }));
			buttonGo.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StandIn.RunSeconds(0.3f);
			Assert.Equal(8f, CombatTests.Health(wolf));

			// Saved: a new run of the game loads the hero's abilities.
			StandIn.RunSeconds(1f);
			// A fresh conductor keeping the stored data. Both bolts are registered, but only
			// Firebolt was granted and saved, hence the single ability.
			service = Start(keepData: true);
			Bolt(service, "Firebolt", 6, 4, 0, 0);
			Bolt(service, "Icebolt", 6, 4, 0, 0);
			hero = Caster("Hero", 10);
			hero.storageLevel = StorageLevel.Global;
			hero.storageKey = "hero abilities";
			StandIn.RunFrames(5);
			Assert.NotNull(hero.GetAbility("Firebolt"));
			Assert.Single(hero.Abilities);

			// Stop on a reverting removal gives Firebolt back; Stop on a reverting grant takes
			// Icebolt away and leaves Firebolt.
			RemoveAbilityAction remove = Do<RemoveAbilityAction>(hero, "Firebolt");
			Assert.Null(hero.GetAbility("Firebolt"));
			remove.Stop();
			StandIn.RunFrames(3);
			Assert.NotNull(hero.GetAbility("Firebolt"));
			GrantAbilityAction ice = Do<GrantAbilityAction>(hero, "Icebolt");
			Assert.NotNull(hero.GetAbility("Icebolt"));
			ice.Stop();
			StandIn.RunFrames(3);
			Assert.Null(hero.GetAbility("Icebolt"));
			Assert.NotNull(hero.GetAbility("Firebolt"));
		}

		[Fact]
		public void APassiveAbilityIsCastWhenGranted()
		{
			AbilityService service = Start();
			Ability thorns = Bolt(service, "Thorns", 5, 0, 0, 0);
			// No cast action is used for this ability; its effect's targets come from the
			// SetAbilityTargetsCondition aimed at the wolf.
			thorns.abilityType = AbilityType.Passive;
			Scene.Child<SetAbilityTargetsCondition>(thorns.transform.Find("ReleaseStage/Effect").gameObject, "Wolf").target = new CATarget(CATargetType.Named, "Wolf");
			AbilityManager hero = Caster("Hero", 10);
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			wolf.transform.position = new Vector3(3, 0, 0);
			StandIn.RunFrames(3);
			Do<GrantAbilityAction>(hero, "Thorns");
			StandIn.RunSeconds(1.5f);
			// One hit of 5 damage: 20 to 15.
			Assert.Equal(15f, CombatTests.Health(wolf));
			// Listed on a caster that saves nothing, it is cast as the caster starts.
			Caster("Druid", 10, "Thorns");
			StandIn.RunSeconds(1.5f);
			// The Druid's Thorns hits once more: 15 to 10.
			Assert.Equal(10f, CombatTests.Health(wolf));
		}

		[Fact]
		public void AnAbilityCancelledWhileCoolingDownEndsWithoutAnError()
		{
			AbilityService service = Start();
			Bolt(service, "Firebolt", 6, 4, 0, 1);
			AbilityManager hero = Caster("Hero", 10, "Firebolt");
			CombatTests.Fighter("Wolf", 20).transform.position = new Vector3(3, 0, 0);
			List<string> errors = new List<string>();
			// Only Exception-level entries are gathered, so the check fails if cancelling leads to
			// an exception.
			System.Action<string, string, LogType> onLog = (message, trace, type) => { if (type == LogType.Exception) errors.Add(message); };
			Debug.logged += onLog;
			StandIn.RunFrames(3);
			Run(Cast(hero, "Firebolt", "Wolf"), hero, "Firebolt");
			StandIn.RunSeconds(0.3f);
			// With no warmup, the ability is 0.3 s into its 1 s cooldown when it is cancelled.
			hero.GetAbility("Firebolt").Cancel();
			StandIn.RunSeconds(2.5f);
			// Unsubscribing before the assert stops the static Debug.logged handler from
			// collecting messages from other tests.
			Debug.logged -= onLog;
			Assert.Empty(errors);
		}

		[Fact]
		public void ATimedEffectGroupPicksItsTargetsAndEndsAfterItsDuration()
		{
			AbilityService service = Start();
			Ability frost = Bolt(service, "Frost", 0, 0, 0, 0);
			EffectGroup freeze = frost.transform.Find("ReleaseStage/Effect").GetComponent<EffectGroup>();
			freeze.durationType = EffectGroupDurationType.Duration;
			freeze.duration = new FloatValue(2);
			Scene.Child<SetAbilityTargetsCondition>(freeze.gameObject, "The wolf").target = new CATarget(CATargetType.Named, "Wolf");
			// Freeze sends Frozen to the targeted wolf; Thaw, as a Stop action, sends Free, which
			// is how the group's end shows on the wolf.
			ConditionTriggerTests.Send(freeze.gameObject, "Freeze", CATargetType.Targeted, "Frozen");
			ConditionTriggerTests.Send(freeze.gameObject, "Thaw", CATargetType.Targeted, "Free").actionTypes = CATActionType.Stop;
			AbilityManager hero = Caster("Hero", 10, "Frost");
			StateMachine wolf = ConditionTriggerTests.Machine("Wolf", "Free", "Frozen");
			StandIn.RunFrames(3);

			// Cast straight through the manager with an empty target list; the group's condition
			// picks the wolf.
			hero.Cast(new CATContext(hero.gameObject), hero.GetAbility("Frost"), new List<GameObject>());
			// At 1 s the 2 s group is still running; at 2.5 s it is over.
			StandIn.RunSeconds(1f);
			Assert.Equal("Frozen", wolf.CurrentStateName);
			StandIn.RunSeconds(1.5f);
			Assert.Equal("Free", wolf.CurrentStateName);
		}

		[Fact]
		public void AnAbilityCastWithAnItemThatMissesFiresTheItemsMissedTriggerButADodgeDoesNot()
		{
			AbilityService service = Start();
			Ability slash = Bolt(service, "Slash", 5, 0, 0, 0);
			// The ability uses the item in the Hand slot (the Sword added below), and its damage
			// may now miss.
			slash.useItemInEquipSlotNamed.value = "Hand";
			slash.GetComponentInChildren<DamageAction>(true).canMiss = new BoolValue(true);
			AbilityManager hero = Caster("Hero", 10, "Slash");
			Scene.Child<InventoryItem>(Scene.Child<EquipSlot>(hero.gameObject, "Hand").gameObject, "Sword");
			hero.gameObject.AddComponent<InventoryManager>();
			// The ghost has a dodge of 1; the first check below expects the hero's hit to be
			// dodged.
			CombatManager ghost = CombatTests.Fighter("Ghost", 20, dodge: 1);
			ghost.transform.position = new Vector3(3, 0, 0);
			StateMachine missed = QuestTests.Watcher<AbilityMissedWithItemTrigger>(t => t.target = new CATarget(CATargetType.Named, "Sword"));
			StandIn.RunFrames(3);
			CastAbilityAction cast = Cast(hero, "Slash", "Ghost");

			// The hero's sure hit is dodged by the ghost: that is no miss.
			Run(cast, hero, "Slash");
			StandIn.RunSeconds(1.5f);
			// A dodge leaves the watcher waiting on the sword's missed trigger.
			Assert.Equal("Waiting", missed.CurrentStateName);

			// With no accuracy the sword misses.
			hero.transform.Find("Accuracy").GetComponent<BaseStat>().value = new FloatValue(0f);
			Run(cast, hero, "Slash");
			StandIn.RunSeconds(1.5f);
			Assert.Equal("Seen", missed.CurrentStateName);
			Assert.Equal(20f, CombatTests.Health(ghost));
		}
	}
}
