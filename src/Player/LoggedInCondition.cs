/*
 * A condition that reports whether an account is logged in, judged by a non-empty account ID from
 * the player service. A missing Conductor or service gives a succeeded false, so the returned
 * Deferred always succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Player {

	[CATDescription("Checks if the player has logged in.")]
	[CATegory("Condition/Player")]
	public class LoggedInCondition : CATCondition {

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets) {
			var cond = Conductor.GetConductor();
			if (cond == null) {
				return Deferred.Succeed(false);
			}
			var playerService = cond.GetLocalServiceByInterface<IPlayerService>();
			if (playerService == null) {
				return Deferred.Succeed(false);
			}
			return Deferred.Succeed(!string.IsNullOrEmpty(playerService.GetAccountID()));
		}
	}
}
