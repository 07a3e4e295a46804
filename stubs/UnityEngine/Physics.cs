// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A 3D physics shape on a GameObject. The shape that queries meet is BoxCollider; it follows its
	/// transform (world position, rotation and lossy scale).
	/// </summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>True when queries see it: enabled, alive, on an object active in a scene.</summary>
		internal bool IsQueryable()
		{
			return !m_Destroyed && enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
		}

		/// <summary>Where the ray (direction of length 1) first enters the shape, within maxDistance. A ray
		/// that starts inside the shape does not meet it, as in Unity. The base class has no shape.</summary>
		internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}

		/// <summary>The point of the shape (surface or inside) nearest to a world point.</summary>
		internal virtual Vector3 ClosestPointOnShape(Vector3 point)
		{
			return m_GameObject != null ? m_GameObject.m_Transform.position : point;
		}

		/// <summary>The world axis-aligned box around the shape.</summary>
		internal virtual Bounds WorldBounds()
		{
			return new Bounds(m_GameObject != null ? m_GameObject.m_Transform.position : Vector3.zero, Vector3.zero);
		}
	}

	/// <summary>A box given by its center and size in the object's local space.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>The box in the world: its center, rotation and half sizes along its own axes.</summary>
		void WorldBox(out Vector3 worldCenter, out Quaternion rotation, out Vector3 halfSize)
		{
			Transform t = m_GameObject.m_Transform;
			Vector3 scale = t.lossyScale;
			worldCenter = t.TransformPoint(center);
			rotation = t.rotation;
			halfSize = new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)) * 0.5f;
		}

		internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 c, h;
			Quaternion r;
			WorldBox(out c, out r, out h);
			Quaternion inv = Quaternion.Inverse(r);
			Vector3 o = inv * (origin - c);
			Vector3 d = inv * direction;
			float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hh = { h.x, h.y, h.z };
			if (Math.Abs(o.x) < h.x && Math.Abs(o.y) < h.y && Math.Abs(o.z) < h.z) return false; // starts inside
			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dd[i]) < 1e-12f)
				{
					if (oo[i] < -hh[i] || oo[i] > hh[i]) return false;
					continue;
				}
				float t1 = (-hh[i] - oo[i]) / dd[i];
				float t2 = (hh[i] - oo[i]) / dd[i];
				float s = -1f; // entering through the -axis face
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
				if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar) return false;
			}
			if (axis < 0 || tNear < 0f || tNear > maxDistance) return false;
			distance = tNear;
			Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
			normal = r * n;
			return true;
		}

		internal override Vector3 ClosestPointOnShape(Vector3 point)
		{
			Vector3 c, h;
			Quaternion r;
			WorldBox(out c, out r, out h);
			Vector3 p = Quaternion.Inverse(r) * (point - c);
			p = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
			return c + r * p;
		}

		internal override Bounds WorldBounds()
		{
			Vector3 c, h;
			Quaternion r;
			WorldBox(out c, out r, out h);
			Vector3 ax = r * new Vector3(h.x, 0f, 0f), ay = r * new Vector3(0f, h.y, 0f), az = r * new Vector3(0f, 0f, h.z);
			Vector3 e = new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(c, e * 2f);
		}
	}

	/// <summary>
	/// 3D physics queries against the colliders of active objects (enabled ones only): rays meet boxes (not
	/// from inside), the nearest hit first. Layers are picked by a mask (bit n for layer n);
	/// without one, rays skip the Ignore Raycast layer (2). Trigger colliders are met (Unity's
	/// default).
	/// </summary>
	public static class Physics
	{
		internal const int IgnoreRaycastLayer = 1 << 2;
		internal const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		internal const int AllLayers = ~0;

		static readonly Vector3 s_DefaultGravity = new Vector3(0f, -9.81f, 0f);
		static Vector3 s_Gravity = s_DefaultGravity;

		static Physics()
		{
			StandIn.Resetting += () =>
			{
				s_Gravity = s_DefaultGravity;
			};
		}

		/// <summary>The acceleration of gravity (default 0, -9.81, 0); Reset restores it.</summary>
		public static Vector3 gravity
		{
			get { return s_Gravity; }
			set { s_Gravity = value; }
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Nearest(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Nearest(origin, direction, maxDistance, layerMask, out hitInfo);
		}

		/// <summary>Every collider the ray meets, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = CastAll(ray.origin, ray.direction, maxDistance, layerMask);
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		/// <summary>The colliders touching or inside the sphere.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Candidates(layerMask))
			{
				Vector3 p = c.ClosestPointOnShape(position);
				if ((p - position).sqrMagnitude <= radius * radius) found.Add(c);
			}
			return found.ToArray();
		}

		/// <summary>The colliders that queries may meet: on active objects, enabled, in the mask, triggers if allowed.</summary>
		internal static List<Collider> Candidates(int layerMask)
		{
			List<Collider> list = new List<Collider>();
			foreach (Object o in Engine.FindObjects(typeof(Collider), false))
			{
				Collider c = (Collider)o;
				if (!c.IsQueryable()) continue;
				if ((layerMask & (1 << (c.m_GameObject.m_Layer & 31))) == 0) continue;
				list.Add(c);
			}
			return list;
		}

		static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude == 0f || float.IsNaN(maxDistance) || maxDistance < 0f) return hits;
			Vector3 dir = direction.normalized;
			foreach (Collider c in Candidates(layerMask))
			{
				float distance;
				Vector3 normal;
				if (!c.RaycastShape(origin, dir, maxDistance, out distance, out normal)) continue;
				RaycastHit hit = new RaycastHit();
				hit.point = origin + dir * distance;
				hit.normal = normal;
				hit.distance = distance;
				hit.collider = c;
				hits.Add(hit);
			}
			return hits;
		}

		static bool Nearest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			bool any = false;
			foreach (RaycastHit h in CastAll(origin, direction, maxDistance, layerMask))
			{
				if (!any || h.distance < hitInfo.distance)
				{
					hitInfo = h;
					any = true;
				}
			}
			return any;
		}
	}

	/// <summary>2D queries: shapes are not modelled here, so a collider stands at its object's position.</summary>
	public static class Physics2D
	{
		/// <summary>The enabled colliders on active objects in the mask whose position lies within the circle.</summary>
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = Physics.AllLayers)
		{
			List<Collider2D> found = new List<Collider2D>();
			foreach (Object o in Engine.FindObjects(typeof(Collider2D), false))
			{
				Collider2D c = (Collider2D)o;
				Vector2 p = c.transform.position;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (p - point).sqrMagnitude <= radius * radius)
					found.Add(c);
			}
			return found.ToArray();
		}
	}

	/// <summary>A 2D physics shape on a GameObject.</summary>
	public class Collider2D : Component
	{
		public bool enabled { get; set; } = true;
	}

	/// <summary>What an OnCollision* message tells about the other side of a 3D contact.</summary>
	public class Collision
	{
		public Collider collider { get; internal set; }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>What an OnCollision*2D message tells about a 2D contact.</summary>
	public class Collision2D
	{
		/// <summary>The other collider.</summary>
		public Collider2D collider { get; internal set; }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>Where a 3D ray met a collider.</summary>
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>Where a 2D ray met a collider.</summary>
	public struct RaycastHit2D
	{
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public Collider2D collider { get; set; }

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
