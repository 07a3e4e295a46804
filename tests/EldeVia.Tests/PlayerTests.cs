/*
 * Tests the player service in two parts. The account set before start is announced once through
 * the global "OnLoggedIn" event and is seen by the logged-in condition and trigger. The character
 * actions create, list, select and delete a character for that account. SignedIn builds a fresh
 * Conductor with local storage and a player service under a username, and Run waits for it to
 * start. Watcher and Passes reuse the QuestTests helpers with no set-up.
 */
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
		/// <summary>
		/// These empty property types exist so that properties can be looked up by type.
		/// </summary>
		public class Strength : CharacterProperty { }
		public class Speed : CharacterProperty { }

		/// <summary>The Conductor with storage and a player service signed in as the given account.</summary>
		static PlayerService SignedIn(string username)
		{
			Conductor conductor = Scene.NewConductor();
			Scene.AddService<LocalStorageService>(conductor);
			PlayerService player = Scene.AddService<PlayerService>(conductor);
			// The username is set before the conductor starts. The second half uses an empty
			// username for nobody signed in.
			player.account.username = username;
			return player;
		}

		static void Run()
		{
			Assert.True(StandIn.RunUntil(() => Conductor.GetConductor().Started, 10));
		}

		static StateMachine Watcher<T>() where T : CATrigger
		{
			return QuestTests.Watcher<T>(t => { });
		}

		static bool Passes<T>() where T : CATCondition
		{
			return QuestTests.Passes<T>(c => { });
		}

		[Fact]
		public void TheAccountSetOnTheServiceIsAnnouncedAndSeenByTheLogInConditionAndTrigger()
		{
			List<object> announced = new List<object>();
			PlayerService player = SignedIn("ann");
			// The subscription comes before Run so that the announcement made at start is caught.
			CATEventManager.SubscribeGlobal("OnLoggedIn", e => announced.Add(e.data));
			StateMachine door = Watcher<LogInTrigger>();
			StateMachine portrait = Watcher<SelectCharacterTrigger>();
			Run();
			StandIn.RunFrames(3);

			Assert.Equal(new object[] { player.account }, announced);
			Assert.True(Passes<LoggedInCondition>());
			// A watcher moves from "Waiting" to "Seen" when its trigger fires.
			Assert.Equal("Seen", door.CurrentStateName);
			// Signed in, but no character chosen yet.
			Assert.False(Passes<SelectedCharacterCondition>());
			Assert.Equal("Waiting", portrait.CurrentStateName);

			// Nobody signed in: nothing announced and the condition fails.
			announced.Clear();
			// After this conductor starts with an empty username, the announced list must stay
			// empty.
			SignedIn("");
			Run();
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
			elf.properties.Add(ScriptableObject.CreateInstance<Speed>());
			// Warrior has only Strength, while Elf has Speed and Strength, so the lookups below
			// test both precedence and fallback.
			elf.properties.Add(ScriptableObject.CreateInstance<Strength>());
			player.races.Add(elf);
			Run();
			List<string> before = new List<string>();
			// Each entry is the current character id, then ">", then the character being selected.
			// The expected ">Hero" shows that the id is empty before the first selection.
			CATEventManager.SubscribeGlobal("BeforeSelectCharacter", e => before.Add(player.GetCharacterID() + ">" + ((Character)e.data).name));
			StateMachine portrait = Watcher<SelectCharacterTrigger>();

			// The lobby creates Hero, lists the account's characters and plays Hero.
			GameObject lobby = new GameObject("Lobby");
			Scene.Child<CharacterValueComponent>(lobby, "hero");
			Scene.Child<CharacterListValueComponent>(lobby, "characters");
			ValueHolder values = lobby.AddComponent<ValueHolder>();
			// Play runs Create, List and Select. Create saves to the owner's "hero" value, and
			// Select then reads that same value.
			ActionList play = Scene.Child<ActionList>(Scene.Child<State>(lobby, "Play").gameObject, "Play");
			Scene.Child<CreateCharacterAction>(play.gameObject, "Create").characterName.value = "Hero";
			play.GetComponentInChildren<CreateCharacterAction>().saveTo = ValueTests.Named<CharacterValue>(CATargetType.Owner, "hero");
			Scene.Child<GetCharactersAction>(play.gameObject, "List").target = ValueTests.Named<CharacterListValue>(CATargetType.Owner, "characters");
			Scene.Child<SelectCharacterAction>(play.gameObject, "Select").character = ValueTests.Named<CharacterValue>(CATargetType.Owner, "hero");
			ActionList quit = Scene.Child<ActionList>(Scene.Child<State>(lobby, "Quit").gameObject, "Quit");
			Scene.Child<DeleteCharacterAction>(quit.gameObject, "Delete").character = ValueTests.Named<CharacterValue>(CATargetType.Owner, "hero");
			Scene.Child<GetCharactersAction>(quit.gameObject, "List").target = ValueTests.Named<CharacterListValue>(CATargetType.Owner, "characters");
			StateMachine machine = lobby.AddComponent<StateMachine>();
			// With InitialState "Play", the lobby runs the Play actions when the machine starts.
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
			// The class's property comes before the race's, and the race's is read where the class has none.
			Assert.Same(warrior.properties[0], loaded.GetProperty<Strength>());
			Assert.Same(elf.properties[0], loaded.GetProperty<Speed>());

			// Quit deletes the hero and lists again, so the list is empty and no character stays
			// selected.
			machine.ChangeState("Quit", new CATContext(lobby));
			StandIn.RunFrames(5);
			Assert.Empty((List<Character>)values["characters"].GetGenericValue(new CATContext(lobby)));
			Assert.Null(player.GetCharacter());
			Assert.False(Passes<SelectedCharacterCondition>());
		}
	}
}
