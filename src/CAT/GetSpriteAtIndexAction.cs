namespace EldeVia.CAT
{
	/** An action that grabs a single sprite at a specificed with from a generic list.**/
	public class GetSpriteAtIndexAction : Values.GetAtIndex<UnityEngine.Sprite, Values.SpriteValue, Values.SpriteListValue>
	{
	}
}
