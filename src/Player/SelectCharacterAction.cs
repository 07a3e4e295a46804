/*
 * A yield action that passes the character read from the context to IPlayerService.SelectCharacter
 * and yields the returned Deferred. When there is no Conductor or no player service, the action
 * ends without doing anything.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.Player {

	/// <summary>
	/// Selects a character to play as.
	/// </summary>
	[CATDescription("Selects a character to play as.",
		"character: The character to select.")]
	[CATegory("Action/Player")]
	public class SelectCharacterAction : CATYieldAction {
		/// <summary>
		/// The character to select.
		/// </summary>
		public CharacterValue character;

		override protected IEnumerator DoAction(CATContext context) {
			var conductor = Conductor.GetConductor();
			if (conductor == null) {
				yield break;
			}
			var psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
			if (psvc == null) {
				yield break;
			}

			yield return psvc.SelectCharacter(character.GetValue(context));
		}

		/// <summary>
		/// Validates the action.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var ret = base.Validate();

			ret.AddRange(ValidateField("character"));

			// A literal value must be set; a reference is checked only through ValidateField.
			if (!character.IsReference && character.value == null) {
				ret.Add(ValidationResult.Error(this, "character", "character must not be null."));
			}

			return ret;
		}

	}
}
