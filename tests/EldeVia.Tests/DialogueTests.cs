/*
 * Plays dialogues end to end through DialogueManager and DialogueService and checks what the
 * spawned window shows, what actions run and what progress survives a restart. StartDialogues
 * raises a fresh Conductor with the services and a default window of named text widgets. Talk,
 * Line and Response then build a dialogue as a tree of child objects whose names are its IDs. Say
 * plants actions that write the global "said" value, so Said tells which response or line actions
 * ran, and Shown reads the live window by its widget names. Conditions and triggers from
 * QuestTests probe the recorded progress, including after StartDialogues is run again with
 * keepData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.Audio;
using EldeVia.CAT.RPG.Dialogues;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Player;
using EldeVia.RPG.Dialogues;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class DialogueTests
	{
		/// <summary>The Conductor with storage, audio, a player named Ada and the dialogue service,
		/// whose default window shows the line, the speaker's name and the player's name.</summary>
		internal static DialogueService StartDialogues(bool keepData = false, string character = "Ada", params System.Type[] services)
		{
			// The lines and the next-line action keep the services they find in statics; a new run of
			// the game starts with them empty.
			foreach (System.Type type in new[] { typeof(DialogueLine), typeof(NextDialogueLineAction) })
				foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
					field.SetValue(null, null);
			// With keepData the new Conductor starts over the data the last run saved, which the
			// restart tests depend on.
			Conductor conductor = Scene.NewConductor(keepData);
			Scene.AddService<EldeVia.Name.NameService>(conductor);
			Scene.AddService<LocalStorageService>(conductor);
			Scene.AddService<AudioService>(conductor);
			PlayerService player = Scene.AddService<PlayerService>(conductor);
			player.account.username = "ann";
			player.character.name = character;
			// Extra services sit under the conductor, named after their type, and are added before
			// DialogueService.
			foreach (System.Type type in services)
				new GameObject(type.Name).AddComponent(type).transform.SetParent(conductor.transform, false);
			DialogueService dialogues = Scene.AddService<DialogueService>(conductor);
			// The widgets are named Line, Speaker and Player, the names Shown looks up.
			GameObject window = StandIn.NewPrefab("DialogueWindow");
			Widget<UIDialogueLineDataBind>(window, "Line");
			Widget<UIDialogueCharacterNameDataBind>(window, "Speaker");
			Widget<UIDialoguePlayerNameDataBind>(window, "Player");
			dialogues.defaultDialogWindow.value = window;
			// The test stops here unless the Conductor reports Started within the limit of 10.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return dialogues;
		}

		static T Widget<T>(GameObject window, string name) where T : DataBindBase
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(window.transform, false);
			go.AddComponent<Text>();
			return go.AddComponent<T>();
		}

		internal static DialogueManager Npc(string name)
		{
			DialogueManager npc = new GameObject(name).AddComponent<DialogueManager>();
			return npc;
		}

		internal static Dialogue Talk(DialogueManager npc, string name, bool available = true)
		{
			// The dialogue ID equals its object name, and conditions and triggers use that ID.
			// Global storage lets the restart tests see its progress even under another character.
			Dialogue dialogue = Scene.Child<Dialogue>(npc.gameObject, name);
			dialogue.dialogueID = name;
			dialogue.storageLevel = StorageLevel.Global;
			if (!available)
				Scene.Child<BoolValueCondition>(dialogue.gameObject, "Never").targetValue = new BoolValue(false);
			return dialogue;
		}

		internal static DialogueLine Line(Dialogue dialogue, string name, string text, float delay = 0f, string next = null)
		{
			DialogueLine line = Scene.Child<DialogueLine>(dialogue.gameObject, name);
			line.line.value = text;
			line.delay.value = delay;
			line.nextLineName.value = next;
			return line;
		}

		internal static DialogueResponse Response(DialogueLine line, string name, string next = null, bool exits = false)
		{
			DialogueResponse response = Scene.Child<DialogueResponse>(line.gameObject, name);
			// The response's text is its name, so bound buttons show the name and Find paths use
			// it.
			response.line.value = name;
			response.nextLineName.value = next;
			response.exitsDialogue.value = exits;
			return response;
		}

		/// <summary>An action that sets the global string "said" to what.</summary>
		internal static SetStringValueAction Say(GameObject parent, string what, CATActionType type = CATActionType.None)
		{
			SetStringValueAction set = Scene.Child<SetStringValueAction>(parent, "Say " + what);
			set.value = ValueTests.Named<StringValue>(CATargetType.Global, "said");
			set.newValue = new StringValue(what);
			// The action type lets a Say run as an Else action, as the No response does.
			set.actionTypes = type;
			return set;
		}

		/// <summary>What the Say actions last set, or null.</summary>
		internal static string Said() { return ValueHolder.Globals.ContainsKey("said") ? (string)ValueHolder.Globals["said"].GetGenericValue(null) : null; }

		static string Shown(string widget)
		{
			GameObject window = GameObject.Find("DialogueWindow(Clone)");
			// Null when no window is open; a window missing the named widget would throw here.
			return window == null ? null : window.transform.Find(widget).GetComponent<Text>().text;
		}

		[Fact]
		public void ShowDialoguePlaysTheFirstAvailableDialogueLineByLineThroughItsResponsesUntilItHides()
		{
			DialogueService service = StartDialogues();
			DialogueManager sage = Npc("Sage");
			sage.characterName.value = "Old Sage";
			// "Later" is unavailable, so "Greeting" is the first available dialogue and is the one
			// played.
			Talk(sage, "Later", available: false);
			Dialogue greeting = Talk(sage, "Greeting");
			DialogueLine hello = Line(greeting, "Hello", "Welcome, traveller.", 1f, "Question");
			// 88200 samples at 44100 Hz give a two-second clip, still playing when checked.
			hello.voiceover = AudioClip.Create("Welcome", 88200, 1, 44100, false);
			Say(hello.gameObject, "hello");
			DialogueLine question = Line(greeting, "Question", "Will you help?");
			Say(Response(question, "Yes", next: "Thanks").gameObject, "yes");
			DialogueResponse no = Response(question, "No", exits: true);
			Say(no.gameObject, "refused");
			// The No response also carries an Else action.
			Say(no.gameObject, "agreed", CATActionType.Else);
			// Thanks has no next line, so the dialogue ends after its 1-second delay; its override
			// portrait replaces the sage's own.
			Line(greeting, "Thanks", "Thank you!", 1f).overrideCharacterPortrait.value = StandIn.NewPrefab("SageSmiling");
			sage.characterPortrait.value = StandIn.NewPrefab("SageFace");
			PortraitInsert slot = new GameObject("Portrait").AddComponent<PortraitInsert>();
			List<string> events = new List<string>();
			sage.Subscribe("OnDialogueShown", e => events.Add("shown " + ((Dialogue)e.data).name));
			sage.Subscribe("OnDialogueHidden", e => events.Add("hidden " + ((Dialogue)e.data).name));
			CATEventManager.SubscribeGlobal("DialogueWindowActivated", e => events.Add("window open"));
			CATEventManager.SubscribeGlobal("DialogueWindowDeactivated", e => events.Add("window closed"));
			StandIn.RunFrames(2);

			bool ended = false;
			// The callback gets a bool once the dialogue ends; true is expected here.
			sage.ShowDialogue(new CATContext(sage.gameObject)).AddCallback((r, a) => { ended = (bool)r; return r; });
			StandIn.RunFrames(2);

			Assert.Equal("Welcome, traveller.", Shown("Line"));
			Assert.Equal("Old Sage", Shown("Speaker"));
			Assert.Equal("Ada", Shown("Player"));
			Assert.Equal("hello", Said());
			Assert.Same(greeting, service.ActiveDialogue);
			Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip == hello.voiceover);
			Assert.True(slot.transform.Find("SageFace").gameObject.activeSelf);

			// 1.1 seconds passes Hello's 1-second delay, and its next line is Question.
			StandIn.RunSeconds(1.1f);
			Assert.Equal("Will you help?", Shown("Line"));
			Assert.False(ended);

			question.transform.Find("Yes").GetComponent<DialogueResponse>().Select();
			StandIn.RunFrames(2);
			Assert.Equal("Thank you!", Shown("Line"));
			// "agreed" is what Said reads after Yes, so the No response's Else action was the last
			// Say to run.
			Assert.Equal("agreed", Said());
			Assert.False(slot.transform.Find("SageFace").gameObject.activeSelf);
			// The portraits are found under the slot by their prefab names; the override is the
			// one left active.
			Assert.True(slot.transform.Find("SageSmiling").gameObject.activeSelf);

			StandIn.RunSeconds(1.1f);
			Assert.True(ended);
			Assert.Null(GameObject.Find("DialogueWindow(Clone)"));
			Assert.Null(service.ActiveDialogue);
			// Distinct drops repeats, so only the order in which each event first appeared is
			// checked.
			Assert.Equal(new[] { "shown Greeting", "window open", "window closed", "hidden Greeting" }, events.Distinct());
		}

		[Fact]
		public void ASequentialDialogueOfTimedLinesShowsEachInTurnAndHidesAfterTheLast()
		{
			StartDialogues();
			DialogueManager crier = Npc("Crier");
			Dialogue news = Talk(crier, "News");
			news.playbackType = DialogPlaybackType.Sequential;
			Line(news, "One", "Hear ye!", 0.5f);
			Line(news, "Two", "The bridge fell.", 0.5f);
			Line(news, "Three", "Go around.", 0.5f);
			StandIn.RunFrames(2);

			crier.ShowDialogue(new CATContext(crier.gameObject));
			StandIn.RunFrames(2);
			List<string> shown = new List<string>();
			// Samples at about 0, 0.6, 1.2 and 1.8 seconds. The 0.5-second lines change at 0.5 and
			// 1.0, and the window hides at 1.5, hence null last.
			for (int i = 0; i < 4; i++, StandIn.RunSeconds(0.6f))
				shown.Add(Shown("Line"));
			Assert.Equal(new[] { "Hear ye!", "The bridge fell.", "Go around.", null }, shown);
		}

		[Fact]
		public void ALineShownAgainSoonAfterItWasHiddenGetsItsWholeTimeAgain()
		{
			StartDialogues();
			DialogueManager crier = Npc("Crier");
			Dialogue news = Talk(crier, "News");
			news.playbackType = DialogPlaybackType.Sequential;
			Line(news, "One", "Hear ye!", 1f);
			Line(news, "Two", "The bridge fell.", 1f);
			StandIn.RunFrames(2);

			crier.ShowDialogue(new CATContext(crier.gameObject));
			StandIn.RunSeconds(0.5f);
			crier.HideDialogue(new CATContext(crier.gameObject));
			StandIn.RunFrames(2);
			crier.ShowDialogue(new CATContext(crier.gameObject));
			StandIn.RunSeconds(0.7f);
			// 0.5 plus 0.7 is past the 1-second delay in total, yet the first line still shows
			// because showing again gave it its full second.
			Assert.Equal("Hear ye!", Shown("Line"));
		}

		[Fact]
		public void ADialogueWithNoLineToShowYetShowsOnceOneOfItsLinesIsAvailable()
		{
			StartDialogues();
			DialogueManager bard = Npc("Bard");
			DialogueLine verse = Line(Talk(bard, "Song"), "Verse", "La la la.");
			BoolValueCondition ready = Scene.Child<BoolValueCondition>(verse.gameObject, "Ready");
			ready.targetValue = new BoolValue(false);
			StandIn.RunFrames(2);

			bard.ShowDialogue(new CATContext(bard.gameObject));
			StandIn.RunFrames(2);
			Assert.Null(Shown("Line"));
			// Availability is checked again on the next ShowDialogue call, which now shows the
			// verse.
			ready.targetValue.value = true;
			bard.ShowDialogue(new CATContext(bard.gameObject));
			StandIn.RunFrames(2);
			Assert.Equal("La la la.", Shown("Line"));
		}

		/// <summary>
		/// Builds action T as a child named Do, aims its public target or targetDialogueManager
		/// field at the NPC by name and lets set configure it. It steps once before running and
		/// runs two frames after, so the effect shows before the caller checks it. An action with
		/// neither field gets no target.
		/// </summary>
		static T Act<T>(GameObject npc, System.Action<T> set = null) where T : CATAction
		{
			T action = Scene.Child<T>(new GameObject(typeof(T).Name), "Do");
			System.Reflection.FieldInfo target = typeof(T).GetField("target") ?? typeof(T).GetField("targetDialogueManager");
			if (target != null)
				target.SetValue(action, new CATarget(CATargetType.Named, npc.name));
			set?.Invoke(action);
			StandIn.Step();
			action.Run(new CATContext(action.gameObject));
			StandIn.RunFrames(2);
			return action;
		}

		[Fact]
		public void DialogueActionsShowHideOverrideRevertAdvanceSkipAndReset()
		{
			DialogueService service = StartDialogues();
			DialogueManager guard = Npc("Guard");
			Dialogue usual = Talk(guard, "Usual");
			usual.playbackType = DialogPlaybackType.Sequential;
			Line(usual, "First", "Halt!");
			Line(usual, "Second", "Who goes there?");
			Line(usual, "Third", "Move along.");
			Line(Talk(guard, "Secret"), "Whisper", "The king is a fraud.");
			StandIn.RunFrames(2);

			// The override makes Secret the dialogue that ShowDialogueAction plays.
			Act<SetDialogueAction>(guard.gameObject, a => a.dialogueName.value = "Secret");
			ShowDialogueAction show = Act<ShowDialogueAction>(guard.gameObject);
			Assert.Equal("The king is a fraud.", Shown("Line"));
			Act<HideDialogueAction>(guard.gameObject);
			Assert.Null(Shown("Line"));
			// Hiding the dialogue also ends the show action that opened it.
			Assert.False(show.IsRunning);

			// Reverting drops the override, so the next show plays Usual from its start.
			Act<RevertDialogueAction>(guard.gameObject);
			show = Act<ShowDialogueAction>(guard.gameObject);
			Assert.Equal("Halt!", Shown("Line"));
			Act<NextDialogueLineAction>(guard.gameObject);
			Assert.Equal("Who goes there?", Shown("Line"));
			// The index counts from 0, so 2 is the third line.
			Act<SkipToDialogueLineByIndexAction>(guard.gameObject, a => a.index.value = 2);
			Assert.Equal("Move along.", Shown("Line"));
			Act<SkipToDialogueLineAction>(guard.gameObject, a => a.lineName.value = "First");
			Assert.Equal("Halt!", Shown("Line"));
			show.Stop();
			StandIn.RunFrames(2);
			Assert.Null(Shown("Line"));
			// Third counts as viewed even though it was reached by a skip.
			Assert.Contains("Third", service.GetDialogueState("Usual").LinesViewedState);

			Act<ResetDialogueAction>(guard.gameObject);
			Assert.Empty(service.GetDialogueState("Usual").LinesViewedState);
		}

		[Fact]
		public void ASkipByIndexAfterTheDialogueWasHiddenShowsNothingAndTheNextShowStartsThere()
		{
			StartDialogues();
			DialogueManager guard = Npc("Guard");
			Dialogue usual = Talk(guard, "Usual");
			// With restartOnExit off, the position kept on hide is where the next show resumes.
			usual.restartOnExit.value = false;
			Line(usual, "First", "Halt!");
			Line(usual, "Second", "Who goes there?");
			StandIn.RunFrames(2);

			Act<ShowDialogueAction>(guard.gameObject);
			Act<HideDialogueAction>(guard.gameObject);
			// Skipping while hidden opens no window but moves the position to the second line.
			Act<SkipToDialogueLineByIndexAction>(guard.gameObject, a => a.index.value = 1);
			Assert.Null(Shown("Line"));
			Act<ShowDialogueAction>(guard.gameObject);
			Assert.Equal("Who goes there?", Shown("Line"));
		}

		[Fact]
		public void AccumulatedSpeechBubblesStayUntilTheyAreClearedBackIntoThePool()
		{
			DialogueService service = StartDialogues(services: typeof(EldeVia.CAT.ObjectPooling.ObjectPoolService));
			service.defaultDisplayType = DialogueLineDisplayType.SpeechBubble;
			GameObject bubble = StandIn.NewPrefab("Bubble");
			Widget<UIDialogueLineDataBind>(bubble, "Line");
			service.defaultSpeechBubblePrefab.value = bubble;
			DialogueManager crowd = Npc("Crowd");
			// accumulateLines keeps each earlier bubble when the next line comes.
			crowd.accumulateLines = true;
			Dialogue chatter = Talk(crowd, "Chatter");
			chatter.playbackType = DialogPlaybackType.Sequential;
			Line(chatter, "One", "Did you hear?");
			Line(chatter, "Two", "The bridge fell!");
			StandIn.RunFrames(2);

			crowd.ShowDialogue(new CATContext(crowd.gameObject));
			StandIn.RunFrames(2);
			Act<NextDialogueLineAction>(crowd.gameObject);
			string[] shown = crowd.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
			Assert.Equal(new[] { "Did you hear?", "The bridge fell!" }, shown);

			Act<ClearAccumulatedDialogueLinesAction>(crowd.gameObject);
			Assert.Empty(crowd.GetComponentsInChildren<Text>());
			// The cleared bubbles are not destroyed; both now sit under a CrowdBubbles object.
			Assert.Equal(2, GameObject.Find("CrowdBubbles").transform.childCount);
		}

		[Fact]
		public void AClickOnTheNpcOpensItsDialogueAndAClickOnAResponseButtonChoosesIt()
		{
			StartDialogues();
			GameObject smithy = new GameObject("Smith");
			DialogueManager smith = smithy.AddComponent<DialogueManager>();
			smithy.AddComponent<StateMachine>();
			smithy.AddComponent<BoxCollider>();
			DialogueLine offer = Line(Talk(smith, "Trade"), "Offer", "Need a sword?");
			Say(Response(offer, "Buy", exits: true).gameObject, "bought");
			StateMachine player = ValueTests.Machine("Player", "Play");
			GameObject play = Scene.Child<State>(player.gameObject, "Play").gameObject;
			Scene.Child<DialogueInteractionBehavior>(play, "Talk").target = new CATarget(CATargetType.Named, "Smith");
			GameObject buy = UIConditionTriggerTests.Widget<Button>("BuyButton", 100f, 100f).gameObject;
			buy.AddComponent<Text>();
			// The button's text binds to the Buy response, and the Choose behavior in the player's
			// Play state targets that button.
			buy.AddComponent<UIDialogueResponseLineDataBind>().bindTo = new CATarget(CATargetType.Named, "Buy");
			Scene.Child<DialogueResponseBehavior>(play, "Choose").target = new CATarget(CATargetType.Named, "BuyButton");
			// Unity's UI needs an EventSystem in the scene for the button click to reach it.
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			StandIn.RunFrames(3);

			InteractionTests.ClickCentre();
			Assert.Equal("Need a sword?", Shown("Line"));

			UIConditionTriggerTests.Click(100f, 100f);
			StandIn.RunFrames(2);
			Assert.Equal("bought", Said());
			// Buy exits the dialogue, so the window is closed after its action runs.
			Assert.Null(Shown("Line"));
		}

		[Fact]
		public void TalkingToSeveralWhereOneHasNoDialogueManagerOpensTheOthersDialogue()
		{
			StartDialogues();
			DialogueManager smith = Npc("Smith");
			Line(Talk(smith, "Trade"), "Offer", "Need a sword?");
			GameObject anvil = new GameObject("Anvil");
			DialogueInteraction talk = new GameObject("Talk").AddComponent<DialogueInteraction>();
			talk.target = new CATarget(CATargetType.Targeted);
			StandIn.RunFrames(2);

			CATContext both = new CATContext(talk.gameObject, new List<GameObject> { anvil, smith.gameObject });
			// The anvil has no DialogueManager, yet interaction is still allowed because the smith
			// has one.
			Assert.True((bool)talk.CanInteract(both).result);
			talk.Interact(both);
			StandIn.RunFrames(2);
			Assert.Equal("Need a sword?", Shown("Line"));
		}

		[Fact]
		public void ClickToTalkOnSeveralNpcsOpensNoDialogueOnceStopped()
		{
			StartDialogues();
			// Both twins share one name, so the Named target reaches them both.
			DialogueManager[] twins = { Npc("Twin"), Npc("Twin") };
			foreach (DialogueManager twin in twins)
			{
				twin.gameObject.AddComponent<StateMachine>();
				Line(Talk(twin, "Hi"), "Hello", "Hello there.");
			}
			DialogueInteractionBehavior talk = Scene.Child<DialogueInteractionBehavior>(new GameObject("Player"), "Talk");
			talk.target = new CATarget(CATargetType.Named, "Twin");
			StandIn.RunFrames(2);

			talk.Run(new CATContext(talk.gameObject));
			// The behavior is stopped before the twins get their MouseUp, so neither click opens a
			// dialogue.
			talk.Stop();
			foreach (DialogueManager twin in twins)
				twin.GetComponent<StateMachine>().FireEvent("MouseUp", null);
			StandIn.RunFrames(2);
			Assert.Null(Shown("Line"));
		}

		/// <summary>A hermit whose progress is kept for every character, asking a riddle.</summary>
		static DialogueManager Hermit()
		{
			GameObject go = new GameObject("Hermit");
			// The hermit's machine stores at Global level, which the restart tests rely on.
			go.AddComponent<StateMachine>().storageLevel = StorageLevel.Global;
			DialogueManager hermit = go.AddComponent<DialogueManager>();
			DialogueLine ask = Line(Talk(hermit, "Riddle"), "Ask", "What quenches fire?");
			Response(ask, "Fire", exits: true);
			Response(ask, "Water", exits: true);
			return hermit;
		}

		static bool[] Answers()
		{
			// In order: seen, been active, line Ask seen, response Water chosen, response Fire
			// chosen, spoken with the hermit.
			return new[]
			{
				QuestTests.Passes<HasSeenDialogueCondition>(c => c.dialogueID.value = "Riddle"),
				QuestTests.Passes<HasDialogueBeenActiveCondition>(c => c.dialogueID.value = "Riddle"),
				QuestTests.Passes<HasSeenDialogueLineCondition>(c => { c.dialogueID.value = "Riddle"; c.lineName.value = "Ask"; }),
				QuestTests.Passes<DialogueResponseCondition>(c => { c.dialogueID.value = "Riddle"; c.responseID.value = "Water"; }),
				QuestTests.Passes<DialogueResponseCondition>(c => { c.dialogueID.value = "Riddle"; c.responseID.value = "Fire"; }),
				QuestTests.Passes<HasSpokenWithCondition>(c => c.target = new CATarget(CATargetType.Named, "Hermit")),
			};
		}

		static StateMachine[] Watchers()
		{
			// Each watcher moves to Seen when its trigger fires; Water is the response they watch.
			return new[]
			{
				QuestTests.Watcher<DialogueTrigger>(t => t.dialogueID.value = "Riddle"),
				QuestTests.Watcher<DialogueLineTrigger>(t => { t.dialogueID.value = "Riddle"; t.lineName.value = "Ask"; }),
				QuestTests.Watcher<DialgoueResponseTrigger>(t => { t.dialogueID.value = "Riddle"; t.responseID.value = "Water"; }),
				QuestTests.Watcher<SpeakWithTrigger>(t => t.target = new CATarget(CATargetType.Named, "Hermit")),
			};
		}

		[Fact]
		public void ProgressIsSavedAndAfterARestartTheConditionsAndTriggersStillAnswer()
		{
			StartDialogues();
			DialogueManager hermit = Hermit();
			StateMachine[] watchers = Watchers();
			StandIn.RunFrames(2);
			Assert.Equal(new[] { false, false, false, false, false, false }, Answers());

			hermit.ShowDialogue(new CATContext(hermit.gameObject));
			StandIn.RunFrames(2);
			hermit.transform.Find("Riddle/Ask/Water").GetComponent<DialogueResponse>().Select();
			StandIn.RunSeconds(1f);
			// Everything except the Fire response, which was never picked.
			Assert.Equal(new[] { true, true, true, true, false, true }, Answers());
			Assert.All(watchers, w => Assert.Equal("Seen", w.CurrentStateName));

			// A new run over the saved data; the hermit and watchers are rebuilt and must read
			// their progress back.
			StartDialogues(keepData: true);
			hermit = Hermit();
			watchers = Watchers();
			StandIn.RunFrames(3);
			Assert.Equal(new[] { true, true, true, true, false, true }, Answers());
			Assert.All(watchers, w => Assert.Equal("Seen", w.CurrentStateName));

			// What a later session adds is kept at the dialogue's level too: another character sees it.
			hermit.ShowDialogue(new CATContext(hermit.gameObject));
			StandIn.RunFrames(2);
			hermit.transform.Find("Riddle/Ask/Fire").GetComponent<DialogueResponse>().Select();
			StandIn.RunSeconds(1f);
			// A run under another character still sees the Fire answer, since the hermit's
			// progress is stored globally.
			StartDialogues(keepData: true, character: "Bob");
			Hermit();
			StandIn.RunFrames(3);
			Assert.Equal(new[] { true, true, true, true, true, true }, Answers());
		}

		[Fact]
		public void AfterAResetTheDialoguesRecordAgainAndWhatWasClearedStaysClearedAfterARestart()
		{
			StartDialogues();
			DialogueManager hermit = Hermit();
			StandIn.RunFrames(2);
			hermit.ShowDialogue(new CATContext(hermit.gameObject));
			StandIn.RunFrames(2);
			hermit.transform.Find("Riddle/Ask/Water").GetComponent<DialogueResponse>().Select();
			StandIn.RunSeconds(1f);

			Act<ResetDialogueAction>(hermit.gameObject);
			hermit.ShowDialogue(new CATContext(hermit.gameObject));
			StandIn.RunFrames(2);
			hermit.transform.Find("Riddle/Ask/Fire").GetComponent<DialogueResponse>().Select();
			StandIn.RunSeconds(1f);
			// After the reset only the new choice, Fire, is recorded; the earlier Water answer
			// stays cleared.
			Assert.Equal(new[] { true, true, true, false, true, true }, Answers());

			Act<ResetDialogueAction>(hermit.gameObject);
			StartDialogues(keepData: true);
			Hermit();
			StandIn.RunFrames(3);
			// The reset just before the restart must also be what is saved, so nothing answers
			// afterwards.
			Assert.All(Answers(), Assert.False);
		}

		[Fact]
		public void AResetInAResponsesOwnActionsIsNotWrittenBackByTheDelayedSaves()
		{
			StartDialogues();
			DialogueManager hermit = Hermit();
			// The reset is one of the Water response's own actions, so it runs while that response
			// is being chosen.
			Scene.Child<ResetDialogueAction>(hermit.transform.Find("Riddle/Ask/Water").gameObject, "Forget");
			StandIn.RunFrames(2);
			hermit.ShowDialogue(new CATContext(hermit.gameObject));
			StandIn.RunFrames(2);
			hermit.transform.Find("Riddle/Ask/Water").GetComponent<DialogueResponse>().Select();
			StandIn.RunSeconds(1f);

			StartDialogues(keepData: true);
			Hermit();
			StandIn.RunFrames(3);
			// All false after the restart, so the saves made after the choice did not restore the
			// cleared progress.
			Assert.All(Answers(), Assert.False);
		}

		[Fact]
		public void LineAndResponseTriggersDoNotFireForTheSameNamesInAnotherDialogue()
		{
			StartDialogues();
			StateMachine[] watchers =
			{
				QuestTests.Watcher<DialogueLineTrigger>(t => { t.dialogueID.value = "Prophecy"; t.lineName.value = "Foretell"; }),
				QuestTests.Watcher<DialgoueResponseTrigger>(t => { t.dialogueID.value = "Prophecy"; t.responseID.value = "Believe"; }),
			};
			DialogueManager charlatan = Npc("Charlatan");
			Response(Line(Talk(charlatan, "Scam"), "Foretell", "Riches await you!"), "Believe", exits: true);
			StandIn.RunFrames(2);

			charlatan.ShowDialogue(new CATContext(charlatan.gameObject));
			StandIn.RunFrames(2);
			charlatan.transform.Find("Scam/Foretell/Believe").GetComponent<DialogueResponse>().Select();
			StandIn.RunSeconds(1f);
			Assert.All(watchers, w => Assert.Equal("Waiting", w.CurrentStateName));
		}

		[Fact]
		public void HasDialogueAnswersForTheOverrideDialogueSetOnTheTarget()
		{
			StartDialogues();
			DialogueManager hermit = Hermit();
			Talk(hermit, "Farewell");
			// The watcher is made before the override, so it can only reach Seen when the override
			// is set.
			StateMachine watcher = QuestTests.Watcher<HasDialogueTrigger>(t => { t.target = new CATarget(CATargetType.Named, "Hermit"); t.dialogueID.value = "Farewell"; });
			StandIn.RunFrames(2);
			System.Func<string, bool> has = id => QuestTests.Passes<HasDialogueCondition>(c => { c.target = new CATarget(CATargetType.Named, "Hermit"); c.dialogueID.value = id; });
			Assert.False(has("Farewell"));

			// The override switches the hermit to Farewell, so HasDialogue answers for Farewell
			// and no longer for Riddle.
			Act<SetDialogueAction>(hermit.gameObject, a => a.dialogueName.value = "Farewell");
			Assert.True(has("Farewell"));
			Assert.False(has("Riddle"));
			Assert.Equal("Seen", watcher.CurrentStateName);
		}

		[Fact]
		public void TheWindowShowsTheLineNamesAndPlayerSpriteAndListsTheOfferedResponsesOneBelowTheOther()
		{
			DialogueService service = StartDialogues();
			Sprite ada = new Sprite();
			service.playerSprite.value = ada;
			GameObject window = service.defaultDialogWindow.value;
			GameObject face = new GameObject("Face", typeof(RectTransform), typeof(Image));
			face.transform.SetParent(window.transform, false);
			face.AddComponent<UIDialoguePlayerSpriteDataBind>();
			GameObject row = StandIn.NewPrefab("Row");
			row.AddComponent<Text>();
			row.AddComponent<UIDialogueResponseLineDataBind>();
			((RectTransform)row.transform).sizeDelta = new Vector2(100f, 40f);
			row.AddComponent<Button>();
			Scene.Child<DialogueResponseBehavior>(Scene.Child<State>(row, "Shown").gameObject, "Choose").target = new CATarget(CATargetType.Owner);
			row.AddComponent<StateMachine>().InitialState.value = "Shown";
			GameObject list = new GameObject("Responses", typeof(RectTransform), typeof(VerticalLayoutGroup));
			list.transform.SetParent(window.transform, false);
			list.transform.localPosition = new Vector3(100f, 100f, 0f);
			list.GetComponent<VerticalLayoutGroup>().spacing = 10f;
			list.AddComponent<UIDialogueResponsesLayoutGroupDataBind>().listPrefab = row;
			// The list offers a response only if that response's own "offered" value is true.
			Scene.Child<BoolValueCondition>(list, "Offered").targetValue = ValueTests.Named<BoolValue>(CATargetType.Owner, "offered");
			DialogueManager innkeeper = Npc("Innkeeper");
			DialogueLine order = Line(Talk(innkeeper, "Order"), "Order", "What will it be?");
			foreach (string drink in new[] { "Ale", "Wine", "Mead" })
			{
				DialogueResponse response = Response(order, drink);
				// Wine is marked not offered, so only Ale and Mead get rows.
				Scene.Child<BoolValueComponent>(response.gameObject, "offered").value = drink != "Wine";
				Say(response.gameObject, drink);
				response.gameObject.AddComponent<ValueHolder>();
			}
			StandIn.RunFrames(2);

			innkeeper.ShowDialogue(new CATContext(innkeeper.gameObject));
			StandIn.RunFrames(3);

			Assert.Equal("What will it be?", Shown("Line"));
			Assert.Equal("Innkeeper", Shown("Speaker"));
			Assert.Equal("Ada", Shown("Player"));
			Assert.Same(ada, GameObject.Find("DialogueWindow(Clone)/Face").GetComponent<Image>().sprite);
			Text[] rows = GameObject.Find("DialogueWindow(Clone)/Responses").GetComponentsInChildren<Text>();
			Assert.Equal(new[] { "Ale", "Mead" }, rows.Select(t => t.text));

			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			// The click at (100, 65) picks Mead, the second row, and its Say action writes "Mead".
			UIConditionTriggerTests.Click(100f, 65f);
			Assert.Equal("Mead", Said());
		}
	}
}
