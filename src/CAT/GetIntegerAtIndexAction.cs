namespace EldeVia.CAT
{
	/** An action that grabs a single integer at a specificed with from a generic list.**/
	public class GetIntegerAtIndexAction : Values.GetAtIndex<int, Values.IntegerValue, Values.IntegerListValue>
	{
	}
}
