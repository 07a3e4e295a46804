using UnityEngine;
using EldeVia.CAT;
using EldeVia.Extensions;

namespace EldeVia.Player {
	public class CharacterProperty : ScriptableObject {
		
	}

} // namespace
