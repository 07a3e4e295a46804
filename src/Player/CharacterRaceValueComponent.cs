/*
 * Holds a CharacterRace value through the generic CAT value component and adds no members of its
 * own.
 */
using EldeVia.CAT.Values;

namespace EldeVia.Player
{
    public class CharacterRaceValueComponent : CATGenericValueComponent<CharacterRace>
    {

    }
}
