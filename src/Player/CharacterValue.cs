/*
 * CAT value holding one Character, with an empty constructor and a wrapping one.
 */
using System;
using EldeVia.CAT.Values;

namespace EldeVia.Player {
	[Serializable]
	public class CharacterValue : CATValue<Character> {
		public CharacterValue() : base() { }
		public CharacterValue(Character val) : base(val) { }
	}

} // namespace
