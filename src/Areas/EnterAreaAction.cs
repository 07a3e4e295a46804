/*
 * Moves the player into an area as a yielding scripted action: it looks up the area and realm
 * services through the conductor, resolves the realm, then yields on the area service's entry
 * call, stopping early if the conductor or area service is missing. Validation also reports an
 * empty literal area ID.
 */
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.Areas
{
	/// <summary>
	/// Immediately enter a new area.
	/// </summary>
	[CATegory("Action/Area")]
	[CATDescription("Immediately enter a new area.", new string[] { "areaID: The ID of the new area.","realmID: The ID of the realm the area is in. Blank if using the current realm", "doorName: The name of the door whose transform at which to place the player." })]
	public class EnterAreaAction : CATYieldAction
	{
		public CAT.Values.StringValue        areaID;
		public CAT.Values.StringValue        realmID;
		public CAT.Values.StringValue        doorName = new CAT.Values.StringValue("DefaultDoor");
		
		protected override System.Collections.IEnumerator DoAction(CATContext context)
		{
			var cdtr = Conductor.GetConductor();
			if(cdtr == null)
				yield break;
			
			var asvc = cdtr.GetLocalServiceByInterface<IAreaService>();
			var rsvc = cdtr.GetLocalServiceByInterface<Realms.IRealmService>();
			
			if(asvc == null)
				yield break;

			// The realm field wins when it is a reference or holds a non-empty literal; otherwise
			// the realm service supplies the current realm.
			string realmVal = realmID.IsReference || !string.IsNullOrEmpty(realmID.value) ? realmID.GetValue(context) : rsvc.GetRealmID();
			yield return asvc.EnterArea(realmVal, areaID.GetValue(context), doorName.GetValue(context));
		}
		
		public override System.Collections.Generic.List<ValidationResult> Validate()
		{
			var baseResult = base.Validate();
			baseResult.AddRange(ValidateField("areaID"));
			baseResult.AddRange(ValidateField("realmID"));
			
			// Only literal values are checked here, so a reference area ID passes this check.
			if (!areaID.IsReference && string.IsNullOrEmpty(areaID.value))
			{
				baseResult.Add(ValidationResult.Error(this, "areaID", "areaID must not be empty."));
			}
			
			return baseResult;
		}
	}
}
