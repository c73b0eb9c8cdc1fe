// Stands in for Unity's ParticleSystem: keeps its settings and the particles emitted; nothing moves or is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Settings the main and emission modules set go straight into this system's fields, but
	/// particles never age here, so they stay until SetParticles drops them, unlike Unity, where
	/// each dies when its lifetime runs out.
	/// </summary>
	public sealed class ParticleSystem : Component
	{
		readonly List<Particle> m_Particles = new List<Particle>();
		bool m_Playing;
		float m_Start;
		internal int m_MaxParticles = 1000;
		internal float m_Duration = 5f, m_StartLifetime = 5f, m_Rate = 10f;
		internal bool m_Loop = true;

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float remainingLifetime { get; set; }
		}

		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
		}
		public struct MainModule
		{
			readonly ParticleSystem p;
			internal MainModule(ParticleSystem p) { this.p = p; }
			public float duration { get { return p.m_Duration; } set { p.m_Duration = value; } }
			public bool loop { get { return p.m_Loop; } set { p.m_Loop = value; } }
			public int maxParticles { get { return p.m_MaxParticles; } set { p.m_MaxParticles = value; } }
			public MinMaxCurve startLifetime { get { return p.m_StartLifetime; } set { p.m_StartLifetime = value.constant; } }
		}
		public struct EmissionModule
		{
			readonly ParticleSystem p;
			internal EmissionModule(ParticleSystem p) { this.p = p; }
			public MinMaxCurve rateOverTime { get { return p.m_Rate; } set { p.m_Rate = value.constant; } }
		}

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public int particleCount => m_Particles.Count;
		public bool isPlaying => m_Playing && (m_Loop || Time.time - m_Start < m_Duration);
		public void Play() { m_Start = Time.time; m_Playing = true; }
		/// <summary>
		/// withChildren is ignored here, unlike Unity, whose Stop also stops child systems.
		/// </summary>
		public void Stop(bool withChildren = true) { m_Playing = false; }
		public void Emit(int count)
		{
			for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
				m_Particles.Add(new Particle { position = transform.position, remainingLifetime = m_StartLifetime });
		}
		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, n);
			return n;
		}
		// particles set with no life left are gone, as in Unity
		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0) m_Particles.Add(particles[i]);
		}
	}
}
