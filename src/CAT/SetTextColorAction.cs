/*
 * Supplies the Text-specific steps of the shared color action: writing a color to a Text, and
 * recording a target's current Text color in originalComponents, skipping objects without a Text.
 */
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    public class SetTextColorAction : SetColorAction<Text>
    {
        protected override void SetColorToComponent(Text component, Color color)
        {
            component.color = color;
        }

        protected override void ExtractColorFromComponent(GameObject obj)
        {
            Text text = obj.GetComponent<Text>();
            if (text != null)
            {
                originalComponents.Add(text, text.color);
            }
        }
    }
}
