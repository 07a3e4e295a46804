/*
 * A yield action that asks the IPlayerService to delete the character read from the context and
 * yields the returned Deferred. When there is no Conductor or no player service, the action ends
 * without doing anything.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.Player {

	/// <summary>
	/// Deletes a new character from the logged in account.
	/// </summary>
	[CATDescription("Deletes a new character from the logged in account.",
		"character: The character to delete.")]
	[CATegory("Action/Player")]
	public class DeleteCharacterAction : CATYieldAction {
		/// <summary>
		/// The character to delete.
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

			// The Deferred is yielded to the coroutine runner, and its result is not read.
			yield return psvc.DeleteCharacter(character.GetValue(context));
		}

		/// <summary>
		/// Validates the action.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var ret = base.Validate();

			ret.AddRange(ValidateField("character"));

			// A literal value must be set; a reference is checked only through ValidateField,
			// since its value is known only at run time.
			if (!character.IsReference && character.value == null) {
				ret.Add(ValidationResult.Error(this, "character", "character must not be null."));
			}

			return ret;
		}

	}
}
