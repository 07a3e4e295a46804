/*
 * Fires projectile prefabs from start positions toward end positions and waits until every one has
 * finished before running its child actions. DoAction builds a list of ProjectileInfo records
 * according to projectileType and hooks sounds onto each record's Deferred. Unity's per-frame
 * Update then advances every record while the action is running, using the context cached in
 * DoAction. A record moves either along a curve over a fixed time or at a fixed speed. It resolves
 * its Deferred when the time is up or, outside Continuous mode, when it reaches its end, and
 * DoAction gathers all of these before running the children.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Action/RPG/Abilities")]
	[CATDescription("Fires a projectile (or multiple projectiles) at a target or target.", new string[] {
		"projectilType: The type of projectile. One single, multiple, or MIRV where a single shoots and then splits into multiple.",
		"start: The start position.",
		"end: The end position.",
		"projectile: The projectile prefab.",
		"durationOrSpeed: Either how fast the projectile is moving or how long it till take to reach the target depending on movementType.",
		"curve: If using the Duration Movement Type, the rate of movement over the duration.",
		"movementType: How the projectile should move.",
		"x: Should moving be enabled on the X-Axis?",
		"y: Should moving be enabled on the Y-Axis?",
		"z: Should moving be enabled on the Z-Axis?",
		"clampToGround: Should the target(s) be clamped to the ground?",
		"clampDistance: If clamping the target(s) to the ground, how offset between the target(s) and the ground.",
		"setOrientation: Set the projectile orientation to it's direction of travel."

	})]
	public class ProjectileAction : CATYieldAction
	{
		public List<CATAction> Actions
		{
			get
			{
				return this.FilterChildren<CATAction>();
			}
		}

		[Tooltip("The type of projectile. One single, multiple, or MIRV where a single shoots and then splits into multiple.")]
		public ProjectileType projectileType;
		[Tooltip("The start position.")]
		public CATargetPosition start;
		[Tooltip("The end position.")]
		public CATargetPosition end;
		[Tooltip("The projectile prefab.")]
		public GameObjectValue projectile;
		[Tooltip("Either how fast the projectile is moving or how long it till take to reach the target depending on movementType.")]
		public FloatValue durationOrSpeed;
		[Tooltip("If using the Duration Movement Type, the rate of movement over the duration.")]
		public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		// When false, speed-based movement ignores that axis: the step and remaining distance lose
		// that component, and the end takes the projectile's current coordinate on it. Duration
		// movement does not read these flags; y and z work the same way.
		[Tooltip("Should moving be enabled on the X-Axis?")]
		public BoolValue x = new BoolValue(true);
		[Tooltip("Should moving be enabled on the Y-Axis?")]
		public BoolValue y = new BoolValue(true);
		[Tooltip("Should moving be enabled on the Z-Axis?")]
		public BoolValue z = new BoolValue(true);
		[Tooltip("How the projectile should move.")]
		public MovementType movementType;
		[Tooltip("Should the target(s) be clamped to the ground?")]
		public BoolValue clampToGround;
		[Tooltip("If clamping the target(s) to the ground, how offset between the target(s) and the ground.")]
		public FloatValue clampDistance;
		[Tooltip("Set the projectile orientation to it's direction of travel.")]
		public BoolValue setOrientation;

		[Header("Sound")]
		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;
		// Shared by every sound this action plays; PlaySound sets its loop flag just before each
		// play, so looping is decided per call.
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;

		[Tooltip("Sound to play when created")]
		public AudioClipValue createSound;
		[Tooltip("Sound to play while moving")]
		public AudioClipValue moveSound;
		[Tooltip("Sound to play on hit")]
		public AudioClipValue hitSound;
		[Tooltip("Sound to play on mirv explode")]
		public AudioClipValue mirvSound;

		// Non-serialized.
		private float elapsed;
		private List<GameObject> targets;
		private List<Vector3> startPositions;
		private Vector3 endPosition;
		// Per-run state set by DoAction; Update reads projectiles and cachedContext every frame
		// while the action is running.
		private CATContext cachedContext;
		private List<ProjectileInfo> projectiles;

		// Every per-projectile value is read from the context once, when its record is built, so
		// later changes to the context do not alter a flight already under way.
		protected override IEnumerator DoAction(CATContext context)
		{
			cachedContext = context;
			var endPos = end.GetPositions(context);
			// With no end positions there is nothing to aim at: the action ends without creating
			// projectiles or running children.
			if (endPos.Count == 0) yield break;

			// Recreated on each run; Update does nothing until this list exists.
			projectiles = new List<ProjectileInfo>();

			switch (projectileType)
			{
				// We instantiate one projectile out to the average of the end vector3s
				case ProjectileType.Single:
				{
					// Single: the start points and the end points are each averaged to one point,
					// e.g. ends at (0,0,0) and (4,0,2) give (2,0,1).
					var endp = GetAverageVector(end.GetPositions(context));
					projectiles.Add(new ProjectileInfo()
					{
						projectile = GameObject.Instantiate(projectile.GetValue(context)),
						start = GetAverageVector(start.GetPositions(context)),
						end = endp,
						durationOrSpeed = durationOrSpeed.GetValue(context),
						cachedX = x.GetValue(context),
						cachedY = y.GetValue(context),
						cachedZ = z.GetValue(context),
						cachedClampToGround = clampToGround.GetValue(context),
						cachedClampDistance = clampDistance.GetValue(context),
						setOrientation = setOrientation.GetValue(context)
					});

					PlaySound(context, projectiles[0].projectile, createSound.GetValue(context), false);
					// The move sound loops on the projectile; when that projectile's Deferred
					// fires, the loop stops and the hit sound plays at the end point.
					var player = PlaySound(context, projectiles[0].projectile, moveSound.GetValue(context), true);
					projectiles[0].dfrd.AddCallback((res, p) =>
					{
						if (player != null) player.Stop();
						PlaySound(context, endp, hitSound.GetValue(context), false);
						return res;
					});
					break;
				}

				// We instantiate one projectile for each start vector3 attempting to hit the end vector3s.
				case ProjectileType.Multiple:
				{
					// Multiple: one projectile per start and end pair, so 2 starts and 3 ends make
					// 6 projectiles; the create sound plays once per start.
					this.start.WithPositions(context, (st) =>
					{

						PlaySound(context, st, createSound.GetValue(context), false);
						this.end.WithPositions(context, (en) =>
						{
							projectiles.Add(new ProjectileInfo()
							{
								projectile = GameObject.Instantiate(projectile.GetValue(context)),
								start = st,
								end = en,
								durationOrSpeed = durationOrSpeed.GetValue(context),
								cachedX = x.GetValue(context),
								cachedY = y.GetValue(context),
								cachedZ = z.GetValue(context),
								cachedClampToGround = clampToGround.GetValue(context),
								cachedClampDistance = clampDistance.GetValue(context),
								setOrientation = setOrientation.GetValue(context)
							});

							// Index Count - 1 is the record just added, so each pair's closure
							// keeps its own looping player and end point.
							var pl = PlaySound(context, projectiles[projectiles.Count - 1].projectile, moveSound.GetValue(context), true);
							projectiles[projectiles.Count - 1].dfrd.AddCallback((obj, res) =>
							{
								if (pl != null) pl.Stop();
								PlaySound(context, en, hitSound.GetValue(context), false);
								return res;
							});

						});
					});
					break;
				}

				// We fire one first that splits in the middle, then each of those split into more pointed towards the end vector3s.
				case ProjectileType.MIRV:
				{
					// MIRV: first one projectile flies from the averaged start to the averaged
					// end; the split happens only after it finishes.
					var proj = new ProjectileInfo()
					{
						projectile = GameObject.Instantiate(projectile.GetValue(context)),
						start = GetAverageVector(start.GetPositions(context)),
						end = GetAverageVector(end.GetPositions(context)),
						durationOrSpeed = durationOrSpeed.GetValue(context),
						cachedX = x.GetValue(context),
						cachedY = y.GetValue(context),
						cachedZ = z.GetValue(context),
						cachedClampToGround = clampToGround.GetValue(context),
						cachedClampDistance = clampDistance.GetValue(context),
						setOrientation = setOrientation.GetValue(context)
					};
					projectiles.Add(proj);
					PlaySound(context, projectiles[0].projectile, createSound.GetValue(context), false);
					var player = PlaySound(context, projectiles[0].projectile, moveSound.GetValue(context), true);
					// Suspends DoAction until the first projectile's Deferred fires, so the split
					// projectiles are created afterwards but still join the list before gathering.
					yield return proj.dfrd;
					if (player != null) player.Stop();

					// Each split projectile starts from the averaged end, where the first one
					// finished, and heads to one end position.
					var epos = end.GetPositions(context);
					PlaySound(context, GetAverageVector(epos), mirvSound.GetValue(context), false);
					this.end.WithPositions(context, (en) =>
					{
						projectiles.Add(new ProjectileInfo()
						{
							projectile = GameObject.Instantiate(projectile.GetValue(context)),
							start = GetAverageVector(end.GetPositions(context)),
							end = en,
							durationOrSpeed = durationOrSpeed.GetValue(context),
							cachedX = x.GetValue(context),
							cachedY = y.GetValue(context),
							cachedZ = z.GetValue(context),
							cachedClampToGround = clampToGround.GetValue(context),
							cachedClampDistance = clampDistance.GetValue(context),
							setOrientation = setOrientation.GetValue(context)

						});

						var pl = PlaySound(context, projectiles[projectiles.Count - 1].projectile, moveSound.GetValue(context), true);
						projectiles[projectiles.Count - 1].dfrd.AddCallback((obj, res) =>
						{
							if (pl != null) pl.Stop();
							PlaySound(context, en, hitSound.GetValue(context), false);
							return res;
						});
					});
					break;
				}
			}

			// For MIRV the first projectile is still in this list, but its Deferred has already
			// fired.
			List<Deferred> dlist = new List<Deferred>();
			for (int i = 0; i < projectiles.Count; i++)
			{
				dlist.Add(projectiles[i].dfrd);
			}

			// Children run only after every projectile's Deferred has fired.
			yield return Deferred.GatherResults(dlist);
			// Run the children now first and only if our movement is done.
			yield return this.RunActions(this.Actions, context);
		}

		private AudioPlayer PlaySound(CATContext context, GameObject obj, AudioClip clip, bool loop)
		{
			// Returns null and plays nothing when there is no clip, no conductor or no audio
			// service; callers check for null before stopping the player.
			if (clip == null) return null;
			var cond = Conductor.GetConductor();
			if (cond == null) return null;

			var service = cond.GetLocalServiceByInterface<IAudioService>();
			if (service == null) return null;

			audioSourceOptions.loop = loop;
			return service.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
		}

		// Same as the GameObject overload, but plays at a fixed world position; used for sounds at
		// start and end points.
		private AudioPlayer PlaySound(CATContext context, Vector3 obj, AudioClip clip, bool loop)
		{
			if (clip == null) return null;
			var cond = Conductor.GetConductor();
			if (cond == null) return null;

			var service = cond.GetLocalServiceByInterface<IAudioService>();
			if (service == null) return null;

			audioSourceOptions.loop = loop;
			return service.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
		}

		// Component-wise mean of the list; an empty list divides by zero, which makes every
		// component NaN.
		private Vector3 GetAverageVector(List<Vector3> lst)
		{
			Vector3 vect = new Vector3();
			for (int i = 0; i < lst.Count; i++)
			{
				vect += lst[i];
			}
			vect /= (float)lst.Count;
			return vect;
		}

		// Unity calls this each frame; projectiles advance only while the action is running and
		// the list has been built.
		private void Update()
		{
			if (IsRunning && projectiles != null)
			{
				for (int i = 0; i < projectiles.Count; i++)
				{
					projectiles[i].Update(this, cachedContext);
				}
			}
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(this.ValidateField("start"));
			results.AddRange(this.ValidateField("end"));
			results.AddRange(this.ValidateField("projectile"));
			results.AddRange(this.ValidateField("durationOrSpeed"));
			results.AddRange(this.ValidateField("x"));
			results.AddRange(this.ValidateField("y"));
			results.AddRange(this.ValidateField("z"));
			results.AddRange(this.ValidateField("clampToGround"));
			results.AddRange(this.ValidateField("clampDistance"));
			results.AddRange(this.ValidateField("audioMixerGroup"));
			results.AddRange(this.ValidateField("createSound"));
			results.AddRange(this.ValidateField("moveSound"));
			results.AddRange(this.ValidateField("hitSound"));
			results.AddRange(this.ValidateField("mirvSound"));
			return results;
		}
	}

	/// <summary>
	/// One projectile's flight: the spawned object, its path, its own elapsed time and the values
	/// read from the context at creation, plus a Deferred fired with true when the flight ends.
	/// Once projectile is null, Update does nothing more for this record.
	/// </summary>
	class ProjectileInfo
	{
		public GameObject projectile;
		public Vector3 start;
		public Vector3 end;
		public float durationOrSpeed;
		public float elapsed;
		public bool cachedX;
		public bool cachedY;
		public bool cachedZ;
		public bool cachedClampToGround;
		public float cachedClampDistance;
		public bool setOrientation;
		public Deferred dfrd = new Deferred();

		public void Update(ProjectileAction action, CATContext context)
		{
			if (projectile == null) return;
			// A new projectile leaves from its start, whatever the prefab's own position.
			if (elapsed == 0f) projectile.transform.position = start;

			elapsed += Time.deltaTime;
			if (action.movementType == MovementType.Duration)
			{
				// Duration mode: with a duration of 2 and a linear curve, 0.5 s elapsed puts the
				// projectile a quarter of the way from start to end.
				projectile.transform.position = Vector3.Lerp(start, end, action.curve.Evaluate(elapsed / durationOrSpeed));
			}
			else
			{
				// Speed mode: each step has length speed × frame time toward the end; at speed 10
				// and 0.02 s per frame that is 0.2 units.
				Vector3 dir = ((end - projectile.transform.position)).normalized * durationOrSpeed * Time.deltaTime;

				// Disabling an axis also moves the end onto the projectile's current value on that
				// axis, so later frames and the arrival check see no gap there.
				if (cachedX == false)
				{
					dir.x = 0;
					end.x = projectile.transform.position.x;
				}

				if (cachedY == false)
				{
					dir.y = 0;
					end.y = projectile.transform.position.y;
				}

				if (cachedZ == false)
				{
					dir.z = 0;
					end.z = projectile.transform.position.z;
				}

				if (setOrientation)
				{
					// Faces along this frame's step, which excludes any disabled axes.
					projectile.transform.rotation = Quaternion.FromToRotation(Vector3.forward, dir.normalized);
				}

				projectile.transform.position += dir;
				// Remaining distance, again ignoring disabled axes.
				var distance = (projectile.transform.position - end);

				if (cachedX == false)
				{
					distance.x = 0;
				}

				if (cachedY == false)
				{
					distance.y = 0;
				}

				if (cachedZ == false)
				{
					distance.z = 0;
				}

				// Arrival: when the remaining distance is no more than one frame's step (0.2 units
				// in the example above), the projectile snaps onto the end rather than stepping
				// past it.
				if (distance.magnitude <= durationOrSpeed * Time.deltaTime)
				{
					projectile.transform.position = end;
					if (cachedClampToGround)
					{
						Clamp(projectile.transform);
					}

					// Continuous mode stays at the end without resolving its Deferred; every other
					// speed mode destroys the projectile and fires the Deferred with true.
					if (action.movementType != MovementType.Continuous)
					{
						GameObject.Destroy(projectile);
						projectile = null;
						dfrd.Callback(true);
					}
				}
			}

			// Ground clamping is reapplied every frame after the move, in both modes, while the
			// projectile exists.
			if (cachedClampToGround && projectile != null)
			{
				Clamp(projectile.transform);
			}

			// If the duration is up.
			if (action.movementType == MovementType.Duration)
			{
				// Duration mode ends by time alone: once elapsed reaches the duration, the
				// projectile is destroyed and the Deferred fires, wherever the curve left it.
				if (elapsed >= durationOrSpeed)
				{
					GameObject.Destroy(projectile);
					projectile = null;
					dfrd.Callback(true);
				}
			}
		}

		/// <summary>
		/// Casts a ray straight down from one unit above the projectile; on a hit it sets the
		/// height to the hit point plus cachedClampDistance, and with no hit it leaves the position
		/// as is. Starting one unit up lets the ray find ground slightly above the projectile.
		/// </summary>
		private void Clamp(Transform transform)
		{
			RaycastHit hitInfo;
			if (Physics.Raycast(new Vector3(transform.position.x, transform.position.y + 1, transform.position.z), -Vector3.up, out hitInfo))
			{
				transform.position = new Vector3(transform.position.x, hitInfo.point.y + cachedClampDistance, transform.position.z);
			}
		}
	}
}
