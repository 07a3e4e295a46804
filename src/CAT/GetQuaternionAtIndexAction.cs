namespace EldeVia.CAT
{
	/** An action that grabs a single quaternion at a specificed with from a generic list.**/
	public class GetQuaternionAtIndexAction : Values.GetAtIndex<UnityEngine.Quaternion, Values.QuaternionValue, Values.QuaternionListValue>
	{
	}
}
