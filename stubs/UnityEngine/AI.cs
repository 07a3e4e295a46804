// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
namespace UnityEngine.AI
{
	/// <summary>An agent moving on the navigation mesh: only its velocity is kept here.</summary>
	public class NavMeshAgent : Behaviour
	{
		public Vector3 velocity { get; set; }
	}
}
