using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Added to the player by JumpController: tells from the player's collisions (3D or 2D) whether it
	/// stands on the ground. It is on the ground while it touches at least one ground object; on landing
	/// it fires "Grounded" with 1 and calls back, on leaving the ground it fires "Grounded" with 0.
	/// </summary>
	public class PlayerGrounded : MonoBehaviour
	{
		/// <summary>True while the player stands on the ground. JumpController clears it on the frame of a jump.</summary>
		public bool onGround;

		string groundTag;
		GameObject ground;
		Action onLand;
		CATEventManager eventManager;
		List<GameObject> touching = new List<GameObject>();

		/// <summary>
		/// groundTag: only objects with this tag are ground; blank counts every object.
		/// ground: the one object that is ground; null for any.
		/// onLand: called on each landing.
		/// eventManager: where "Grounded" is fired.
		/// </summary>
		public void Setup(string groundTag, GameObject ground, Action onLand, CATEventManager eventManager)
		{
			this.groundTag = groundTag;
			this.ground = ground;
			this.onLand = onLand;
			this.eventManager = eventManager;
		}

		void OnCollisionEnter(Collision collision) { Touch(collision.gameObject, true); }

		void OnCollisionExit(Collision collision) { Touch(collision.gameObject, false); }

		void OnCollisionEnter2D(Collision2D collision) { Touch(collision.gameObject, true); }

		void OnCollisionExit2D(Collision2D collision) { Touch(collision.gameObject, false); }

		void Touch(GameObject other, bool starts)
		{
			if (ground != null && other != ground) return;
			if (!string.IsNullOrEmpty(groundTag) && !other.CompareTag(groundTag)) return;

			if (!starts)
				touching.Remove(other);
			else if (!touching.Contains(other))
				touching.Add(other);

			bool now = touching.Count > 0;
			if (now == onGround) return;
			onGround = now;
			if (eventManager != null) eventManager.FireEvent("Grounded", now ? 1f : 0f);
			if (now && onLand != null) onLand();
		}
	}
}
