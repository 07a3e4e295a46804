/*
 * Stores a completed quest as its name string through the storage interface. The key list and the
 * saved state both hold the generic character-level entries plus "name". Restoring reads back only
 * "name".
 */
using System.Collections.Generic;
using UnityEngine;           
using UnityEngine.UI;
using EldeVia.Storage;

namespace EldeVia.Quests
{
    public class CompletedQuest : IStorable
    {
        public string name;
        public CompletedQuest ()  { }
        public CompletedQuest(string nm)  {name = nm;}
        public string GetTypeName(IStorageService service)  { return "CompletedQuest";  }
        public List <string> GetStorageKeys (IStorageService service)
        {
            List<string> list = StorageUtilities.GetGenericStorageKeys (StorageLevel.Character);
            // This matches the "name" entry that GetState writes.
            list.Add ("name");
            return list;
        }
        public Dictionary<string, object> GetState (IStorageService service)
        {
            var state = new Dictionary<string, object>();
            StorageUtilities.AddGenericStorageKeys(StorageLevel.Character, state);
            state["name"] = name;
            return state;
        }
        public void SetState (IStorageService service, Dictionary<string, object> state)
        {
            // This throws if "name" is missing or is not a string, and any generic keys in the
            // state are ignored.
            name = (string)state["name"];  
        }
    }
}
