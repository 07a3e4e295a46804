// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Counts particles without drawing them. While playing, its time runs and it emits emissionRate
	/// particles a second until duration has passed (or for ever when it loops); each particle lives
	/// startLifetime seconds. Stop ends the emission and leaves the live particles to die; Pause
	/// freezes it; Clear removes the particles. It plays when it wakes if playOnAwake is set.
	/// </summary>
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public float startLifetime;
			public float remainingLifetime;
		}

		/// <summary>Forwards to its system, as Unity's module does.</summary>
		public struct CollisionModule
		{
			internal ParticleSystem m_System;
			public bool enabled { get { return m_System.m_CollisionEnabled; } set { m_System.m_CollisionEnabled = value; } }
		}

		/// <summary>Forwards to its system, as Unity's module does.</summary>
		public struct TriggerModule
		{
			internal ParticleSystem m_System;
			public bool enabled { get { return m_System.m_TriggerEnabled; } set { m_System.m_TriggerEnabled = value; } }
		}

		readonly List<Particle> m_Particles = new List<Particle>();
		bool m_Playing, m_Paused, m_CollisionEnabled, m_TriggerEnabled;
		float m_Time, m_Due;

		public bool playOnAwake = true;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public float startLifetime { get; set; } = 5f;

		public CollisionModule collision { get { return new CollisionModule { m_System = this }; } }
		public TriggerModule trigger { get { return new TriggerModule { m_System = this }; } }

		public float time { get { return m_Time; } set { m_Time = value; } }
		public int particleCount { get { return m_Particles.Count; } }
		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		/// <summary>Playing and still within its duration (or looping).</summary>
		public bool isEmitting { get { return isPlaying && (loop || m_Time < duration); } }

		/// <summary>Playing, paused, or with particles still alive.</summary>
		public bool IsAlive() { return m_Playing || m_Paused || m_Particles.Count > 0; }

		public void Play()
		{
			if (!m_Playing && !m_Paused) m_Time = 0f;
			m_Playing = true;
			m_Paused = false;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_Due = 0f;
		}

		public void Pause()
		{
			if (m_Playing) m_Paused = true;
		}

		public void Clear() { m_Particles.Clear(); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
				m_Particles.Add(new Particle { position = transform.position, startLifetime = startLifetime, remainingLifetime = startLifetime });
		}

		/// <summary>Restarts it, runs it for t seconds in steps of a frame, and leaves it paused there.</summary>
		public void Simulate(float t) { Simulate(t, true, true); }

		/// <summary>Runs it for t seconds in steps of a frame, from the start when restart is set, else
		/// from where it is, and leaves it paused there. withChildren is not read: each system runs alone.</summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			if (restart)
			{
				Clear();
				m_Time = 0f;
				m_Due = 0f;
			}
			m_Playing = true;
			m_Paused = false;
			for (float left = t; left > 0f; left -= 1f / 60f) Advance(Math.Min(left, 1f / 60f));
			m_Paused = true;
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) m_Particles.Add(particles[i]);
		}

		void Awake()
		{
			if (playOnAwake) Play();
		}

		void Update()
		{
			if (!m_Paused) Advance(Time.deltaTime);
		}

		void Advance(float dt)
		{
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_Particles[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i);
				else m_Particles[i] = p;
			}
			if (!m_Playing) return;
			bool emitting = isEmitting;
			m_Time += dt;
			if (emitting)
			{
				m_Due += dt * emissionRate;
				Emit((int)m_Due);
				m_Due -= (int)m_Due;
			}
			if (!loop && m_Time >= duration && m_Particles.Count == 0) m_Playing = false;
			else if (loop && duration > 0f) m_Time %= duration;
		}
	}
}
