// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.

namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	/// <summary>A lens flare asset; nothing is drawn.</summary>
	public class Flare : Object
	{
	}

	/// <summary>A light: its settings are held, nothing is lit.</summary>
	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public Texture cookie { get; set; }
		public Flare flare { get; set; }
	}
}
