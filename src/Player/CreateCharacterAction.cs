using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.Player {

	/// <summary>
	/// Creates a new character for the logged in account.
	/// </summary>
	[CATDescription("Creates a new character for the logged in account.",
		"characterName: Name of the new character.",
		"saveTo: An optional value to save the newly created character to.")]
	[CATegory("Action/Player")]
	public class CreateCharacterAction : CATYieldAction {
		/// <summary>
		/// The name of the new character.
		/// </summary>
		public StringValue characterName;
		/// <summary>
		/// An optional value to save the character to.
		/// </summary>
		public CharacterValue saveTo;

		override protected IEnumerator DoAction(CATContext context) {
			// With no Conductor or player service, the action ends at once and saveTo is left
			// untouched.
			var conductor = Conductor.GetConductor();
			if (conductor == null) {
				yield break;
			}
			var psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
			if (psvc == null) {
				yield break;
			}

			var dfrd = psvc.CreateCharacter(characterName.GetValue(context));
			yield return dfrd;
			// Runs after the creation deferred completes. A result that is not a Character stores
			// null.
			saveTo.SetValue(context, dfrd.result as Character);
		}

		/// <summary>
		/// Validates the action.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var ret = base.Validate();

			ret.AddRange(ValidateField("characterName"));
			ret.AddRange(ValidateField("saveTo"));

			// A literal name must be non-empty; a reference is only read at run time.
			if (!characterName.IsReference && string.IsNullOrEmpty(characterName.value)) {
				ret.Add(ValidationResult.Error(this, "characterName", "characterName must not be empty."));
			}

			return ret;
		}

	}
}
