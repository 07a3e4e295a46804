/*
 * Component form of a CAT generic value holding one Character.
 */
using EldeVia.CAT.Values;

namespace EldeVia.Player {
	public class CharacterValueComponent : CATGenericValueComponent<Character> {
		
	}

} // namespace
