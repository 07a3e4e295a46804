/*
 * Tests for the quest system. Each test builds a first scene with local storage, a player service
 * and a quest service, then drives quests in three ways: it grants them through actions run by a
 * one-state machine, it fires global "Quest.<step>" events, and it reads the results back through
 * conditions, triggers and the service itself. Start builds the scene and waits for it to load.
 * Quest, Stage and DoneAtOnce add quests, stages and steps as child GameObjects. Do, Passes and
 * Watcher run a single action, condition or trigger on its own. Restart tests run a second of game
 * time, then call Start(again: true) so the saved files are kept.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Player;
using EldeVia.Quests;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class QuestTests
	{
		/// <summary>
		/// The first scene with storage, a player signed in as ann playing Hero, and a quest service
		/// that holds the quest Rats (stage Cellar: steps Kill and the optional Loot; stage Report:
		/// step Talk) and the quest Wolves, which asks that Rats be completed first. Not signedIn, no
		/// account is set and no quests load; questsFirst puts the quest service before the player service.
		/// </summary>
		static QuestService Start(bool again = false, bool signedIn = true, bool questsFirst = false)
		{
			// With again set, the saved files of the previous run are kept, so the quest service
			// can bring back earlier progress.
			Conductor conductor = Scene.NewConductor(again);
			Scene.AddService<LocalStorageService>(conductor);
			PlayerService player = Scene.AddService<PlayerService>(conductor);
			if (signedIn)
			{
				// The account and character are set before the conductor starts; the signed-out
				// tests leave both empty and set them later.
				player.account.username = "ann";
				player.character.name = "Hero";
			}
			QuestService quests = Scene.AddService<QuestService>(conductor);
			// The conductor's children are storage (0), player (1) and quests (2), so index 1
			// gives the order storage, quests, player.
			if (questsFirst)
				quests.transform.SetSiblingIndex(1);
			Quest rats = Quest(quests, "Rats", "Cellar");
			// Steps[1] is Loot, the second step created, so Cellar has one required step (Kill)
			// and one optional step.
			Stage(rats, "Cellar", "Kill", "Loot").Steps[1].isOptional.value = true;
			Stage(rats, "Report", "Talk");
			Quest wolves = Quest(quests, "Wolves", "Hunt");
			Stage(wolves, "Hunt", "Howl");
			// A completion condition under the quest's GameObject gates it: a Wolves grant made
			// before Rats is complete leaves Wolves Inactive.
			Scene.Child<IsQuestCompletedCondition>(wolves.gameObject, "After Rats").questName.value = "Rats";
			// Signed out, Start must end with HasLoaded false; the test fails if RunUntil returns
			// false within its limit of 10.
			Assert.True(StandIn.RunUntil(() => conductor.Started && quests.HasLoaded == signedIn, 10));
			return quests;
		}

		static Quest Quest(Component parent, string name, string initialStage)
		{
			// The child's GameObject name is the quest name that GetQuest and the name fields of
			// the actions and conditions look up.
			Quest quest = Scene.Child<Quest>(parent.gameObject, name);
			quest.InitialStage.value = initialStage;
			return quest;
		}

		/// <summary>A stage whose steps are each done when the global event "Quest.&lt;step&gt;" comes.</summary>
		static Stage Stage(Quest quest, string name, params string[] steps)
		{
			Stage stage = Scene.Child<Stage>(quest.gameObject, name);
			foreach (string step in steps)
				Scene.Child<ConditionTriggerTests.BellTrigger>(Scene.Child<Step>(stage.gameObject, step).gameObject, "Done").ring = "Quest." + step;
			return stage;
		}

		/// <summary>A step that is done as it starts (3 is 3).</summary>
		static void DoneAtOnce(Stage stage, string step)
		{
			// Comparing the integer 3 with 3 holds from the first check, so the step is complete
			// as soon as it becomes active; such a step has no "Done" child and ignores Ring.
			IntegerValueTrigger shown = Scene.Child<IntegerValueTrigger>(Scene.Child<Step>(stage.gameObject, step).gameObject, "Shown");
			shown.target = new IntegerValue(3);
			shown.comparison = new IntegerValue(3);
		}

		static void Ring(string step)
		{
			// The event has no sender or data; the two frames let the step, stage and quest
			// changes and any watching triggers settle before the next assertion.
			CATEventManager.FireGlobalEvent(null, "Quest." + step, null);
			StandIn.RunFrames(2);
		}

		/// <summary>Runs the action as a state machine's only state would.</summary>
		static void Do<T>(Action<T> set) where T : CATAction
		{
			// The action sits in the state "Do", which is the initial state of a machine added
			// only after that state and action exist; after two frames the whole GameObject is
			// destroyed.
			GameObject go = new GameObject(typeof(T).Name);
			set(Scene.Child<T>(Scene.Child<State>(go, "Do").gameObject, "Act"));
			go.AddComponent<StateMachine>().InitialState.value = "Do";
			StandIn.RunFrames(2);
			UnityEngine.Object.Destroy(go);
		}

		internal static bool Passes<T>(Action<T> set) where T : CATCondition
		{
			// The condition is checked directly on its own GameObject with an empty target list,
			// and its result is cast to bool.
			T condition = new GameObject(typeof(T).Name).AddComponent<T>();
			set(condition);
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		/// <summary>A machine that goes from "Waiting" to "Seen" when the trigger fires.</summary>
		internal static StateMachine Watcher<T>(Action<T> set) where T : CATrigger
		{
			// Both states are created before the machine, and "Seen" has no actions, so once the
			// trigger fires the machine stays in "Seen".
			GameObject go = new GameObject(typeof(T).Name);
			Scene.Child<State>(go, "Waiting");
			Scene.Child<State>(go, "Seen");
			TriggeredAction on = Scene.Child<TriggeredAction>(go.transform.Find("Waiting").gameObject, "On it");
			set(Scene.Child<T>(on.gameObject, "Trigger"));
			ChangeStateAction see = Scene.Child<ChangeStateAction>(on.gameObject, "See");
			// The change-state action targets the watcher's own machine, which moves from
			// "Waiting" to "Seen".
			see.target = new CATarget(CATargetType.Owner);
			see.stateName.value = "Seen";
			StateMachine machine = go.AddComponent<StateMachine>();
			machine.InitialState.value = "Waiting";
			return machine;
		}

		static void Grant(string quest)
		{
			Do<GrantQuestAction>(a => a.questName.value = quest);
		}

		static string Status(QuestService service, string quest)
		{
			Quest q = service.GetQuest(quest);
			// For example, an active quest at its Report stage gives "Active:Report", and a quest
			// with no current stage gives "Complete:-".
			return q.Status + ":" + (q.CurrentStage == null ? "-" : q.CurrentStage.name);
		}

		[Fact]
		public void AGrantedQuestGoesThroughItsStepsAndStagesToCompletion()
		{
			QuestService quests = Start();
			// The quests have already loaded by this point, yet this watcher still reaches "Seen",
			// so the trigger also fires for a load that happened before it started listening.
			StateMachine loaded = Watcher<QuestsLoadedTrigger>(t => { });
			StateMachine ratsActive = Watcher<QuestActiveTrigger>(t => t.questName.value = "Rats");
			StateMachine reportActive = Watcher<QuestStageActiveTrigger>(t => { t.questName.value = "Rats"; t.stageName.value = "Report"; });
			StateMachine talkActive = Watcher<QuestStepActiveTrigger>(t => { t.questName.value = "Rats"; t.stageName.value = "Report"; t.stepName.value = "Talk"; });
			StateMachine cellarDone = Watcher<QuestStageCompleteTrigger>(t => { t.questName.value = "Rats"; t.stageName.value = "Cellar"; });
			StateMachine ratsDone = Watcher<QuestCompleteTrigger>(t => t.questName.value = "Rats");
			StandIn.RunFrames(2);
			Assert.Equal("Seen", loaded.CurrentStateName);

			// Wolves waits for Rats to be completed.
			Grant("Wolves");
			// Wolves is granted first, while Rats is not yet complete, so only Rats becomes
			// active.
			Grant("Rats");
			Assert.Equal("Inactive:-", Status(quests, "Wolves"));
			Assert.Equal("Active:Cellar", Status(quests, "Rats"));
			Assert.Equal("Seen", ratsActive.CurrentStateName);
			Assert.True(Passes<IsQuestActiveCondition>(c => c.questName.value = "Rats"));
			Assert.True(Passes<IsQuestStageActiveCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; }));
			Assert.True(Passes<IsQuestStepActiveCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; c.stepName.value = "Kill"; }));

			Assert.False(Passes<IsQuestActiveCondition>(c => c.questName.value = "Wolves"));
			Assert.False(Passes<IsQuestStageActiveCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Report"; }));
			Assert.False(Passes<IsQuestStepCompletedCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; c.stepName.value = "Kill"; }));
			Assert.False(Passes<IsQuestStageCompletedCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; }));

			// The optional Loot is not needed: Kill done finishes the Cellar and opens the Report.
			Ring("Kill");
			Assert.True(Passes<IsQuestStepCompletedCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; c.stepName.value = "Kill"; }));
			Assert.True(Passes<IsQuestStageCompletedCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; }));
			Assert.Equal("Active:Report", Status(quests, "Rats"));
			// The watchers are read in order: Cellar complete, Report active, Talk active, and
			// Rats complete, which still waits on Talk.
			Assert.Equal(new[] { "Seen", "Seen", "Seen", "Waiting" }, new[] { cellarDone.CurrentStateName, reportActive.CurrentStateName, talkActive.CurrentStateName, ratsDone.CurrentStateName });
			Assert.False(Passes<IsQuestStepActiveCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; c.stepName.value = "Kill"; }));
			Assert.False(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
			// An active quest granted again stays where it is.
			Grant("Rats");
			Assert.Equal("Active:Report", Status(quests, "Rats"));

			Ring("Talk");
			Assert.Equal("Complete:-", Status(quests, "Rats"));
			Assert.Equal("Seen", ratsDone.CurrentStateName);
			Assert.True(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
			// CompletedQuests holds Quest components, so the names are compared.
			Assert.Equal(new[] { "Rats" }, quests.CompletedQuests.ConvertAll(c => c.name));

			// A completed quest is not granted again; now Wolves may be.
			Grant("Rats");
			Grant("Wolves");
			Assert.Equal("Complete:-", Status(quests, "Rats"));
			Assert.Equal("Active:Hunt", Status(quests, "Wolves"));
		}

		[Fact]
		public void TheQuestActionsChangeStagesTopQuestAndWhatIsActiveLoadedOrDone()
		{
			QuestService quests = Start();
			// Bats and Moths are copied in from a prefab, Spiders from a prefab that is the quest itself.
			GameObject caves = StandIn.NewPrefab("Caves");
			Stage(Quest(caves.transform, "Bats", "Roost"), "Roost", "Smoke");
			Stage(Quest(caves.transform, "Moths", "Lamp"), "Lamp", "Light");
			Quest spiders = StandIn.NewPrefab("Spiders").AddComponent<Quest>();
			Do<LoadQuestAction>(a => a.questPrefab.value = caves);
			Do<LoadQuestAction>(a => a.questPrefab.value = spiders.gameObject);
			Assert.NotNull(quests.GetQuest("Moths"));
			Assert.NotNull(quests.GetQuest("Spiders"));
			Grant("Rats");
			Grant("Bats");
			Assert.Equal("Active:Roost", Status(quests, "Bats"));
			// Bats is the quest granted last, and it is the top quest until SetTopQuest picks
			// Rats.
			Assert.Equal("Bats", quests.TopQuest.name);

			Do<SetTopQuestAction>(a => a.questName.value = "Rats");
			Assert.Equal("Rats", quests.TopQuest.name);
			// ChangeQuestStage moves Rats straight to Report without completing Kill.
			Do<ChangeQuestStageAction>(a => { a.questName.value = "Rats"; a.stageName.value = "Report"; });
			Assert.Equal("Active:Report", Status(quests, "Rats"));
			// RemoveQuest only deactivates the quest; GetQuest still finds it, unlike UnloadQuest
			// further down.
			Do<RemoveQuestAction>(a => a.questName.value = "Bats");
			Assert.Equal("Inactive:-", Status(quests, "Bats"));

			// A reset quest starts again from its first stage.
			Do<ResetQuestAction>(a => a.questName.value = "Rats");
			Assert.Equal("Inactive:-", Status(quests, "Rats"));
			Grant("Rats");
			Assert.Equal("Active:Cellar", Status(quests, "Rats"));

			// Once done, ResetQuest forgets that it was, and so does ResetAllQuests.
			Ring("Kill");
			Ring("Talk");
			Do<ResetQuestAction>(a => a.questName.value = "Rats");
			Assert.Empty(quests.CompletedQuests);
			Grant("Rats");
			Grant("Bats");
			Do<ResetAllQuestsAction>(a => { });
			// Both Rats and Bats were active before ResetAllQuests, and afterwards neither is.
			Assert.Empty(quests.ActiveQuests);

			Do<UnloadQuestAction>(a => a.questName.value = "Bats");
			Assert.Null(quests.GetQuest("Bats"));
			// Unloading Bats leaves the quests defined in the scene in place.
			Assert.NotNull(quests.GetQuest("Rats"));
		}

		[Fact]
		public void ActiveAndCompletedQuestsComeBackWhenTheGameStartsAgain()
		{
			QuestService quests = Start();
			Grant("Rats");
			Ring("Kill");
			// Rats is left at Report, with Cellar complete, before the restart.
			StandIn.RunSeconds(1);

			// The quest goes on where it was left.
			quests = Start(again: true);
			Assert.Equal("Active:Report", Status(quests, "Rats"));
			// Stages[0] is Cellar, whose completion survives the restart along with the current
			// stage.
			Assert.Equal(QuestStatus.Complete, quests.GetQuest("Rats").Stages[0].Status);
			// Triggers that start now see the active stage and step and the completed stage.
			StateMachine reportActive = Watcher<QuestStageActiveTrigger>(t => { t.questName.value = "Rats"; t.stageName.value = "Report"; });
			StateMachine talkActive = Watcher<QuestStepActiveTrigger>(t => { t.questName.value = "Rats"; t.stageName.value = "Report"; t.stepName.value = "Talk"; });
			StateMachine cellarDone = Watcher<QuestStageCompleteTrigger>(t => { t.questName.value = "Rats"; t.stageName.value = "Cellar"; });
			StandIn.RunFrames(2);
			// The triggers were created only after the reload, and each of them still reaches
			// "Seen".
			Assert.Equal(new[] { "Seen", "Seen", "Seen" }, new[] { reportActive.CurrentStateName, talkActive.CurrentStateName, cellarDone.CurrentStateName });
			Ring("Talk");
			Assert.Equal("Complete:-", Status(quests, "Rats"));
			StandIn.RunSeconds(1);

			quests = Start(again: true);
			Assert.Equal(new[] { "Rats" }, quests.CompletedQuests.ConvertAll(c => c.name));
			Assert.True(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
			Grant("Rats");
			// After the restart, Rats is recorded as completed, so granting it again leaves no
			// quest active.
			Assert.Empty(quests.ActiveQuests);
		}

		[Fact]
		public void AResetQuestLosesItsFinishedStagesAndStaysUndoneAfterARestart()
		{
			Start();
			Grant("Rats");
			Ring("Kill");
			Do<ResetQuestAction>(a => a.questName.value = "Rats");
			// Resetting the active quest also clears the completion of its Cellar stage.
			Assert.False(Passes<IsQuestStageCompletedCondition>(c => { c.questName.value = "Rats"; c.stageName.value = "Cellar"; }));

			Grant("Rats");
			Ring("Kill");
			Ring("Talk");
			Do<ResetQuestAction>(a => a.questName.value = "Rats");
			Assert.False(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
			StandIn.RunSeconds(1);
			Start(again: true);
			// The reset is kept in the saved data, so after the restart Rats is still not
			// complete.
			Assert.False(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
		}

		[Fact]
		public void AStepWaitsForItsCountAndAStepDoneAsItStartsEndsItsStage()
		{
			QuestService quests = Start();
			// Bounty's Proof is done at once (3 is 3); its Hunt asks for two heads.
			Quest bounty = Quest(quests, "Bounty", "Proof");
			DoneAtOnce(Stage(bounty, "Proof"), "Tails");
			Stage(bounty, "Hunt", "Heads").Steps[0].count.value = 2;
			int stagesDone = 0;
			// Subscribe takes an event name; this counter counts each stage completion.
			quests.Subscribe("QuestStageCompleted", e => stagesDone++);
			Grant("Bounty");
			// The grant passes through Proof, whose only step is done at once, and stops at Hunt:
			// one stage completed.
			Assert.Equal("Active:Hunt", Status(quests, "Bounty"));
			Assert.Equal(1, stagesDone);
			Ring("Heads");
			// One "Quest.Heads" event of the two needed leaves Hunt active.
			Assert.Equal("Active:Hunt", Status(quests, "Bounty"));
			Ring("Heads");
			Assert.Equal("Complete:-", Status(quests, "Bounty"));
		}

		[Fact]
		public void EachSelectedCharacterHasItsOwnQuests()
		{
			QuestService quests = Start();
			IPlayerService player = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
			// A character selected after the start switches the quest data to that character.
			player.SelectCharacter(new Character { name = "Aria" });
			Grant("Rats");
			Ring("Kill");
			Ring("Talk");
			StandIn.RunSeconds(1);

			player.SelectCharacter(new Character { name = "Borin" });
			// Borin has his own quest data, so Aria's completed Rats does not show.
			Assert.False(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
			Grant("Rats");
			Assert.Equal("Active:Cellar", Status(quests, "Rats"));
			StandIn.RunSeconds(1);

			player.SelectCharacter(new Character { name = "Aria" });
			// Selecting Aria again brings back her completed Rats.
			Assert.True(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Rats"));
		}

		[Fact]
		public void TheCharacterSelectedOnceTheAccountIsSetGetsItsQuestsAndTheSameOneSelectedAgainChangesNothing()
		{
			// A log-in screen sets the account after the start, then a lobby selects Hero.
			QuestService quests = Start(signedIn: false, questsFirst: true);
			PlayerService player = Conductor.GetConductor().GetLocalServiceByInterface<PlayerService>();
			player.account.username = "ann";
			// Only once the account is set and a character is selected do the quests load, as the
			// grant that follows works.
			player.SelectCharacter(new Character { name = "Hero" });
			Grant("Rats");
			Ring("Kill");
			Assert.Equal("Active:Report", Status(quests, "Rats"));
			StandIn.RunSeconds(1);

			// Started again as Hero, the player service's own selection of Hero after the quests loaded
			// reloads nothing.
			quests = Start(again: true, questsFirst: true);
			Ring("Talk");
			// Completing Talk finishes Rats, so the Report stage saved before the restart is still
			// in place after the player service selects Hero again.
			Assert.Equal(new[] { "Rats" }, quests.CompletedQuests.ConvertAll(c => c.name));
		}

		[Fact]
		public void AQuestWhoseStepIsDoneAsItIsGrantedCompletesOnceAndIsRecordedAsCompleted()
		{
			QuestService quests = Start();
			// Trophy's only step, Tails, is done as it starts.
			DoneAtOnce(Stage(Quest(quests, "Trophy", "Case"), "Case"), "Tails");
			int stepsDone = 0, questsDone = 0;
			quests.Subscribe("QuestStepCompleted", e => stepsDone++);
			quests.Subscribe("QuestCompleted", e => questsDone++);
			Grant("Trophy");
			Grant("Trophy");
			Assert.Equal("Complete:-", Status(quests, "Trophy"));
			// The second grant of an already completed quest fires neither event again, so each
			// count stays at 1.
			Assert.Equal(new[] { 1, 1 }, new[] { stepsDone, questsDone });
			Assert.True(Passes<IsQuestCompletedCondition>(c => c.questName.value = "Trophy"));
		}
	}
}
