/*
 * Distinguishes normal abilities from passive ones; Normal is the zero default.
 */
namespace EldeVia.RPG.Abilities
{
    public enum AbilityType { Normal, Passive}
}
