namespace EldeVia.CAT
{
	/** An action that grabs a single Vector3 at a specificed with from a generic list.**/
	public class GetVector3AtIndexAction : Values.GetAtIndex<UnityEngine.Vector3, Values.Vector3Value, Values.Vector3ListValue>
	{
	}
}
