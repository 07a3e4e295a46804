/*
 * Component form of a CAT generic value holding a list of characters.
 */
using EldeVia.CAT.Values;

namespace EldeVia.Player {
	public class CharacterListValueComponent : CATGenericValueComponent<System.Collections.Generic.List<Character>> {

	}

} // namespace
