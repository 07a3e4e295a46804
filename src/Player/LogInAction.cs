/*
 * A yield action that passes the username and password, read from the context, to
 * IPlayerService.LogIn and yields the returned Deferred. When there is no Conductor or no player
 * service, the action ends without doing anything. The outcome of the login is not read here.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.Player {

	[CATDescription("Logs in to an account with the supplied credentials.",
		"username: The user name to use.",
		"password: The password to use.")]
	[CATegory("Action/Player")]
	public class LogInAction : CATYieldAction {
		/// <summary>
		/// The username to log in with.
		/// </summary>
		public StringValue username;
		/// <summary>
		/// The password to log in with.
		/// </summary>
		public StringValue password;

		override protected IEnumerator DoAction(CATContext context) {
			var conductor = Conductor.GetConductor();
			if (conductor == null) {
				yield break;
			}
			var psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
			if (psvc == null) {
				yield break;
			}

			yield return psvc.LogIn(username.GetValue(context), password.GetValue(context));
		}

		/// <summary>
		/// Validates the action.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var ret = base.Validate();

			ret.AddRange(ValidateField("username"));
			ret.AddRange(ValidateField("password"));

			// Only a literal username is checked; an empty password passes validation.
			if (!username.IsReference && string.IsNullOrEmpty(username.value)) {
				ret.Add(ValidationResult.Error(this, "username", "username must not be empty."));
			}

			return ret;
		}

	}
}
