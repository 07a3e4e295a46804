namespace EldeVia.CAT
{
	/** An action that grabs a single Vector2 at a specificed with from a generic list.**/
	public class GetVector2AtIndexAction : Values.GetAtIndex<UnityEngine.Vector2, Values.Vector2Value, Values.Vector2ListValue>
	{
	}
}
