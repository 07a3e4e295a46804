/*
 * CAT value holding a list of characters, with an empty constructor and one that wraps a given
 * list.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.Player {

	[Serializable]
	public class CharacterListValue : CATValue<List<Character>> {
		public CharacterListValue() : base() { }
		public CharacterListValue(List<Character> val) : base(val) { }
	}

} // namespace
