// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A 3D physics shape on a GameObject (box, sphere, capsule, character controller); it follows its
	/// transform (world position, rotation and lossy scale).
	/// </summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The world axis-aligned box around the shape.</summary>
		public Bounds bounds { get { return WorldBounds(); } }

		/// <summary>True when queries see it: enabled, alive, on an object active in a scene.</summary>
		internal bool IsQueryable()
		{
			return !m_Destroyed && enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
		}

		/// <summary>Where the ray (direction of length 1) first enters the shape, within maxDistance. A ray
		/// that starts inside the shape does not meet it, as in Unity.</summary>
		internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			return Physics.MarchRay(ClosestPointOnShape, origin, direction, maxDistance, out distance, out normal);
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

	/// <summary>A ball given by its center in the object's local space and its radius (scaled by the largest axis of the lossy scale).</summary>
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override Vector3 ClosestPointOnShape(Vector3 point)
		{
			Transform t = m_GameObject.m_Transform;
			return Physics.ClosestOnBall(t.TransformPoint(center), t.TransformPoint(center), radius * Physics.MaxScale(t), point);
		}

		internal override Bounds WorldBounds()
		{
			Transform t = m_GameObject.m_Transform;
			return new Bounds(t.TransformPoint(center), Vector3.one * (2f * radius * Physics.MaxScale(t)));
		}
	}

	/// <summary>A capsule along the local X, Y or Z axis (direction 0, 1, 2): height from end to end, radius of its ends.</summary>
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Vector3 ClosestPointOnShape(Vector3 point) { return Physics.ClosestOnCapsule(m_GameObject.m_Transform, center, radius, height, direction, point); }
		internal override Bounds WorldBounds() { return Physics.CapsuleBounds(m_GameObject.m_Transform, center, radius, height, direction); }
	}

	/// <summary>
	/// A capsule standing along the local Y axis that moves only by Move: the move is made, then the
	/// capsule is pushed out of the solid colliders it ends in; velocity is the last move over its
	/// frame's time.
	/// </summary>
	public class CharacterController : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		public Vector3 velocity { get; private set; }

		public void Move(Vector3 motion)
		{
			Transform t = m_GameObject.m_Transform;
			Vector3 start = t.position;
			t.position = start + motion;
			PhysicsWorld.PushOut<Collider>(m_GameObject, c => c.WorldBounds(), c => !c.isTrigger, false);
			velocity = Time.deltaTime > 0f ? (t.position - start) / Time.deltaTime : Vector3.zero;
		}

		internal override Vector3 ClosestPointOnShape(Vector3 point) { return Physics.ClosestOnCapsule(m_GameObject.m_Transform, center, radius, height, 1, point); }
		internal override Bounds WorldBounds() { return Physics.CapsuleBounds(m_GameObject.m_Transform, center, radius, height, 1); }
	}

	/// <summary>
	/// A body moved by the stand-in's physics at each fixed step (unless kinematic): forces added since
	/// the last step (Force and Acceleration over the step, Impulse and VelocityChange at once; mass
	/// divides Force and Impulse) and gravity (when useGravity) change the velocity, which moves it;
	/// angularVelocity (radians per second) turns it. It is then pushed out of the solid colliders its
	/// own ones overlap (plain boxes, no solver) and loses the speed that went into them. Bodies
	/// never sleep.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;

		PendingChange m_Push, m_Spin;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { m_Push.Add(force, mode, mass); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { m_Spin.Add(torque, mode, mass); }

		/// <summary>A push away from the explosion's centre, fading to nothing at its radius (none beyond).</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 away = m_GameObject.m_Transform.position - explosionPosition;
			float distance = away.magnitude;
			if (explosionRadius > 0f && distance > explosionRadius) return;
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			AddForce((distance > 0f ? away / distance : Vector3.up) * (explosionForce * falloff));
		}

		public void WakeUp() { }

		internal void Integrate(float dt)
		{
			Vector3 push = m_Push.Take(dt), spin = m_Spin.Take(dt);
			if (isKinematic) return;
			velocity += push + (useGravity ? Physics.gravity * dt : Vector3.zero);
			angularVelocity += spin;
			Transform t = m_GameObject.m_Transform;
			t.position += velocity * dt;
			if (angularVelocity.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * (float)(180.0 / Math.PI), angularVelocity.normalized) * t.rotation;
			velocity = PhysicsWorld.Stop(velocity, PhysicsWorld.PushOut<Collider>(m_GameObject, c => c.WorldBounds(), c => !c.isTrigger, false));
		}
	}

	/// <summary>The speed change that AddForce/AddTorque asked for since the last fixed step.</summary>
	internal struct PendingChange
	{
		Vector3 m_PerSecond, m_AtOnce;

		internal void Add(Vector3 amount, ForceMode mode, float mass)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: m_PerSecond += amount / m; break;
				case ForceMode.Acceleration: m_PerSecond += amount; break;
				case ForceMode.Impulse: m_AtOnce += amount / m; break;
				default: m_AtOnce += amount; break;
			}
		}

		internal Vector3 Take(float dt)
		{
			Vector3 change = m_PerSecond * dt + m_AtOnce;
			m_PerSecond = m_AtOnce = Vector3.zero;
			return change;
		}
	}

	/// <summary>The 2D body: as Rigidbody in the XY plane, with Physics2D.gravity times gravityScale and
	/// angularVelocity in degrees per second about Z.</summary>
	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;
		/// <summary>A body that is not simulated does not move.</summary>
		public bool simulated { get; set; } = true;

		PendingChange m_Push, m_Spin;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { m_Push.Add(force, (ForceMode)mode, mass); }
		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { m_Spin.Add(new Vector3(0f, 0f, torque), (ForceMode)mode, mass); }

		/// <summary>The force, and the turn it gives about the body's position when applied at that point.</summary>
		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
		{
			Vector2 arm = position - (Vector2)m_GameObject.m_Transform.position;
			AddForce(force, mode);
			AddTorque(arm.x * force.y - arm.y * force.x, mode);
		}

		public void WakeUp() { }

		internal void Integrate(float dt)
		{
			Vector3 push = m_Push.Take(dt), spin = m_Spin.Take(dt);
			if (isKinematic || !simulated) return;
			velocity += (Vector2)push + Physics2D.gravity * (gravityScale * dt);
			angularVelocity += spin.z;
			Transform t = m_GameObject.m_Transform;
			t.position += (Vector3)(velocity * dt);
			if (angularVelocity != 0f) t.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * t.rotation;
			velocity = PhysicsWorld.Stop(velocity, PhysicsWorld.PushOut<Collider2D>(m_GameObject, c => c.WorldBounds(), c => !c.isTrigger, true));
		}
	}

	/// <summary>
	/// 3D physics queries against the colliders of active objects (enabled ones only): rays meet their shapes (not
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

		// ------------------------------------------------------------------ shapes (used by the colliders)

		/// <summary>Where a ray (direction of length 1) first comes to touch a convex shape given by its
		/// closest-point function, within maxDistance (searched over at most 100000 units); a ray that
		/// starts inside does not meet it. The distance to a convex shape along a line is convex: its least
		/// value is found by a ternary search, the entry by halving before it.</summary>
		internal static bool MarchRay(Func<Vector3, Vector3> closest, Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			const float Touch = 1e-4f;
			Func<float, float> gap = t => { Vector3 p = origin + direction * t; return (p - closest(p)).magnitude; };
			distance = 0f;
			normal = Vector3.zero;
			if (gap(0f) <= Touch) return false;
			float a = 0f, b = Math.Min(maxDistance, 1e5f);
			for (int i = 0; i < 120; i++)
			{
				float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
				if (gap(m1) < gap(m2)) b = m2; else a = m1;
			}
			float lo = 0f, hi = (a + b) * 0.5f;
			if (gap(hi) > Touch) return false;
			for (int i = 0; i < 60; i++)
			{
				float m = (lo + hi) * 0.5f;
				if (gap(m) <= Touch) hi = m; else lo = m;
			}
			distance = hi;
			Vector3 before = origin + direction * lo;
			normal = (before - closest(before)).normalized;
			return true;
		}

		internal static float MaxScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		/// <summary>The point nearest to p of the segment from..to grown by radius (a ball when from == to).</summary>
		internal static Vector3 ClosestOnBall(Vector3 from, Vector3 to, float radius, Vector3 p)
		{
			Vector3 ab = to - from;
			float k = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - from, ab) / ab.sqrMagnitude) : 0f;
			Vector3 core = from + ab * k, off = p - core;
			return off.magnitude <= radius ? p : core + off.normalized * radius;
		}

		/// <summary>The two end centres and world radius of a capsule along local axis 0, 1 or 2.</summary>
		static void CapsuleEnds(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 from, out Vector3 to, out float r)
		{
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float half = Math.Max(0f, height * 0.5f - radius);
			from = t.TransformPoint(center - axis * half);
			to = t.TransformPoint(center + axis * half);
			r = radius * MaxScale(t);
		}

		internal static Vector3 ClosestOnCapsule(Transform t, Vector3 center, float radius, float height, int direction, Vector3 p)
		{
			Vector3 a, b;
			float r;
			CapsuleEnds(t, center, radius, height, direction, out a, out b, out r);
			return ClosestOnBall(a, b, r, p);
		}

		internal static Bounds CapsuleBounds(Transform t, Vector3 center, float radius, float height, int direction)
		{
			Vector3 a, b;
			float r;
			CapsuleEnds(t, center, radius, height, direction, out a, out b, out r);
			Vector3 size = new Vector3(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y), Math.Abs(a.z - b.z)) + Vector3.one * (2f * r);
			return new Bounds((a + b) * 0.5f, size);
		}
	}

	/// <summary>A 2D physics shape on a GameObject, in the XY plane at its transform (offset in local
	/// units, lossy scale applied; the object's rotation is not applied).</summary>
	public class Collider2D : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; } = Vector2.zero;

		/// <summary>The world box around the shape (no depth).</summary>
		public Bounds bounds { get { return WorldBounds(); } }

		internal bool IsQueryable()
		{
			return !m_Destroyed && enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
		}

		internal Vector3 WorldCenter() { return m_GameObject.m_Transform.TransformPoint(offset); }

		/// <summary>The point of the shape nearest to a point (its z kept).</summary>
		internal virtual Vector3 ClosestPointOnShape(Vector3 point) { return point; }

		internal virtual Bounds WorldBounds() { return new Bounds(WorldCenter(), Vector3.zero); }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override Vector3 ClosestPointOnShape(Vector3 point)
		{
			Bounds b = WorldBounds();
			return new Vector3(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y), point.z);
		}

		internal override Bounds WorldBounds()
		{
			Vector3 s = m_GameObject.m_Transform.lossyScale;
			return new Bounds(WorldCenter(), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0f));
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		float WorldRadius()
		{
			Vector3 s = m_GameObject.m_Transform.lossyScale;
			return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
		}

		internal override Vector3 ClosestPointOnShape(Vector3 point)
		{
			Vector3 c = WorldCenter();
			c.z = point.z;
			return Physics.ClosestOnBall(c, c, WorldRadius(), point);
		}

		internal override Bounds WorldBounds()
		{
			float d = 2f * WorldRadius();
			return new Bounds(WorldCenter(), new Vector3(d, d, 0f));
		}
	}

	/// <summary>Which colliders a 2D query meets: with useLayerMask, only those on the layers of layerMask.</summary>
	public struct ContactFilter2D
	{
		public LayerMask layerMask;
		public bool useLayerMask;
	}

	/// <summary>2D physics queries in the XY plane, as Physics does them in 3D (rays do not meet a shape they start in).</summary>
	public static class Physics2D
	{
		static readonly Vector2 s_DefaultGravity = new Vector2(0f, -9.81f);

		static Physics2D()
		{
			StandIn.Resetting += () => { gravity = s_DefaultGravity; };
		}

		/// <summary>The acceleration of gravity (default 0, -9.81); Reset restores it.</summary>
		public static Vector2 gravity { get; set; } = s_DefaultGravity;

		/// <summary>Fills results with the colliders touching or inside the circle; how many.</summary>
		public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
		{
			int n = 0;
			foreach (Collider2D c in Candidates(contactFilter.useLayerMask ? (int)contactFilter.layerMask : Physics.AllLayers))
			{
				if (n >= results.Length) break;
				Vector3 p = new Vector3(point.x, point.y, 0f);
				if ((c.ClosestPointOnShape(p) - p).sqrMagnitude <= radius * radius) results[n++] = c;
			}
			return n;
		}

		/// <summary>The colliders touching or inside the circle.</summary>
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = Physics.AllLayers)
		{
			List<Collider2D> found = new List<Collider2D>();
			Vector3 p = new Vector3(point.x, point.y, 0f);
			foreach (Collider2D c in Candidates(layerMask))
				if ((c.ClosestPointOnShape(p) - p).sqrMagnitude <= radius * radius) found.Add(c);
			return found.ToArray();
		}

		/// <summary>The nearest collider the ray meets (collider null when none).</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = CastAll(origin, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		/// <summary>Fills results with the colliders the ray meets, nearest first; how many.</summary>
		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
		{
			List<RaycastHit2D> hits = CastAll(origin, direction, distance, contactFilter.useLayerMask ? (int)contactFilter.layerMask : Physics.AllLayers);
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		internal static List<Collider2D> Candidates(int layerMask)
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Object o in Engine.FindObjects(typeof(Collider2D), false))
			{
				Collider2D c = (Collider2D)o;
				if (c.IsQueryable() && (layerMask & (1 << (c.m_GameObject.m_Layer & 31))) != 0) list.Add(c);
			}
			return list;
		}

		static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			if (direction.sqrMagnitude == 0f || float.IsNaN(distance) || distance < 0f) return hits;
			Vector3 o = new Vector3(origin.x, origin.y, 0f), dir = ((Vector3)direction).normalized;
			foreach (Collider2D c in Candidates(layerMask))
			{
				float d;
				Vector3 normal;
				if (!Physics.MarchRay(c.ClosestPointOnShape, o, dir, distance, out d, out normal)) continue;
				RaycastHit2D hit = new RaycastHit2D();
				hit.point = o + dir * d;
				hit.normal = normal;
				hit.distance = d;
				hit.collider = c;
				hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}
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

	/// <summary>
	/// The stand-in's physics, run by the engine: after FixedUpdate, each Rigidbody and Rigidbody2D moves
	/// (see Rigidbody), then the pairs of colliders that touch are compared with the last step's: a pair
	/// that starts touching sends OnTriggerEnter (one of them a trigger) or OnCollisionEnter (neither), a
	/// pair that stops sends the Exit message, "2D" added for 2D colliders. A pair counts only when one
	/// side has a body (Rigidbody, a CharacterController; Rigidbody2D) and the two are not on the same
	/// body. Touching is plain: the world boxes (bounds) meet, within 0.001. Each side's object (and its
	/// body's object) gets the message with the other collider (a Collision for collisions). Before
	/// Update, the mouse: the collider under it (a ray from Camera.main through Input.mousePosition)
	/// gets OnMouseEnter/OnMouseExit, OnMouseDown when button 0 goes down over it, and the one pressed
	/// gets OnMouseUp when it goes up (and OnMouseUpAsButton if still under the mouse).
	/// </summary>
	internal static class PhysicsWorld
	{
		const float Skin = 1e-3f;

		sealed class Shape
		{
			public Component collider;
			public Bounds bounds;
			public bool trigger, flat;
			public GameObject body;
		}

		static readonly Dictionary<KeyValuePair<Component, Component>, bool> s_Touching = new Dictionary<KeyValuePair<Component, Component>, bool>();
		static GameObject s_Hovered, s_Pressed;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			StandIn.FixedStepHook += Step;
			StandIn.BeforeUpdateHook += Mouse;
			StandIn.Resetting += () =>
			{
				s_Touching.Clear();
				s_Hovered = s_Pressed = null;
			};
		}

		static void Step()
		{
			float dt = Time.deltaTime;
			foreach (Object o in Engine.FindObjects(typeof(Rigidbody), false)) ((Rigidbody)o).Integrate(dt);
			foreach (Object o in Engine.FindObjects(typeof(Rigidbody2D), false)) ((Rigidbody2D)o).Integrate(dt);
			Contacts();
		}

		/// <summary>Moves a body's object out of the solid colliders of other objects that its own solid
		/// colliders (on it and under it) overlap, each time along the axis of least overlap; the whole shift.</summary>
		internal static Vector3 PushOut<T>(GameObject body, Func<T, Bounds> boundsOf, Func<T, bool> solid, bool flat) where T : Component
		{
			List<T> own = new List<T>(body.GetComponentsInChildren<T>());
			Vector3 total = Vector3.zero;
			foreach (Object o in Engine.FindObjects(typeof(T), false))
			{
				T other = (T)o;
				if (own.Contains(other) || !solid(other) || !Queryable(other)) continue;
				foreach (T mine in own)
				{
					if (!solid(mine) || !Queryable(mine)) continue;
					Bounds a = boundsOf(mine), b = boundsOf(other);
					Vector3 shift = Vector3.zero;
					float least = float.PositiveInfinity;
					for (int axis = 0; axis < (flat ? 2 : 3); axis++)
					{
						float up = At(b.max, axis) - At(a.min, axis), down = At(a.max, axis) - At(b.min, axis);
						if (up <= 0f || down <= 0f) { least = 0f; break; }
						if (Math.Min(up, down) < least)
						{
							least = Math.Min(up, down);
							float by = up < down ? up : -down;
							shift = new Vector3(axis == 0 ? by : 0f, axis == 1 ? by : 0f, axis == 2 ? by : 0f);
						}
					}
					if (least <= 0f || float.IsInfinity(least)) continue;
					body.m_Transform.position += shift;
					total += shift;
				}
			}
			return total;
		}

		static float At(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		/// <summary>The velocity without the part that went against a push.</summary>
		internal static Vector3 Stop(Vector3 velocity, Vector3 push)
		{
			if (push.sqrMagnitude == 0f) return velocity;
			Vector3 n = push.normalized;
			float into = Vector3.Dot(velocity, n);
			return into < 0f ? velocity - n * into : velocity;
		}

		static bool Queryable(Component c)
		{
			Collider c3 = c as Collider;
			return c3 != null ? c3.IsQueryable() : ((Collider2D)c).IsQueryable();
		}

		static List<Shape> Shapes()
		{
			List<Shape> shapes = new List<Shape>();
			foreach (Collider c in Physics.Candidates(Physics.AllLayers))
			{
				Component body = c.GetComponentInParent<Rigidbody>();
				if (body == null) body = c.GetComponent<CharacterController>();
				shapes.Add(new Shape { collider = c, bounds = c.WorldBounds(), trigger = c.isTrigger, body = body != null ? body.gameObject : null });
			}
			foreach (Collider2D c in Physics2D.Candidates(Physics.AllLayers))
			{
				Rigidbody2D body = c.GetComponentInParent<Rigidbody2D>();
				shapes.Add(new Shape { collider = c, bounds = c.WorldBounds(), trigger = c.isTrigger, flat = true, body = body != null ? body.gameObject : null });
			}
			return shapes;
		}

		static bool Touch(Shape a, Shape b)
		{
			for (int axis = 0; axis < (a.flat ? 2 : 3); axis++)
				if (At(a.bounds.min, axis) - Skin > At(b.bounds.max, axis) || At(b.bounds.min, axis) - Skin > At(a.bounds.max, axis)) return false;
			return true;
		}

		static void Contacts()
		{
			List<Shape> shapes = Shapes();
			Dictionary<KeyValuePair<Component, Component>, bool> now = new Dictionary<KeyValuePair<Component, Component>, bool>();
			for (int i = 0; i < shapes.Count; i++)
			{
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					if (a.flat != b.flat || (a.body == null && b.body == null) || a.collider.gameObject == b.collider.gameObject || (a.body != null && a.body == b.body)) continue;
					if (!Touch(a, b)) continue;
					KeyValuePair<Component, Component> pair = new KeyValuePair<Component, Component>(a.collider, b.collider);
					now[pair] = a.trigger || b.trigger;
					if (!s_Touching.Remove(pair)) Send(pair, now[pair], "Enter");
				}
			}
			foreach (KeyValuePair<KeyValuePair<Component, Component>, bool> gone in s_Touching)
				if (gone.Key.Key && gone.Key.Value) Send(gone.Key, gone.Value, "Exit");
			s_Touching.Clear();
			foreach (KeyValuePair<KeyValuePair<Component, Component>, bool> p in now) s_Touching[p.Key] = p.Value;
		}

		static void Send(KeyValuePair<Component, Component> pair, bool trigger, string phase)
		{
			SendTo(pair.Key, pair.Value, trigger, phase);
			SendTo(pair.Value, pair.Key, trigger, phase);
		}

		/// <summary>Tells one side (its object and its body's object) about the other.</summary>
		static void SendTo(Component self, Component other, bool trigger, string phase)
		{
			bool flat = self is Collider2D;
			string name = (trigger ? "OnTrigger" : "OnCollision") + phase + (flat ? "2D" : "");
			object argument = trigger ? (object)other : flat ? (object)new Collision2D { collider = (Collider2D)other } : new Collision { collider = (Collider)other };
			GameObject go = self.gameObject;
			Engine.SendMessage(go, name, argument, false);
			Component body = flat ? (Component)self.GetComponentInParent<Rigidbody2D>() : self.GetComponentInParent<Rigidbody>();
			if (body != null && body.gameObject != go) Engine.SendMessage(body.gameObject, name, argument, false);
		}

		static void Mouse()
		{
			Camera cam = Camera.main;
			RaycastHit hit;
			GameObject over = cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit) ? hit.collider.gameObject : null;
			if (over != s_Hovered)
			{
				if (s_Hovered) Engine.SendMessage(s_Hovered, "OnMouseExit", null, true);
				s_Hovered = over;
				if (over != null) Engine.SendMessage(over, "OnMouseEnter", null, true);
			}
			if (over != null && Input.GetMouseButtonDown(0))
			{
				s_Pressed = over;
				Engine.SendMessage(over, "OnMouseDown", null, true);
			}
			if (s_Pressed != null && Input.GetMouseButtonUp(0))
			{
				GameObject pressed = s_Pressed;
				s_Pressed = null;
				Engine.SendMessage(pressed, "OnMouseUp", null, true);
				if (pressed == over) Engine.SendMessage(pressed, "OnMouseUpAsButton", null, true);
			}
		}
	}
}
