/*
 * Adapts the generic SetColorAction to SpriteRenderers. It writes the color and records each
 * target's starting color, when the target has a SpriteRenderer.
 */
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Rendering")]
	public class SetSpriteColorAction : SetColorAction<SpriteRenderer>
	{
		protected override void SetColorToComponent (SpriteRenderer component, Color color)
		{
			component.color = color;
		}

		protected override void ExtractColorFromComponent (GameObject obj)
		{
			SpriteRenderer rend = obj.GetComponent<SpriteRenderer>();
			if (rend != null)
				originalComponents.Add(rend, rend.color);
		}
	}
}
