/*
 * Supplies the Image-specific steps of the shared color action: writing a color to an Image, and
 * recording a target's current Image color in originalComponents, skipping objects without an
 * Image.
 */
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    public class SetImageColorAction : SetColorAction<Image>
    {
        protected override void SetColorToComponent(Image component, Color color)
        {
            component.color = color;
        }

        protected override void ExtractColorFromComponent(GameObject obj)
        {
            Image image = obj.GetComponent<Image>();
            if (image != null)
            {
                originalComponents.Add(image, image.color);
            }
        }
    }
}
