/*
 * Builds a new random Vector3 on each call: a point inside the unit sphere is scaled per axis by
 * range and shifted by offset, then each axis whose magnitude falls below the matching minimum is
 * pushed out to that minimum.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** Random Vector3 Value: an vector3 value that is random on every get **/
    
    [CATegory("Custom")]
    public class RandomVector3Value : CATCustomValueComponent<Vector3>  //<-- This can be derived from any supported data Type (see list in CATValue.cs)
    {
        public Vector3Value range;
        public Vector3Value offset;
        public Vector3Value minimum;

        public override Vector3 GetValue(CATContext context)
        {
            Vector3 range = this.range.GetValue(context);
            Vector3 offset = this.offset.GetValue(context);
            Vector3 minimum = this.minimum.GetValue(context);
            Vector3 value = Vector3.Scale(UnityEngine.Random.insideUnitSphere, range) + offset;

            // A zero or negative minimum never passes this test, leaving the axis as drawn.
            if (Mathf.Abs(value.x) < minimum.x)
            {
                if (value.x != 0f)
                {
                    // Keeps the sign and sets the magnitude to minimum, so x = -0.2 with minimum
                    // 0.5 becomes -0.5.
                    value.x = value.x / Mathf.Abs(value.x) * minimum.x;
                }
                else
                {
                    // An exact zero has no sign and goes to the positive minimum.
                    value.x = minimum.x;
                }
            }

            if (Mathf.Abs(value.y) < minimum.y)
            {
                if (value.y != 0f)
                {
                    value.y = value.y / Mathf.Abs(value.y) * minimum.y;
                }
                else
                {
                    value.y = minimum.y;
                }
            }


            if (Mathf.Abs(value.z) < minimum.z)
            {
                if (value.z != 0f)
                {
                    value.z = value.z / Mathf.Abs(value.z) * minimum.z;
                }
                else
                {
                    value.z = minimum.z;
                }
            }

            return value;
        }
    }
}
