namespace EldeVia.CAT
{
	/** An action that grabs a single string at a specificed with from a generic list.**/
	public class GetStringAtIndexAction : Values.GetAtIndex<string, Values.StringValue, Values.StringListValue>
	{
	}
}
