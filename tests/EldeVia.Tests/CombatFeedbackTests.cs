/*
 * Checks the combat text and health bars that CombatTextBehavior spawns under characters, and a
 * target panel that follows the current combat target of a character. Text builds each prefab,
 * optionally with a Text child whose float binding reads a named value from the owner or from the
 * local scope. Shown and Count then look for the spawned clones, which Unity names with a
 * "(Clone)" suffix, among a character's direct children. Fights are run through CombatTests
 * helpers, with frames or seconds stepped between hits so the spawned text and the leave-combat
 * timers can act.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Combat;
using Xunit;

namespace EldeVia.Tests
{
	public class CombatFeedbackTests
	{
		/// <summary>A UI prefab whose text shows a float value: from the scope (Local) or the owner.</summary>
		static GameObject Text(string name, CATargetType from = CATargetType.None, string value = null)
		{
			GameObject prefab = StandIn.NewPrefab(name);
			// Without a value the prefab has no Text child, so Shown gives null for it and tests
			// count its clones instead.
			if (value != null)
			{
				GameObject text = new GameObject("Text", typeof(RectTransform), typeof(Text));
				text.transform.SetParent(prefab.transform, false);
				UIFloatTextDataBind bind = text.AddComponent<UIFloatTextDataBind>();
				bind.bindTo = new CATarget(CATargetType.Owner);
				bind.value = ValueTests.Named<FloatValue>(from, value);
			}
			return prefab;
		}

		static string Shown(Transform under, string name)
		{
			// Reads only the first clone found under that name, and only a direct child of under.
			Transform shown = under.Find(name + "(Clone)/Text");
			return shown == null ? null : shown.GetComponent<Text>().text;
		}

		static int Count(Transform under, string name)
		{
			// Counts direct children only; clones nested deeper are not counted.
			int n = 0;
			foreach (Transform child in under)
				if (child.name == name + "(Clone)")
					n++;
			return n;
		}

		[Fact]
		public void CombatTextShowsEachEventOnTheCharacterAndTheBarWhileInCombat()
		{
			CombatTests.Start();
			CombatManager hero = CombatTests.Fighter("Hero", 50);
			CombatManager clumsy = CombatTests.Fighter("Clumsy", 50, accuracy: 0);
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			// The wolf leaves combat one second after it was last in a fight, which the 2.5
			// seconds run at the end outlast.
			wolf.leaveCombatAfter = new FloatValue(1);
			CombatTextBehavior text = Scene.Child<CombatTextBehavior>(wolf.gameObject, "Combat text");
			text.target = new CATarget(CATargetType.Owner);
			text.parent = new CATarget(CATargetType.Owner);
			text.healthBarDisplayType = HealthBarDisplayType.WhenInCombat;
			// The bar reads the owner's Health, while damage and heal text read damage and healing
			// from the local scope.
			text.healthBarPrefab.value = Text("Bar", CATargetType.Owner, "Health");
			text.damagePrefab.value = Text("Damage", CATargetType.Local, "damage");
			text.healPrefab.value = Text("Heal", CATargetType.Local, "healing");
			text.missPrefab.value = Text("Miss");
			text.blockPrefab.value = Text("Block");
			text.dodgePrefab.value = Text("Dodge");
			HealAction heal = Scene.Child<HealAction>(hero.gameObject, "Heal");
			heal.target = new CATarget(CATargetType.Named, "Wolf");
			heal.minHealAmount = heal.maxHealAmount = new FloatValue(3);
			// Frames run first so the fighters are started before the text behavior begins.
			StandIn.RunFrames(3);
			text.Run(new CATContext(wolf.gameObject));

			// The wolf starts at 20: the hit of 8 leaves 12, the heal of 3 brings it to 15, and
			// the clumsy fighter's accuracy of 0 gives one Miss.
			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 8), hero);
			CombatTests.Run(heal, hero);
			CombatTests.Run(CombatTests.Attack(clumsy, "Wolf", 8), clumsy);
			StandIn.RunFrames(3);
			// "n0" output depends on the culture, so the expected text is formatted the same way.
			Assert.Equal(8f.ToString("n0"), Shown(wolf.transform, "Damage"));
			Assert.Equal(3f.ToString("n0"), Shown(wolf.transform, "Heal"));
			Assert.Equal(1, Count(wolf.transform, "Miss"));
			// Find reaches the wolf's Dodge stat, not a "Dodge(Clone)" text. Dodge goes back to 0
			// before Block is set, so the first hit is dodged and the second blocked.
			wolf.transform.Find("Dodge").GetComponent<EldeVia.RPG.Stats.BaseStat>().value = new FloatValue(1);
			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 8), hero);
			wolf.transform.Find("Dodge").GetComponent<EldeVia.RPG.Stats.BaseStat>().value = new FloatValue(0f);
			wolf.transform.Find("Block").GetComponent<EldeVia.RPG.Stats.BaseStat>().value = new FloatValue(1);
			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 8), hero);
			StandIn.RunFrames(3);
			Assert.Equal(new[] { 1, 1 }, new[] { Count(wolf.transform, "Dodge"), Count(wolf.transform, "Block") });
			// Still 15, so neither the dodged nor the blocked hit took any health.
			Assert.Equal(15f.ToString("n0"), Shown(wolf.transform, "Bar"));

			StandIn.RunSeconds(2.5f);
			// 2.5 seconds outlast leaveCombatAfter of 1, so the wolf leaves combat and its bar is
			// removed.
			Assert.Equal(0, Count(wolf.transform, "Bar"));
		}

		[Fact]
		public void EachCharacterKeepsItsOwnBarUntilItLeavesCombatOrTheTextStops()
		{
			CombatTests.Start();
			CombatManager hero = CombatTests.Fighter("Hero", 50);
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			wolf.leaveCombatAfter = new FloatValue(1);
			CombatManager bear = CombatTests.Fighter("Bear", 40);
			bear.leaveCombatAfter = new FloatValue(5);
			GameObject hud = new GameObject("Hud");
			CombatTextBehavior text = Scene.Child<CombatTextBehavior>(hud, "Combat text");
			text.target = new CATarget(CATargetType.Targeted);
			text.parent = new CATarget(CATargetType.Owner);
			text.healthBarDisplayType = HealthBarDisplayType.WhenInCombat;
			text.healthBarPrefab.value = Text("Bar");
			StandIn.RunFrames(3);
			// Both the wolf and the bear are targeted, so each gets a bar of its own.
			text.Run(new CATContext(hud, new List<GameObject> { wolf.gameObject, bear.gameObject }));

			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 5), hero);
			StandIn.RunSeconds(0.5f);
			CombatTests.Run(CombatTests.Attack(hero, "Bear", 5), hero);
			StandIn.RunSeconds(1f);
			// The wolf was hit at 0 and the bear at 0.5. By 1.5 seconds the wolf's 1-second timer
			// has run out, but the bear's 5 seconds have not.
			Assert.Equal(new[] { 0, 1 }, new[] { Count(wolf.transform, "Bar"), Count(bear.transform, "Bar") });
			// The wolf is hit again so both are in combat when Stop is called; afterwards neither
			// keeps a bar.
			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 5), hero);
			StandIn.RunFrames(3);
			text.Stop();
			StandIn.RunFrames(3);
			Assert.Equal(new[] { 0, 0 }, new[] { Count(wolf.transform, "Bar"), Count(bear.transform, "Bar") });
		}

		[Fact]
		public void ATargetPanelShowsTheCombatTargetAndFollowsItsChanges()
		{
			CombatTests.Start();
			CombatManager hero = CombatTests.Fighter("Hero", 50);
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			CombatManager bear = CombatTests.Fighter("Bear", 40);
			GameObject panel = new GameObject("Target panel", typeof(RectTransform));
			CombatTargetDataBind bind = panel.AddComponent<CombatTargetDataBind>();
			bind.bindTo = new CATarget(CATargetType.Named, "Hero");
			GameObject health = new GameObject("Text", typeof(RectTransform), typeof(Text));
			health.transform.SetParent(panel.transform, false);
			UIFloatTextDataBind healthText = health.AddComponent<UIFloatTextDataBind>();
			healthText.bindTo = new CATarget(CATargetType.Owner);
			healthText.value = ValueTests.Named<FloatValue>(CATargetType.Owner, "Health");
			StandIn.RunFrames(3);

			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 5), hero);
			hero.SetTarget(new CATContext(hero.gameObject), wolf.gameObject);
			bind.SetContext(new CATContext(panel));
			StandIn.RunFrames(3);
			// The wolf's 20 less the hit of 5.
			Assert.Equal(15f.ToString("n0"), health.GetComponent<Text>().text);

			// No new SetContext here: the panel follows the hero's new target by itself and shows
			// the bear's untouched 40.
			hero.SetTarget(new CATContext(hero.gameObject), bear.gameObject);
			StandIn.RunFrames(3);
			Assert.Equal(40f.ToString("n0"), health.GetComponent<Text>().text);
		}
	}
}
