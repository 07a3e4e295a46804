/*
 * Checks the local storage service through IStorageService. It saves, loads and deletes single
 * items and keeps a list of items in one file per type. Single items are written as Type.tfs in a
 * folder named by their storage key under Application.persistentDataPath. Loading an item that was
 * never saved resolves to a null result, not an error. The second test adds OnePlayer, so a
 * character is saved under the account folder it names and is then removed with DeleteListItem.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using EldeVia.Player;
using EldeVia.Quests;
using EldeVia.CAT;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class StorageTests
	{
		[Fact]
		public void SavedItemsAndListsComeBackFromTheDataFolder()
		{
			Conductor conductor = Scene.Start(typeof(LocalStorageService));
			IStorageService storage = conductor.GetLocalServiceByInterface<IStorageService>();

			// One item: saved under the folder its storage key (username) names.
			Account ann = new Account { username = "ann", email = "ann@example.org", nickname = "Annie" };
			// Save's Deferred has already resolved when it returns, so its result is read with no
			// frames run.
			Assert.Equal(true, storage.Save(ann).result);
			// The username becomes the folder name and the type name the file name.
			string path = Path.Combine(Application.persistentDataPath, "ann", "Account.tfs");
			Assert.True(File.Exists(path));

			Account loaded = storage.Load<Account>(new List<string> { "ann" }).result as Account;
			Assert.NotNull(loaded);
			Assert.Equal("ann@example.org", loaded.email);
			Assert.Equal("Annie", loaded.nickname);

			// Never saved: null, not an error.
			Deferred missing = storage.Load<Account>(new List<string> { "bob" });
			// called is true at once, so the load has finished, and its result is null for an item
			// never saved.
			Assert.True(missing.called);
			Assert.Null(missing.result);

			Assert.Equal(true, storage.Delete(ann).result);
			Assert.False(File.Exists(path));
			Assert.Null(storage.Load<Account>(new List<string> { "ann" }).result);

			// A list: one file for the type, one entry per item.
			storage.UpdateListItem(new CompletedQuest("Rats"));
			storage.UpdateListItem(new CompletedQuest("Wolves"));
			// Updating the same quest again replaces its entry, so the list holds two entries, not
			// three.
			storage.UpdateListItem(new CompletedQuest("Rats"));
			// LoadList with no keys reads the whole list. Names sorts the names, so the stored
			// order does not matter.
			Assert.Equal(new[] { "Rats", "Wolves" }, Names(storage.LoadList<CompletedQuest>(new List<string>()).result));

			// A new CompletedQuest with the same name is enough to remove the stored entry.
			storage.DeleteListItem(new CompletedQuest("Rats"));
			Assert.Equal(new[] { "Wolves" }, Names(storage.LoadList<CompletedQuest>(new List<string>()).result));
		}

		[Fact]
		public void AnAccountsCharacterIsSavedUnderTheAccountsFolder()
		{
			Conductor conductor = Scene.Start(typeof(LocalStorageService), typeof(OnePlayer));

			Character hero = new Character { name = "Hero", title = "the Brave" };
			// The character saves itself through the started services. The file path shows it went
			// under the account ID that OnePlayer gives.
			Deferred saved = hero.Save();

			Assert.Equal(true, saved.result);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "acct1", "Character.tfs")));
			Character loaded = Character.Load("Hero").result as Character;
			Assert.Equal("Hero", loaded.name);
			// Characters are removed with DeleteListItem; afterwards a load by name returns null.
			Assert.Equal(true, conductor.GetLocalServiceByInterface<IStorageService>().DeleteListItem(hero).result);
			Assert.Null(Character.Load("Hero").result);
		}

		static List<string> Names(object list)
		{
			List<string> names = new List<string>();
			// Unboxes the result as a list of quests; any other type throws here.
			foreach (CompletedQuest quest in (List<CompletedQuest>)list)
				names.Add(quest.name);
			names.Sort();
			return names;
		}
	}

	/// <summary>A player service signed in as account "acct1" with character "Hero".</summary>
	public class OnePlayer : ServiceBehaviour, IPlayerService
	{
		public void Initialize(Conductor conductor) { }
		public Deferred Stop() { return Deferred.Succeed(true); }
		/// <summary>
		/// Only the two IDs carry values. Stop succeeds, Initialize does nothing and the other
		/// calls return null.
		/// </summary>
		public string GetAccountID() { return "acct1"; }
		public string GetCharacterID() { return "Hero"; }
		public Account GetAccount() { return null; }
		public Character GetCharacter() { return null; }
		public Deferred LogIn(string username, string password) { return null; }
		public Deferred GetCharacters() { return null; }
		public Deferred CreateCharacter(string name) { return null; }
		public Deferred DeleteCharacter(Character character) { return null; }
		public Deferred SelectCharacter(Character character) { return null; }
		public CharacterClass GetCharacterClass(string className) { return null; }
		public CharacterRace GetCharacterRace(string raceName) { return null; }
		public CharacterDefinition GetCharacterDefinition() { return null; }
	}
}
