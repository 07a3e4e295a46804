namespace EldeVia.CAT
{
	/** An action that grabs a single layermask at a specificed with from a generic list.**/
	public class GetLayerMaskAtIndexValue : Values.GetAtIndex<UnityEngine.LayerMask, Values.LayerMaskValue, Values.LayerMaskListValue>
	{
	}
}
