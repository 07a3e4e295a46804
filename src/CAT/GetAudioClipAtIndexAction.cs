namespace EldeVia.CAT
{
	/** An action that grabs a single AudioClip at a specificed with from a generic list.**/
	public class GetAudioClipAtIndexAction : Values.GetAtIndex<UnityEngine.AudioClip, Values.AudioClipValue, Values.AudioClipListValue>
	{
	}
}
