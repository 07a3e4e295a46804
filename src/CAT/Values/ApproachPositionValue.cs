/*
 * Computes a read-only point on the line from the origin's first position to the destination's
 * first position, pulled back from the destination by the given distance. Writes are refused with
 * a warning.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// A Vector3 value that generates a position between a start and end location that is some distance from the end.
    /// </summary>
    [CATDescription("Generates a position between a start and end location that is some distance from the end.", new string[] { "origin: the start location", "destination: the end location", "distance: the distance to stop before reaching the destination" })]
    [CATegory("Custom/Movement")]
    public class ApproachPositionValue : CATCustomValueComponent<Vector3>
    {
        [Tooltip("The start location")]
        public CATargetPosition origin;

        [Tooltip("The end location")]
        public CATargetPosition destination;

        [Tooltip("The distance to stop before reaching the destination")]
        public FloatValue distance;

        public override Vector3 GetValue(CATContext context)
        {
            Vector3 o = origin.FirstPosition(context);
            Vector3 d = destination.FirstPosition(context);
            // When origin and destination coincide, normalized yields the zero vector and the
            // result is the destination itself.
            Vector3 dir = (d - o).normalized;
            float dist = distance.GetValue(context);
            // Uniform scaling equals dir times dist. For example, origin (0,0,0), destination
            // (10,0,0) and distance 2 give (8,0,0). A distance above 10 lands beyond the origin,
            // and a negative one lands past the destination.
            return d - Vector3.Scale(dir, new Vector3(dist, dist, dist));
        }

        public override void SetValue(CATContext context, Vector3 val)
        {
            Debug.LogWarning("Can't set ApproachPositionValue.", gameObject);
        }
    }
}
