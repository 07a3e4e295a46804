/*
 * Player service contract. It gives the current account and character ids and objects. Login and
 * the character list, create, delete and select operations return a Deferred. Character classes
 * and races are looked up by name, alongside a call for the character definition.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Player
{
    public interface IPlayerService : IService, ICATEventManager
    {
        string GetAccountID();
        string GetCharacterID();
        Account GetAccount();
        Character GetCharacter();
        /// <summary>
        /// Returns a Deferred instead of an Account, as the other account and character operations
        /// here do.
        /// </summary>
        Deferred LogIn(string username, string password);
        Deferred GetCharacters();
        Deferred CreateCharacter(string name);
        Deferred DeleteCharacter(Character character);
        Deferred SelectCharacter(Character character);
        CharacterClass GetCharacterClass(string className);
        CharacterRace GetCharacterRace(string raceName);
        CharacterDefinition GetCharacterDefinition();
    }
}
