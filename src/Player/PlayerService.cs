/*
 * A local player service that keeps the current account, the selected character, the character
 * definition, and the class and race lists in serialized fields. Initialize waits for the
 * conductor to finish initializing, then announces a preset character and account through the
 * global events that the player triggers subscribe to. Listing and deleting characters go through
 * the local storage service when one exists; otherwise they fall back to in-memory results.
 * Creating a character saves it through the character itself. Both creation and deletion raise
 * CharactersChanged after storage finishes.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.Player
{
    [CATegory("Services")]
    public class PlayerService : ServiceBehaviour, IPlayerService
    {
        public Account account;
        public Character character;
        public CharacterDefinition characterDefinition;
        public List<CharacterClass> classes;
        public List<CharacterRace> races;
        
        //
        // Public Functions
        //

        public void Initialize(Conductor conductor)
        {
            // This callback runs once the conductor reports initialization. OnSelectCharacter is
            // raised before OnLoggedIn, and each event is raised only when its name is non-empty.
            conductor.CallOnInitialized(delegate (Conductor c)
            {
                if (!string.IsNullOrEmpty(character.name))
                {
                    CATEventManager.FireGlobalEvent(this.gameObject, "OnSelectCharacter", character);
                }
                if (!string.IsNullOrEmpty(account.username))
                {
                    CATEventManager.FireGlobalEvent(this.gameObject, "OnLoggedIn", account);
                }
            });
        }

        public Deferred Stop()
        {
            return null;
        }

        /// <summary>
        /// The account username serves as the account ID, and the result is null when no account is
        /// set. LogInTrigger treats any non-empty value as logged in.
        /// </summary>
        public string GetAccountID()
        {
            return this.account == null ? null : this.account.username;
        }

        /// <summary>
        /// The character name serves as the character ID, and the result is null when no character
        /// is set. SelectCharacterTrigger treats any non-empty value as selected.
        /// </summary>
        public string GetCharacterID()
        {
            return this.character == null ? null : this.character.name;
        }

        public Account GetAccount()
        {
            return account;
        }

        public Character GetCharacter()
        {
            return character;
        }

        public CharacterDefinition GetCharacterDefinition()
        {
            return characterDefinition;
        }

        public Deferred LogIn(string username, string password)
        {
            throw new System.NotImplementedException("Log In is not supported in this IPlayerService implementation.");
        }

        /// <summary>
        /// If there is no conductor or no storage service, this succeeds at once with a one-element
        /// list holding the current character, which may be null. Otherwise it loads the Character
        /// list stored under the account-level generic storage keys.
        /// </summary>
        public Deferred GetCharacters()
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Succeed(new List<Character>() { this.character });
            }

            IStorageService storageService = conductor.GetLocalServiceByInterface<IStorageService>();
            if (storageService == null)
            {
                return Deferred.Succeed(new List<Character>() { this.character });
            }

            List<string> keyComponents = StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Account);
            return storageService.LoadList<Character>(keyComponents, null, null);
        }

        /// <summary>
        /// The local variable shadows the field, so creating a character does not select it. The
        /// save callback raises CharactersChanged and replaces the save result with the new
        /// character.
        /// </summary>
        public Deferred CreateCharacter(string name)
        {
            Character character = new Character();
            character.name = name;

            return character.Save().AddCallback(delegate (object res, object[] args)
            {
                CATEventManager.FireGlobalEvent(this.gameObject, "CharactersChanged");
                return character;
            });
        }

        /// <summary>
        /// The fallback paths succeed with a list holding the given character and change neither
        /// storage nor the selected character. With storage available, the selection is cleared
        /// when it equals the given character, and only then is the delete started.
        /// CharactersChanged fires after the delete, and the delete result passes through
        /// unchanged.
        /// </summary>
        public Deferred DeleteCharacter(Character character)
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Succeed(new List<Character>() { character });
            }

            IStorageService storageService = conductor.GetLocalServiceByInterface<IStorageService>();
            if (storageService == null)
            {
                return Deferred.Succeed(new List<Character>() { character });
            }

            if (this.character == character)
            {
                this.character = null;
            }

            return storageService.DeleteListItem(character).AddCallback(delegate (object res, object[] args)
            {
                CATEventManager.FireGlobalEvent(this.gameObject, "CharactersChanged");
                return res;
            });
        }

        /// <summary>
        /// BeforeSelectCharacter fires while the previous character is still set, and
        /// OnSelectCharacter fires after the field changes. The call succeeds at once with the
        /// chosen character.
        /// </summary>
        public Deferred SelectCharacter(Character character)
        {
            CATEventManager.FireGlobalEvent(this.gameObject, "BeforeSelectCharacter", character);
            this.character = character;
            CATEventManager.FireGlobalEvent(this.gameObject, "OnSelectCharacter", character);
            return Deferred.Succeed(character);
        }

        /// <summary>
        /// Linear search that returns the first class whose name matches exactly, or null if none
        /// does. GetCharacterRace runs the same search over races.
        /// </summary>
        public CharacterClass GetCharacterClass(string className)
        {
            for (int i = 0; i < classes.Count; i++)
            {
                if (classes[i].name == className)
                {
                    return classes[i];
                }
            }
            return null;
        }

        public CharacterRace GetCharacterRace(string raceName)
        {
            for (int i = 0; i < races.Count; i++)
            {
                if (races[i].name == raceName)
                {
                    return races[i];
                }
            }
            return null;
        }
    }
}
