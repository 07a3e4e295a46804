/*
 * Holds one named disposition value and converts it to and from a string-keyed dictionary for
 * storage; SetState needs both keys, holding a string and an int, and throws otherwise.
 */
using System.Collections.Generic;
using EldeVia.Storage;

namespace EldeVia.RPG.Factions
{
    [System.Serializable]
    public class FactionDisposition
    {
        public string name;
        public int disposition;

        public Dictionary<string, object> GetState(IStorageService service)
        {
            return new Dictionary<string, object>()
            {
                {"name", this.name },
                {"disposition", this.disposition },
            };
        }

        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            this.name = (string)state["name"];
            this.disposition = (int)state["disposition"];
        }
    }
}
