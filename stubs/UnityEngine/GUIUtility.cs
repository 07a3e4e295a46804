// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
namespace UnityEngine
{
	/// <summary>The system clipboard, kept in memory; StandIn.Reset empties it.</summary>
	public static class GUIUtility
	{
		static GUIUtility()
		{
			StandIn.Resetting += () => systemCopyBuffer = "";
		}

		public static string systemCopyBuffer { get; set; } = "";
	}
}
