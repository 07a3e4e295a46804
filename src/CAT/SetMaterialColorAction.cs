using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Rendering")]
    public class SetMaterialColorAction : SetColorAction<Material>
    {
		/// <summary>
		/// Colour is applied to the material itself; the base class handles timing and restoring.
		/// </summary>
		protected override void SetColorToComponent(Material component, Color color)
		{
			component.color = color;
		}
		protected override void ExtractColorFromComponent(GameObject obj)
		{
			// The colour of the Renderer's material is captured (a Material is not a component).
			Renderer r = obj.GetComponent<Renderer>();
			if (r != null)
				originalComponents.Add(r.material, r.material.color);
		}
	}
}
