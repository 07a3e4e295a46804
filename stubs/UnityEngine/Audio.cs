// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
namespace UnityEngine
{
	/// <summary>Plays a clip; nothing is heard.</summary>
	public class AudioSource : Behaviour
	{
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
