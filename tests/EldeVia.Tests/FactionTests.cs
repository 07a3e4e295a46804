/*
 * Sets up a FactionService with three factions and FactionManager members kept in global storage.
 * It checks disposition lookups, enemy, friend and disposition conditions and triggers, and modify
 * and set actions that revert on Stop. It also checks disposition changes from combat and that
 * they survive a restart.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.Storage;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Factions;
using EldeVia.RPG.Stats;
using Xunit;

namespace EldeVia.Tests
{
	public class FactionTests
	{
		/// <summary>
		/// Dispositions come as alternating name and int pairs. An odd count throws
		/// IndexOutOfRange, and wrong types throw InvalidCast.
		/// </summary>
		static Faction Faction(string name, int attack, int kill, params object[] dispositions)
		{
			Faction faction = ScriptableObject.CreateInstance<Faction>();
			faction.name = name;
			faction.onAttackModifier.value = attack;
			faction.onKillModifier.value = kill;
			for (int i = 0; i < dispositions.Length; i += 2)
				faction.factionDispositions.Add(new FactionDisposition { name = (string)dispositions[i], disposition = (int)dispositions[i + 1] });
			return faction;
		}

		/// <summary>Knights and bandits hate each other; knights resent an attack by 10 and a kill by 30 more.</summary>
		static void Start()
		{
			Conductor conductor = Scene.Start(typeof(NameService), typeof(LocalStorageService), typeof(FactionService));
			conductor.GetComponentInChildren<FactionService>().factions.AddRange(new[]
			{
				Faction("Knights", -10, -30, "Bandits", -50),
				Faction("Bandits", 0, 0, "Knights", -40),
				Faction("Peasants", 0, 0),
			});
		}

		/// <summary>
		/// Each member uses its own name as its global storage key. The second test relies on this
		/// key to find the peasant's disposition again after a restart.
		/// </summary>
		static FactionManager Member(string name, string faction)
		{
			FactionManager member = new GameObject(name).AddComponent<FactionManager>();
			member.factionName = faction;
			member.storageLevel = StorageLevel.Global;
			member.storageKey = name;
			return member;
		}

		/// <summary>A peasant whose designer set it neutral towards the knights.</summary>
		static FactionManager Peasant()
		{
			FactionManager peasant = Member("Peasant", "Peasants");
			// A member-level entry gives the peasant 0 towards the knights, since the Peasants
			// faction lists nobody.
			peasant.factionDispositions.Add(new FactionDisposition { name = "Knights", disposition = 0 });
			return peasant;
		}

		[Fact]
		public void DispositionsAnswerAndActionsChangeThemUntilReverted()
		{
			Start();
			FactionManager knight = Member("Knight", "Knights");
			FactionManager bandit = Member("Bandit", "Bandits");
			FactionManager squire = Member("Squire", "Knights");
			StandIn.Step();
			FactionService service = Conductor.GetConductor().GetComponentInChildren<FactionService>();
			// The knight's view of the bandit comes from the Knights list (-50), and the reverse
			// from the Bandits list (-40).
			Assert.Equal(-50, service.GetDisposition(knight, bandit));
			Assert.Equal(-40, service.GetDisposition(bandit, knight));

			IsEnemyCondition enemy = new GameObject("Enemy").AddComponent<IsEnemyCondition>();
			enemy.target = new CATarget(CATargetType.Owner);
			enemy.enemy = new CATarget(CATargetType.Named, "Bandit");
			// -50 is at or below -20, so the knight counts the bandit as an enemy. The friend
			// check at 20 fails.
			enemy.threshhold.value = -20;
			Assert.True(InventoryTests.Check(enemy, knight.gameObject));
			IsFriendCondition friend = new GameObject("Friend").AddComponent<IsFriendCondition>();
			friend.target = new CATarget(CATargetType.Owner);
			friend.friend = new CATarget(CATargetType.Named, "Bandit");
			friend.threshhold.value = 20;
			Assert.False(InventoryTests.Check(friend, knight.gameObject));
			List<string> fired = new List<string>();
			IsEnemyTrigger enemyTrigger = new GameObject("Enemy trigger").AddComponent<IsEnemyTrigger>();
			enemyTrigger.target = new CATarget(CATargetType.Owner);
			enemyTrigger.enemy = new CATarget(CATargetType.Named, "Bandit");
			enemyTrigger.threshhold.value = -20;
			// The triggers watch the knight. By the expected list, only the enemy trigger reports
			// before any change.
			enemyTrigger.StartListening(new CATContext(knight.gameObject), (t, value, targets) => fired.Add("enemy " + value));
			IsFriendTrigger friendTrigger = new GameObject("Friend trigger").AddComponent<IsFriendTrigger>();
			friendTrigger.target = new CATarget(CATargetType.Owner);
			friendTrigger.friend = new CATarget(CATargetType.Named, "Bandit");
			friendTrigger.threshhold.value = 20;
			friendTrigger.StartListening(new CATContext(knight.gameObject), (t, value, targets) => fired.Add("friend " + value));
			FactionDispositionTrigger warm = new GameObject("Warm").AddComponent<FactionDispositionTrigger>();
			warm.target = new CATarget(CATargetType.Owner);
			warm.factionName.value = "Bandits";
			warm.disposition.value = 0;
			warm.comparison = ComparisonType.GreaterThan;
			warm.StartListening(new CATContext(knight.gameObject), (t, value, targets) => fired.Add("warm " + value));

			// a truce: the knight thinks better of the bandits while it lasts
			ModifyFactionAction truce = new GameObject("Truce").AddComponent<ModifyFactionAction>();
			truce.target = new CATarget(CATargetType.Owner);
			truce.factionName.value = "Bandits";
			truce.amount.value = 80;
			truce.revertOnStop = true;
			truce.Run(new CATContext(knight.gameObject));
			// The knight's own disposition becomes -50 + 80 = 30.
			Assert.Equal(30, knight.GetDisposition("Bandits"));
			FactionDispositionCondition liked = new GameObject("Liked").AddComponent<FactionDispositionCondition>();
			liked.target = new CATarget(CATargetType.Owner);
			liked.factionName.value = "Bandits";
			liked.disposition.value = 30;
			liked.comparison = ComparisonType.Equal;
			Assert.True(InventoryTests.Check(liked, knight.gameObject));
			// At 30 the bandit is no longer under the -20 enemy threshold.
			Assert.False(InventoryTests.Check(enemy, knight.gameObject)); // as the trigger, the condition asks the knight's view
			// revertOnStop undoes the +80 and brings the knight back to -50. The three triggers
			// report again.
			truce.Stop();
			Assert.Equal(-50, knight.GetDisposition("Bandits"));

			SetFactionAction pardon = new GameObject("Pardon").AddComponent<SetFactionAction>();
			pardon.target = new CATarget(CATargetType.Owner);
			pardon.factionName.value = "Bandits";
			pardon.disposition.value = 5;
			pardon.revertOnStop = true;
			// The pardon acts on the squire, whom no trigger watches, so it adds nothing to fired.
			pardon.Run(new CATContext(squire.gameObject));
			Assert.Equal(5, squire.GetDisposition("Bandits"));
			pardon.Stop();
			Assert.Equal(-50, squire.GetDisposition("Bandits"));
			// The truce gives enemy False, friend True and warm True (30 > 0), and its stop gives
			// enemy True, friend False and warm False.
			Assert.Equal(new[] { "enemy True", "enemy False", "friend True", "warm True", "enemy True", "friend False", "warm False" }, fired);
		}

		[Fact]
		public void AttackingAndKillingAKnightTurnsTheKnightsAgainstTheAttackerAndThatIsKept()
		{
			Start();
			FactionManager knight = Member("Knight", "Knights");
			CombatManager combat = knight.gameObject.AddComponent<CombatManager>();
			combat.damageApplicationStack = Scene.Child<DamageApplicationStack>(knight.gameObject, "Damage");
			FuelStat health = Scene.Child<FuelStat>(knight.gameObject, "Health");
			health.value = 10f;
			health.maxValue = new FloatValue(10f);
			knight.gameObject.AddComponent<ValueHolder>();
			FactionManager peasant = Peasant();
			StandIn.Step();

			// The peasant is passed as the attacker. The Knights' attack modifier of -10 moves the
			// peasant's 0 to -10.
			combat.ApplyDamage(new CATContext(knight.gameObject), peasant.gameObject, 3f, "Blunt", false, false, false, false, 0);
			StandIn.Step();
			Assert.Equal(-10, peasant.GetDisposition("Knights"));
			// 30 damage exceeds the remaining 7 health, and the kill modifier adds -30: -10 - 30 =
			// -40.
			combat.ApplyDamage(new CATContext(knight.gameObject), peasant.gameObject, 30f, "Blunt", false, false, false, false, 0);
			StandIn.Step();
			Assert.False(combat.IsAlive);
			Assert.Equal(-40, peasant.GetDisposition("Knights"));
			StandIn.RunSeconds(1f);

			InventoryTests.Restart(Start);
			peasant = Peasant();
			StandIn.Step();
			// The rebuilt peasant has the same storage key, so it reads the stored -40 instead of
			// its designed 0.
			Assert.Equal(-40, peasant.GetDisposition("Knights"));
		}
	}
}
