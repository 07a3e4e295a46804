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
			// When no Material component is found, the colour of the Renderer's material is
			// captured instead.
			Material m = obj.GetComponent<Material>();
            if (m != null)
            {
                Debug.Log("GOT " + m.name);
                // This is a keyed Add, so capturing the same material twice for one run would
                // throw.
                originalComponents.Add(m, m.color);
            } else {
			
                Renderer r = obj.GetComponent<Renderer>();
                if (r != null)
                    originalComponents.Add(r.material, r.material.color);
            }
		}
	}
}
