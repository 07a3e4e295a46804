/*
 * Two area triggers watch area-change events and report when the player enters or leaves a chosen
 * area. Each finds the area service through the conductor. It may fire once at start, then
 * subscribes to a global event whose handler compares area IDs. Fire(true) is sent on a move into
 * the matching state and Fire(false) on a move out of it, so repeated events in the same state
 * stay silent. StopListening drops the subscription before the base class stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Areas
{
	[CATegory("Trigger/Area")]
	[CATDescription("Fires when the player is in a specific area.", "areaID: The ID of the area to check.")]
	public class EnterAreaTrigger : CATrigger
	{
		/// <summary>
		/// Area to watch, which is either a literal ID or a reference resolved against the context
		/// on every check.
		/// </summary>
		public StringValue areaID;

		public override bool ReloadOnAreaChange { get { return false; } }

		private EventSubscription subscription;

		/// <summary>
		/// A second call while already listening goes straight to the base class, so no second
		/// global subscription is created. Without a conductor or area service, nothing is
		/// subscribed and the base result is returned.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening == true)
			{
				return base.StartListening(context, callback);
			}

			Deferred result = base.StartListening(context, callback);

			Conductor conductor = Conductor.GetConductor();
			if (conductor == null) {
				return result;
			}

			IAreaService asvc = conductor.GetLocalServiceByInterface<IAreaService>();
			if (asvc == null) {
				return result;
			}

			// With checkOnStart, a player already in the area fires at once instead of waiting for
			// the next change.
			if (checkOnStart == true && asvc.GetAreaID() == areaID.GetValue(context) == true)
			{
				Fire(true, new List<GameObject>());
			}

			subscription = CATEventManager.SubscribeGlobal("OnAreaChange", (evt) =>
			{
				// The ID is read again on each event, so a referenced value that changes later
				// takes effect. An empty ID fires true on every change.
				string areaIDValue = areaID.GetValue(context);
				if (string.IsNullOrEmpty(areaIDValue))
				{
					Fire(true, new List<GameObject>());
					return;
				}

				// The event data is taken to be the Area just entered, so its ID is the new area.
				bool isAreaCorrect = (evt.data as Area).areaID == areaIDValue;

				// For example, with areaID "town" and triggered false, entering "town" fires true
				// and a later move to "forest" fires false.
				if (triggered == false && isAreaCorrect == true)
				{
					Fire(true, new List<GameObject>());
				} else if (triggered == true && isAreaCorrect == false) {
					Fire(false, new List<GameObject>());
				}
			});

			return result;
		}

		public override void StopListening()
		{
			// The subscription is null if StartListening returned before subscribing.
			if (subscription != null) {
				subscription.Unsubscribe();
			}
			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("areaID"));
			// Only a literal can be checked here, because a reference's value is known only at run
			// time.
			if (areaID.IsReference == false)
			{
				if (string.IsNullOrEmpty(areaID.value))
				{
					result.Add(ValidationResult.Error(this, "areaID", "areaID must not be empty."));
				}
			}

			return result;
		}
	}

	[CATegory("Trigger/Area")]
	[CATDescription("Fires when the player leaves a specific area.", "areaID: The ID of the area to check.")]
	public class LeaveAreaTrigger : CATrigger
	{
		public StringValue areaID;

		public override bool ReloadOnAreaChange { get { return false; } }

		private EventSubscription subscription;

		/// <summary>
		/// Same flow as the enter trigger, but it listens to "BeforeAreaChange" and asks the
		/// service for the area that is about to be left.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening == true)
			{
				return base.StartListening(context, callback);
			}

			Deferred result = base.StartListening(context, callback);

			Conductor conductor = Conductor.GetConductor();
			if (conductor == null) {
				return result;
			}

			IAreaService asvc = conductor.GetLocalServiceByInterface<IAreaService>();
			if (asvc == null) {
				return result;
			}

			// Fires at start when the player is anywhere other than the watched area.
			if (checkOnStart == true && asvc.GetAreaID() != areaID.GetValue(context) == true)
			{
				Fire(true, new List<GameObject>());
			}

			subscription = CATEventManager.SubscribeGlobal("BeforeAreaChange", (evt) =>
			{
				string areaIDValue = areaID.GetValue(context);
				if (string.IsNullOrEmpty(areaIDValue))
				{
					Fire(true, new List<GameObject>());
					return;
				}

				// The service is read while the old area is still current, so a match means the
				// player is leaving it right now.
				bool isAreaCorrect = asvc.GetAreaID() == areaIDValue;

				if (triggered == false && isAreaCorrect == true)
				{
					Fire(true, new List<GameObject>());
				} else if (triggered == true && isAreaCorrect == false) {
					Fire(false, new List<GameObject>());
				}
			});

			return result;
		}

		public override void StopListening()
		{
			if (subscription != null) {
				subscription.Unsubscribe();
			}
			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("areaID"));
			if (areaID.IsReference == false)
			{
				if (string.IsNullOrEmpty(areaID.value))
				{
					result.Add(ValidationResult.Error(this, "areaID", "areaID must not be empty."));
				}
			}

			return result;
		}
	}
}
