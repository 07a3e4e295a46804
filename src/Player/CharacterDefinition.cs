/*
 * A serializable list of character properties with a lookup by property type.
 */
using EldeVia.CAT;

namespace EldeVia.Player
{
    [System.Serializable]
    public class CharacterDefinition
    {
        public System.Collections.Generic.List<CharacterProperty> properties;

        /// <summary>
        /// Scans the list in order and returns the first property that is a T or a subtype of T. It
        /// returns null when nothing matches or when the list is empty.
        /// </summary>
        public T GetProperty<T>() where T : CharacterProperty
        {
            for (int i = 0; i < this.properties.Count; i++)
            {
                if (this.properties[i] is T)
                {
                    return this.properties[i] as T;
                }
            }
            return null;
        }
    }
}
