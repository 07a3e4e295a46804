using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.Player {

	/// <summary>
	/// Retrieves the list of characters for the logged in account.
	/// </summary>
	[CATDescription("Retrieves the list of characters for the logged in account.",
		"target: The character list to save the results to.")]
	[CATegory("Action/Player")]
	public class GetCharactersAction : CATYieldAction {
		/// <summary>
		/// The character list to save the results to.
		/// </summary>
		public CharacterListValue target;

		override protected IEnumerator DoAction(CATContext context) {
			// A missing Conductor or service ends the action and leaves target unchanged.
			var conductor = Conductor.GetConductor();
			if (conductor == null) {
				yield break;
			}
			var psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
			if (psvc == null) {
				yield break;
			}

			var dfrd = psvc.GetCharacters();
			yield return dfrd;
			// A result that is not a List of Character stores null.
			target.SetValue(context, dfrd.result as List<Character>);
		}

		/// <summary>
		/// Validates the action.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var ret = base.Validate();

			ret.AddRange(ValidateField("target"));

			// A literal target is always rejected, so the list is always written through a
			// reference.
			if (!target.IsReference) {
				ret.Add(ValidationResult.Error(this, "target", "target must be a reference."));
			}

			return ret;
		}

	}
}
