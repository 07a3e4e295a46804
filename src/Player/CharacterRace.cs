/*
 * A ScriptableObject asset describing a character race: a localized name and description, plus a
 * list of CharacterProperty assets that Character.GetProperty consults.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.Player {

	[CreateAssetMenu(fileName = "Race", menuName = "CAT/Character Race", order = 1)]
	public class CharacterRace : ScriptableObject {
		public LocalizedValue raceName;
		public LocalizedValue description;

		public List<CharacterProperty> properties;

		/// <summary>
		/// Returns the first entry whose type is T or derives from T, in list order, or null if
		/// there is none.
		/// </summary>
		public T GetProperty<T>() where T : CharacterProperty {
			for (int i = 0; i < properties.Count; i++) {
				if ( properties[i] is T) {
					return properties[i] as T;
				}
			}
			return null;
		}

	}

	[Serializable]
	public class CharacterRaceValue : CATValue<CharacterRace> {

	}
}
