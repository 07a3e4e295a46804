/*
 * Empty base type; class and race lookups match properties by their concrete subtype.
 */
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.Player {
	public class CharacterProperty : ScriptableObject {
		
	}

} // namespace
