using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Player;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class PlayerTests
	{
		public class Strength : CharacterProperty { }

		/// <summary>The Conductor with storage and a player service signed in as the given account.</summary>
		static PlayerService SignedIn(string username)
		{
			Conductor conductor = Scene.NewConductor();
			Scene.AddService<LocalStorageService>(conductor);
			PlayerService player = Scene.AddService<PlayerService>(conductor);
			player.account.username = username;
			return player;
		}

		static void Run(PlayerService player)
		{
			Assert.True(StandIn.RunUntil(() => Conductor.GetConductor().Started, 10));
		}

		/// <summary>A machine that goes from "Waiting" to "Seen" when the trigger fires.</summary>
		static StateMachine Watcher<T>(string name) where T : CATrigger
		{
			GameObject go = new GameObject(name);
			Scene.Child<State>(go, "Waiting");
			Scene.Child<State>(go, "Seen");
			TriggeredAction on = Scene.Child<TriggeredAction>(go.transform.Find("Waiting").gameObject, "On " + name);
			Scene.Child<T>(on.gameObject, name);
			ChangeStateAction see = Scene.Child<ChangeStateAction>(on.gameObject, "See");
			see.target = new CATarget(CATargetType.Owner);
			see.stateName.value = "Seen";
			StateMachine machine = go.AddComponent<StateMachine>();
			machine.InitialState.value = "Waiting";
			return machine;
		}

		static bool Passes<T>() where T : CATCondition
		{
			T condition = new GameObject(typeof(T).Name).AddComponent<T>();
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		[Fact]
		public void TheAccountSetOnTheServiceIsAnnouncedAndSeenByTheLogInConditionAndTrigger()
		{
			List<object> announced = new List<object>();
			PlayerService player = SignedIn("ann");
			CATEventManager.SubscribeGlobal("OnLoggedIn", e => announced.Add(e.data));
			StateMachine door = Watcher<LogInTrigger>("Door");
			StateMachine portrait = Watcher<SelectCharacterTrigger>("Portrait");
			Run(player);
			StandIn.RunFrames(3);

			Assert.Equal(new object[] { player.account }, announced);
			Assert.True(Passes<LoggedInCondition>());
			Assert.Equal("Seen", door.CurrentStateName);
			// Signed in, but no character chosen yet.
			Assert.False(Passes<SelectedCharacterCondition>());
			Assert.Equal("Waiting", portrait.CurrentStateName);

			// Nobody signed in: nothing announced and the condition fails.
			announced.Clear();
			Run(SignedIn(""));
			Assert.Empty(announced);
			Assert.False(Passes<LoggedInCondition>());
		}

		[Fact]
		public void CharactersAreCreatedListedSelectedAndDeletedByTheActions()
		{
			PlayerService player = SignedIn("ann");
			CharacterClass warrior = ScriptableObject.CreateInstance<CharacterClass>();
			warrior.name = "Warrior";
			warrior.properties.Add(ScriptableObject.CreateInstance<Strength>());
			player.classes.Add(warrior);
			CharacterRace elf = ScriptableObject.CreateInstance<CharacterRace>();
			elf.name = "Elf";
			player.races.Add(elf);
			Run(player);
			List<string> before = new List<string>();
			CATEventManager.SubscribeGlobal("BeforeSelectCharacter", e => before.Add(player.GetCharacterID() + ">" + ((Character)e.data).name));
			StateMachine portrait = Watcher<SelectCharacterTrigger>("Portrait");

			// The lobby creates Hero, lists the account's characters and plays Hero.
			GameObject lobby = new GameObject("Lobby");
			Scene.Child<CharacterValueComponent>(lobby, "hero");
			Scene.Child<CharacterListValueComponent>(lobby, "characters");
			ValueHolder values = lobby.AddComponent<ValueHolder>();
			ActionList play = Scene.Child<ActionList>(Scene.Child<State>(lobby, "Play").gameObject, "Play");
			Scene.Child<CreateCharacterAction>(play.gameObject, "Create").characterName.value = "Hero";
			play.GetComponentInChildren<CreateCharacterAction>().saveTo = ValueTests.Named<CharacterValue>(CATargetType.Owner, "hero");
			Scene.Child<GetCharactersAction>(play.gameObject, "List").target = ValueTests.Named<CharacterListValue>(CATargetType.Owner, "characters");
			Scene.Child<SelectCharacterAction>(play.gameObject, "Select").character = ValueTests.Named<CharacterValue>(CATargetType.Owner, "hero");
			ActionList quit = Scene.Child<ActionList>(Scene.Child<State>(lobby, "Quit").gameObject, "Quit");
			Scene.Child<DeleteCharacterAction>(quit.gameObject, "Delete").character = ValueTests.Named<CharacterValue>(CATargetType.Owner, "hero");
			Scene.Child<GetCharactersAction>(quit.gameObject, "List").target = ValueTests.Named<CharacterListValue>(CATargetType.Owner, "characters");
			StateMachine machine = lobby.AddComponent<StateMachine>();
			machine.InitialState.value = "Play";
			StandIn.RunFrames(5);

			Character hero = (Character)values["hero"].GetGenericValue(new CATContext(lobby));
			List<Character> listed = (List<Character>)values["characters"].GetGenericValue(new CATContext(lobby));
			Assert.Equal(new[] { "Hero" }, listed.ConvertAll(c => c.name));
			Assert.Same(hero, player.GetCharacter());
			Assert.Equal(new[] { ">Hero" }, before);
			Assert.True(Passes<SelectedCharacterCondition>());
			Assert.Equal("Seen", portrait.CurrentStateName);

			// Class and race are saved by name and found again by name when the list is read.
			hero.characterClass = warrior;
			hero.characterRace = elf;
			hero.Save();
			Character loaded = (Character)Character.Load("Hero").result;
			Assert.Same(warrior, loaded.characterClass);
			Assert.Same(elf, loaded.characterRace);
			Assert.IsType<Strength>(loaded.GetProperty<Strength>());

			machine.ChangeState("Quit", new CATContext(lobby));
			StandIn.RunFrames(5);
			Assert.Empty((List<Character>)values["characters"].GetGenericValue(new CATContext(lobby)));
			Assert.Null(player.GetCharacter());
		}
	}
}
