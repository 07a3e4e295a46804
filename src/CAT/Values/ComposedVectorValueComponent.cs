using System;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** Composes a vector by combining the values of three float values (X, Y, Z) overriding their vectors combined with a scalar.**/
    [CATegory("Custom")]
	public class ComposedVectorValueComponent : CATCustomValueComponent<Vector3>
	{
		public FloatValue x;
		public FloatValue y;
		public FloatValue z;
		public FloatValue scale;

        public override Vector3 GetValue(CATContext context)
        {
			// Scale is read once so all three axes use the same factor; for example x=1, y=2, z=3
			// with scale 2 gives (2, 4, 6).
			float scale = this.scale.GetValue(context);
            return new Vector3(x.GetValue(context) * scale, y.GetValue(context) * scale, z.GetValue(context) * scale);
        }

        public override void SetValue(CATContext context, Vector3 val) 
        {
			// Dividing by scale inverts GetValue: with scale 2, setting (4, 6, 8) stores 2, 3 and
			// 4. A scale of 0 yields infinities or NaN in the stored floats.
			float scale = this.scale.GetValue(context);
			x.SetValue(context, val.x / scale);
			y.SetValue(context, val.y / scale);
			z.SetValue(context, val.z / scale);
        }
	}
}
