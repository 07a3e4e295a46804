using EldeVia.Quests;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Wrapper class to allow inspector view of enums even without the enum definition.
    /// </summary>
    [System.Serializable]
    public class EnumString
    {
        /// <summary>
        /// The text value of this enum string.
        /// </summary>
        public string value;

        /// <summary>
        /// The type of enum that this string represents.
        /// </summary>
        public System.Type type;

        /// <summary>
        /// Is this enum string null or empty?
        /// </summary>
        public bool IsEmpty
        {
            // Treats both null and "" as empty.
            get { return string.IsNullOrEmpty(value); }
        }

        /// <summary>
        /// Returns true if the given text equals the text value of this enum string.
        /// </summary>
        /// <param name="text">A string to compare.</param>
        /// <returns></returns>
        public bool Matches(string text)
        {
            // Throws when the value is null, so check IsEmpty first.
            return value.Equals(text);
        }

    }

    /// <summary>
    /// A string for use as a state, requiring no definition of enums.
    /// </summary>
    [System.Serializable]
    public class EnumState : EnumString
    {
        public EnumState()
        {
            // Records the enum type for the inspector; the string itself is not checked against
            // it.
            type = typeof(State);
        }
    }

    /// <summary>
    /// A string for use wiith quests, requiring no definition of enums.
    /// </summary>
    [System.Serializable]
    public class EnumStage : EnumString
    {
        public EnumStage()
        {
            type = typeof(Stage);
        }
    }
}
