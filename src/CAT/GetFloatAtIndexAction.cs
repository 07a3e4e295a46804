namespace EldeVia.CAT
{
	/** An action that grabs a single float at a specificed with from a generic list.**/
	public class GetFloatAtIndexAction : Values.GetAtIndex<float, Values.FloatValue, Values.FloatListValue>
	{
	}
}
