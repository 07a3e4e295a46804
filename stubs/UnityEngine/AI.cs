// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
//
// The stand-in's NavMesh is an open plane with no edges and no obstacles: every point is on it, a path
// between two points is the straight line, and no ray along it is ever blocked.
namespace UnityEngine.AI
{
	/// <summary>A calculated path: its turning points from start to end.</summary>
	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
		public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
	}

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit
	{
		public Vector3 position;
	}

	public static class NavMesh
	{
		/// <summary>On the open plane the path is the straight line from start to end.</summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.corners = new Vector3[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}

		/// <summary>True when something blocks the line; on the open plane nothing does, and the hit
		/// is the target.</summary>
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition };
			return false;
		}
	}

	/// <summary>
	/// Each frame, while it has a destination, moves its object straight toward it at its speed, and
	/// stops on it.
	/// </summary>
	public class NavMeshAgent : Behaviour
	{
		Vector3 m_Destination;
		bool m_HasPath;

		public float speed = 3.5f;

		public Vector3 velocity { get; set; }

		public Vector3 destination
		{
			get { return m_HasPath ? m_Destination : transform.position; }
			set { m_Destination = value; m_HasPath = true; }
		}

		public void ResetPath()
		{
			m_HasPath = false;
			velocity = Vector3.zero;
		}

		void Update()
		{
			if (!m_HasPath || Time.deltaTime <= 0f)
			{
				velocity = Vector3.zero;
				return;
			}
			Vector3 to = m_Destination - transform.position;
			float distance = to.magnitude;
			if (distance < Vector3.kEpsilon)
			{
				velocity = Vector3.zero;
				return;
			}
			float step = System.Math.Min(speed * Time.deltaTime, distance);
			transform.position += to / distance * step;
			velocity = to / distance * (step / Time.deltaTime);
		}
	}
}
