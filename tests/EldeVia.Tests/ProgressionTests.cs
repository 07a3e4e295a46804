/*
 * Tests ProgressionManager: levels from experience tables, the actions a level runs and undoes,
 * triggers and conditions on level, experience and skill points, skill-tree purchases, saved
 * progress surviving a restart, character titles and per-level stats. Start brings up storage, a
 * single-player service and ProgressionService, and Player builds a tagged player with a
 * three-level table. Adventurer uses the real PlayerService, whose character definition holds the
 * table that a Spawned manager without one is expected to use. Run and Check build a context owned
 * by the manager, with optional targets, and Run steps a frame after the action.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.Player;
using EldeVia.Storage;
using EldeVia.RPG.Progression;
using Xunit;

namespace EldeVia.Tests
{
	public class ProgressionTests
	{
		static void Start()
		{
			// OnePlayer stands in for the player service here; Adventurer builds its conductor
			// with PlayerService instead.
			Scene.Start(typeof(NameService), typeof(LocalStorageService), typeof(OnePlayer), typeof(ProgressionService));
		}

		/// <summary>An ActionList asset that sets the player's status.</summary>
		static ActionList Status(string status)
		{
			// The action list writes the player's "status" value, which Status(ProgressionManager)
			// reads back, so each test can see which level's actions ran last.
			ActionList list = StandIn.NewPrefab("Set " + status).AddComponent<ActionList>();
			InventoryTests.SetStatus(list.gameObject, "Player", status);
			return list;
		}

		static TableLevel Level(int experience, ActionList actions = null, ActionList removeActions = null)
		{
			// Each level gets its own empty LocalizedValue title; actions and removeActions may
			// stay null.
			return new TableLevel { experienceRequired = experience, title = new LocalizedValue(), actions = actions, removeActions = removeActions };
		}

		/// <summary>The player (found through the Player target): levels at 0, 100 and 250 experience, saved per character.</summary>
		static ProgressionManager Player()
		{
			GameObject player = new GameObject("Player");
			player.tag = "Player";
			ExperienceTable table = ScriptableObject.CreateInstance<ExperienceTable>();
			table.levels.Add(Level(0));
			// Level 2 runs "level 2" when reached and "back to level 1" when lost. Levels 1 and 3
			// run nothing.
			table.levels.Add(Level(100, Status("level 2"), Status("back to level 1")));
			table.levels.Add(Level(250));
			InventoryTests.Holder(player);
			ProgressionManager progression = player.AddComponent<ProgressionManager>();
			progression.table = table;
			// Stored per character under "progress"; the restart test expects level, points and
			// skills to come back from it.
			progression.storageLevel = StorageLevel.Character;
			progression.storageKey = "progress";
			return progression;
		}

		/// <summary>A table whose levels come every step of experience, with these titles.</summary>
		static ExperienceTable Table(int step, params string[] titles)
		{
			ExperienceTable table = ScriptableObject.CreateInstance<ExperienceTable>();
			// Level i needs step × i experience. For example, Table(100, "Novice", "Apprentice",
			// "Journeyman") gives 0, 100 and 200.
			for (int i = 0; i < titles.Length; i++)
				table.levels.Add(new TableLevel { experienceRequired = step * i, title = new LocalizedValue(titles[i]) });
			return table;
		}

		/// <summary>The services with the real PlayerService, character "Hero" selected, whose definition holds the player's table.</summary>
		static Character Adventurer()
		{
			Conductor conductor = Scene.NewConductor();
			Scene.AddService<LocalStorageService>(conductor);
			Scene.AddService<ProgressionService>(conductor);
			PlayerService players = Scene.AddService<PlayerService>(conductor);
			players.account.username = "ann";
			players.character.name = "Hero";
			players.characterDefinition.properties.Add(Table(100, "Novice", "Apprentice", "Journeyman"));
			// The conductor must report Started within 10 frames, or the test fails here.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return players.character;
		}

		/// <summary>An NPC with its own table, a level every 50 experience, saved globally.</summary>
		static ProgressionManager Mentor()
		{
			ProgressionManager mentor = new GameObject("Mentor").AddComponent<ProgressionManager>();
			// Levels at 0 and 50, so 50 experience puts the mentor at level 2.
			mentor.table = Table(50, "Teacher", "Sage");
			mentor.storageLevel = StorageLevel.Global;
			mentor.storageKey = "mentor";
			return mentor;
		}

		/// <summary>The player's manager, on an object spawned with the Player tag, saved per character.</summary>
		static ProgressionManager Spawned()
		{
			GameObject spawned = new GameObject("Player");
			spawned.tag = "Player";
			ProgressionManager player = spawned.AddComponent<ProgressionManager>();
			// No table is set here; the title tests expect the character definition's table
			// (0/100/200) to apply.
			player.storageLevel = StorageLevel.Character;
			return player;
		}

		static CATContext On(ProgressionManager player, GameObject target = null)
		{
			// A null target gives an empty target list; Targeted CATargets read the target from
			// this list.
			return new CATContext(player.gameObject, target == null ? new List<GameObject>() : new List<GameObject> { target });
		}

		static void Run(CATAction action, ProgressionManager player)
		{
			action.Run(On(player));
			// The step gives the frame that follows the action, before the test checks results.
			StandIn.Step();
		}

		static bool Check(CATCondition condition, ProgressionManager player, GameObject target = null)
		{
			// The result object is cast to bool, so a condition must report a boolean.
			return (bool)condition.Check(On(player, target), new List<GameObject>()).result;
		}

		static string Status(ProgressionManager player)
		{
			return (string)player.GetComponent<ValueHolder>()["status"].GetGenericValue(On(player));
		}

		[Fact]
		public void ExperienceRaisesAndLowersTheLevelAndRunsItsActions()
		{
			Start();
			ProgressionManager player = Player();
			StandIn.Step();
			List<string> fired = new List<string>();
			LevelUpTrigger levelUp = new GameObject("Level up").AddComponent<LevelUpTrigger>();
			levelUp.StartListening(On(player), (trigger, value, targets) => fired.Add("level up " + value));
			ExperienceTrigger experienced = new GameObject("Experienced").AddComponent<ExperienceTrigger>();
			experienced.experience.value = 100;
			experienced.comparison = ComparisonType.GreaterThanOrEqualTo;
			experienced.StartListening(On(player), (trigger, value, targets) => fired.Add("experienced " + value));
			LevelTrigger level2 = new GameObject("Level 2").AddComponent<LevelTrigger>();
			level2.level.value = 2;
			level2.comparison = ComparisonType.Equal;
			level2.StartListening(On(player), (trigger, value, targets) => fired.Add("level 2 " + value));

			GrantExperienceAction grant = new GameObject("Grant").AddComponent<GrantExperienceAction>();
			grant.amount.value = 120;
			// 120 is at least 100 and below 250, so the player reaches level 2 and the "level 2"
			// actions run.
			Run(grant, player);
			Assert.Equal(2, player.level);
			Assert.Equal("level 2", Status(player));
			LevelCondition atLeast2 = new GameObject("At least 2").AddComponent<LevelCondition>();
			atLeast2.level.value = 2;
			atLeast2.comparison = ComparisonType.GreaterThanOrEqualTo;
			Assert.True(Check(atLeast2, player));
			ExperienceCondition has100 = new GameObject("Has 100").AddComponent<ExperienceCondition>();
			has100.experience.value = 100;
			has100.comparison = ComparisonType.GreaterThanOrEqualTo;
			Assert.True(Check(has100, player));

			RevokeExperienceAction revoke = new GameObject("Revoke").AddComponent<RevokeExperienceAction>();
			revoke.amount.value = 50;
			// 120 − 50 = 70, below 100, so the level drops to 1 and level 2's removeActions run.
			Run(revoke, player);
			Assert.Equal(1, player.level);
			Assert.Equal("back to level 1", Status(player));
			Assert.False(Check(atLeast2, player));

			// two levels granted at once stop at the table's last level; revoked, they stop at 1
			GrantLevelAction grantLevels = new GameObject("Grant levels").AddComponent<GrantLevelAction>();
			grantLevels.levels.value = 5;
			Run(grantLevels, player);
			// Five levels from level 1 stop at 3, the table's last level.
			Assert.Equal(3, player.level);
			RevokeLevelAction revokeLevels = new GameObject("Revoke levels").AddComponent<RevokeLevelAction>();
			revokeLevels.levels.value = 5;
			Run(revokeLevels, player);
			Assert.Equal(1, player.level);
			// Only the first five are compared, since the level grants above may fire these
			// triggers again. "Experienced" and "level 2" fire False on the drop to 70 experience.
			Assert.Equal(new[] { "experienced True", "level up True", "level 2 True", "experienced False", "level 2 False" }, fired.GetRange(0, 5));

			// Loot of one to two levels grants either.
			LevelLootType loot = new GameObject("Level loot").AddComponent<LevelLootType>();
			loot.target = new CATarget(CATargetType.Owner);
			loot.minLevels.value = 1;
			loot.maxLevels.value = 2;
			List<int> reached = new List<int>();
			for (int seed = 0; seed < 8; seed++)
			{
				// Seeding Unity's Random makes each grant repeatable. After each grant,
				// revokeLevels brings the player back to 1, so every grant starts from the same
				// level.
				Random.InitState(seed);
				loot.Grant(On(player));
				reached.Add(player.level);
				Run(revokeLevels, player);
			}
			Assert.Contains(2, reached);
			// From level 1, one level gives 2 and two give 3; both show up across the eight seeds.
			Assert.Contains(3, reached);
		}

		[Fact]
		public void ASkillIsBoughtWhenPointsAncestorsAndConditionsAllowAndComesBackAfterARestart()
		{
			Start();
			ProgressionManager player = Player();
			GameObject magic = new GameObject("Magic");
			magic.AddComponent<SkillTree>();
			SkillTreeItem spark = Scene.Child<SkillTreeItem>(magic, "Spark");
			spark.skillPointCost.value = 1;
			SkillTreeItem fireball = Scene.Child<SkillTreeItem>(spark.gameObject, "Fireball");
			fireball.skillPointCost.value = 2;
			// With All, Fireball's level condition must pass, on top of points and owning its
			// parent Spark.
			fireball.conditionEvaluationRequirement = EvaluationRequirement.All;
			LevelCondition atLeast2 = Scene.Child<LevelCondition>(fireball.gameObject, "At least level 2");
			atLeast2.level.value = 2;
			atLeast2.comparison = ComparisonType.GreaterThanOrEqualTo;
			InventoryTests.SetStatus(fireball.gameObject, "Player", "burning");
			StandIn.Step();

			List<string> fired = new List<string>();
			HasSkillPointsTrigger hasPoints = new GameObject("Has points").AddComponent<HasSkillPointsTrigger>();
			hasPoints.points.value = 3;
			hasPoints.comparison = ComparisonType.GreaterThanOrEqualTo;
			hasPoints.StartListening(On(player), (trigger, value, targets) => fired.Add("points " + value));
			HasSkillTreeItemTrigger hasSpark = new GameObject("Has Spark").AddComponent<HasSkillTreeItemTrigger>();
			hasSpark.item = new CATarget(CATargetType.Targeted);
			hasSpark.StartListening(On(player, spark.gameObject), (trigger, value, targets) => fired.Add("spark " + value));
			GrantSkillPointsAction points = new GameObject("Points").AddComponent<GrantSkillPointsAction>();
			points.skillPoints.value = 4;
			Run(points, player);
			RevokeSkillPointsAction spend = new GameObject("Spend").AddComponent<RevokeSkillPointsAction>();
			spend.skillPoints.value = 1;
			Run(spend, player);
			HasSkillPointsCondition hasThree = new GameObject("Has 3").AddComponent<HasSkillPointsCondition>();
			hasThree.points.value = 3;
			hasThree.comparison = ComparisonType.Equal;
			// 4 granted − 1 spent = 3 points.
			Assert.True(Check(hasThree, player));

			List<bool> canBuyFireball = new List<bool>();
			CanPurchaseSkillTreeItemTrigger canBuy = new GameObject("Can buy").AddComponent<CanPurchaseSkillTreeItemTrigger>();
			canBuy.treeItem = new CATarget(CATargetType.Targeted);
			canBuy.StartListening(On(player, fireball.gameObject), (trigger, value, targets) => canBuyFireball.Add(value));
			CanPurchaseSkillTreeItemCondition canPurchase = new GameObject("Can purchase").AddComponent<CanPurchaseSkillTreeItemCondition>();
			canPurchase.treeItem = new CATarget(CATargetType.Targeted);
			PurchaseSkillTreeItemAction purchase = new GameObject("Purchase").AddComponent<PurchaseSkillTreeItemAction>();
			purchase.treeItem = new CATarget(CATargetType.Targeted);
			HasSkillTreeItemCondition has = new GameObject("Has").AddComponent<HasSkillTreeItemCondition>();
			has.item = new CATarget(CATargetType.Targeted);

			Assert.False(Check(canPurchase, player, fireball.gameObject)); // no Spark yet
			object bought = null;
			// The handler keeps only the latest data, so after the Spark purchase it holds the
			// purchased list.
			CATEventManager.SubscribeGlobal("SkillItemsChanged", evt => bought = evt.data);
			purchase.Run(On(player, spark.gameObject));
			StandIn.Step();
			Assert.True(Check(has, player, spark.gameObject));
			Assert.Equal("Spark", ((List<PurchasedSkillTreeItem>)bought)[0].itemName);
			Assert.False(Check(canPurchase, player, fireball.gameObject)); // level 1
			// Level 2 now meets Fireball's condition. The cost is raised to 3 for one check,
			// against the 2 points left after Spark, and then restored.
			player.GrantLevels(On(player), 1);
			fireball.skillPointCost.value = 3;
			Assert.False(Check(canPurchase, player, fireball.gameObject)); // 2 points left
			fireball.skillPointCost.value = 2;
			Assert.True(Check(canPurchase, player, fireball.gameObject));
			purchase.Run(On(player, fireball.gameObject));
			StandIn.Step();
			Assert.True(Check(has, player, fireball.gameObject));
			Assert.Equal(0, player.skillPoints);
			Assert.Equal("burning", Status(player));
			// Fireball becomes purchasable once the level is granted, and stops being so once
			// bought.
			Assert.Equal(new[] { true, false }, canBuyFireball);
			// Points fire True at 4 (≥ 3), stay above at 3, and go False at 2 after Spark; the
			// drop to 0 after Fireball fires nothing new.
			Assert.Equal(new[] { "points True", "points False", "spark True" }, fired);
			StandIn.RunSeconds(1f);

			InventoryTests.Restart(Start);
			player = Player();
			StandIn.Step();
			// The saved level, points and Fireball are expected only after this global
			// character-select event.
			CATEventManager.FireGlobalEvent(null, "OnSelectCharacter", null);
			Assert.Equal(2, player.level);
			Assert.Equal(0, player.skillPoints);
			Assert.True(player.HasSkillTreeItem("Magic", "Fireball"));
		}

		[Fact]
		public void ThePlayersTitleFollowsItsLevelWhileAnNpcKeepsItsOwnTableAndProgress()
		{
			Character hero = Adventurer();
			ProgressionManager mentor = Mentor();
			ProgressionManager player = Spawned();
			StandIn.Step();
			player.GrantExperience(On(player), 200);
			// 200 experience reaches level 3 of the 0/100/200 table, titled "Journeyman".
			Assert.Equal("Journeyman", hero.title);
			mentor.GrantExperience(On(mentor), 50);
			Assert.Equal(2, mentor.level);
			// The mentor's own table and level leave the hero's title alone.
			Assert.Equal("Journeyman", hero.title);
			player.RemoveLevels(On(player), 1);
			Assert.Equal("Apprentice", hero.title);
			StandIn.RunSeconds(1f);

			InventoryTests.Restart(() => Adventurer());
			mentor = Mentor();
			StandIn.Step();
			// The mentor's level comes back after the restart from its global "mentor" key.
			Assert.Equal(2, mentor.level);
		}

		[Fact]
		public void ExperienceRevokedByAnotherObjectTitlesThePlayerAfterTheLevelThatRemains()
		{
			Character hero = Adventurer();
			ProgressionManager player = Spawned();
			StandIn.Step();
			player.GrantExperience(On(player), 200);
			RevokeExperienceAction revoke = Scene.Child<RevokeExperienceAction>(new GameObject("Quest giver"), "Revoke");
			revoke.amount.value = 100;
			// The context is owned by the quest giver, not the player. Yet the player's 200
			// experience drops to 100, exactly level 2's threshold.
			revoke.Run(new CATContext(revoke.transform.parent.gameObject));
			Assert.Equal(2, player.level);
			Assert.Equal("Apprentice", hero.title);
		}

		[Fact]
		public void TheSkillWindowBuysForThePlayerOnceTheSkillsConditionPasses()
		{
			Start();
			ProgressionManager player = Player();
			GameObject combat = new GameObject("Combat");
			combat.AddComponent<SkillTree>();
			SkillTreeItem bash = Scene.Child<SkillTreeItem>(combat, "Shield Bash");
			bash.skillPointCost.value = 1;
			LevelCondition atLeast3 = Scene.Child<LevelCondition>(bash.gameObject, "At least level 3");
			atLeast3.level.value = 3;
			atLeast3.comparison = ComparisonType.GreaterThanOrEqualTo;
			PurchaseSkillTreeItemAction buy = Scene.Child<PurchaseSkillTreeItemAction>(new GameObject("Skill window"), "Buy");
			buy.treeItem = new CATarget(CATargetType.Targeted);
			StandIn.Step();
			player.GrantSkillPoints(1);
			// The window owns the context and the clicked item is its target; the buyer is the
			// tagged player.
			CATContext clicked = new CATContext(buy.transform.parent.gameObject, new List<GameObject> { bash.gameObject });
			buy.Run(clicked);
			StandIn.Step();
			Assert.False(player.HasSkillTreeItem("Combat", "Shield Bash"));
			// Level 1 + 2 = 3 meets the bash's condition, so the same click now buys it.
			player.GrantLevels(On(player), 2);
			buy.Run(clicked);
			StandIn.Step();
			Assert.True(player.HasSkillTreeItem("Combat", "Shield Bash"));
		}

		[Fact]
		public void ALeveledStatReadsItsTableAtTheCurrentLevel()
		{
			Start();
			StatLevelTable health = ScriptableObject.CreateInstance<StatLevelTable>();
			health.name = "Health";
			health.levels.AddRange(new[] { new FloatValue(10f), new FloatValue(25f) });
			// The table's name, "Health", is what LeveledStat.tableName looks up.
			Conductor.GetConductor().GetComponentInChildren<ProgressionService>().tables.Add(health);
			ProgressionManager player = Player();
			LeveledStat stat = Scene.Child<LeveledStat>(player.gameObject, "MaxHealth");
			stat.tableName.value = "Health";
			// Read before its Start, the stat finds its manager all the same.
			Assert.Equal(10f, stat.GetValue(On(player)));
			StandIn.Step();
			Assert.Equal(10f, stat.GetValue(On(player)));
			player.GrantLevels(On(player), 1);
			// Level 2 reads the table's second entry, 25.
			Assert.Equal(25f, stat.GetValue(On(player)));
			player.GrantLevels(On(player), 1); // past the table's end, its last entry holds
			Assert.Equal(25f, stat.GetValue(On(player)));
			// With no progression manager above it, the stat reads 0.
			LeveledStat loose = Scene.Child<LeveledStat>(new GameObject("Chest"), "MaxHealth");
			loose.tableName.value = "Health";
			StandIn.Step();
			// The context is owned by the player, yet the stat reads 0, so it looks for the
			// manager above itself and not in the context.
			Assert.Equal(0f, loose.GetValue(On(player)));
		}
	}
}
