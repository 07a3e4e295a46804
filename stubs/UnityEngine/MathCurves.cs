// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;

namespace UnityEngine
{
	/// <summary>One key of an AnimationCurve: a value at a time, with the slopes coming in and going out.</summary>
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time;
		[SerializeField] float m_Value;
		[SerializeField] float m_InTangent;
		[SerializeField] float m_OutTangent;

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	/// <summary>
	/// A curve through keys: cubic Hermite between neighbouring keys, held at the first and last
	/// values outside them; an empty curve evaluates to 0.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Keys;

		public AnimationCurve() { m_Keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])(m_Keys ?? new Keyframe[0]).Clone(); }
			set
			{
				Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
				m_Keys = k;
			}
		}

		/// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public float Evaluate(float time)
		{
			if (m_Keys == null || m_Keys.Length == 0) return 0f;
			Keyframe first = m_Keys[0], last = m_Keys[m_Keys.Length - 1];
			if (time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int i = 1;
			while (i < m_Keys.Length - 1 && m_Keys[i].time < time) i++;
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	/// <summary>Colour keys and alpha keys over 0..1, blended linearly; a new gradient is opaque white.</summary>
	[Serializable]
	public class Gradient
	{
		[SerializeField] GradientColorKey[] m_ColorKeys;
		[SerializeField] GradientAlphaKey[] m_AlphaKeys;

		public Gradient()
		{
			m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
			m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_ColorKeys = colorKeys;
			m_AlphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			GradientColorKey[] ck = m_ColorKeys;
			int a, b;
			float t;
			if (ck != null && ck.Length > 0)
			{
				Between(ck.Length, i => ck[i].time, time, out a, out b, out t);
				c = Color.LerpUnclamped(ck[a].color, ck[b].color, t);
			}
			float alpha = 1f;
			GradientAlphaKey[] ak = m_AlphaKeys;
			if (ak != null && ak.Length > 0)
			{
				Between(ak.Length, i => ak[i].time, time, out a, out b, out t);
				alpha = ak[a].alpha + (ak[b].alpha - ak[a].alpha) * t;
			}
			c.a = alpha;
			return c;
		}

		/// <summary>The keys on either side of a time (the first or last key twice outside them) and how
		/// far between them it lies.</summary>
		static void Between(int count, Func<int, float> timeOf, float time, out int a, out int b, out float t)
		{
			t = 0f;
			if (time <= timeOf(0)) { a = b = 0; return; }
			if (time >= timeOf(count - 1)) { a = b = count - 1; return; }
			b = 1;
			while (b < count - 1 && timeOf(b) < time) b++;
			a = b - 1;
			float span = timeOf(b) - timeOf(a);
			t = span <= 0f ? 1f : (time - timeOf(a)) / span;
		}
	}
}
