// Stands in for Unity's ParticleSystem: keeps its particles and settings; nothing moves or is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		readonly List<Particle> m_Particles = new List<Particle>();
		bool m_Playing, m_Paused;
		float m_Start;
		internal int m_MaxParticles = 1000;
		internal float m_Duration = 5f, m_StartLifetime = 5f, m_StartSize = 1f, m_StartSpeed = 5f, m_Rate = 10f;
		internal bool m_Loop = true, m_EmissionEnabled = true, m_PlayOnAwake = true;
		internal Color m_StartColor = Color.white;

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float rotation { get; set; }
			public Vector3 rotation3D { get; set; }
			public float angularVelocity { get; set; }
			public float startSize { get; set; }
			public Vector3 startSize3D { get; set; }
			public Color32 startColor { get; set; }
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
			public uint randomSeed { get; set; }
			public float GetCurrentSize(ParticleSystem system) => startSize;
			public Color32 GetCurrentColor(ParticleSystem system) => startColor;
		}

		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}
		public struct MinMaxGradient
		{
			public Color color { get; set; }
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
		public struct MainModule
		{
			readonly ParticleSystem p;
			internal MainModule(ParticleSystem p) { this.p = p; }
			public float duration { get { return p.m_Duration; } set { p.m_Duration = value; } }
			public bool loop { get { return p.m_Loop; } set { p.m_Loop = value; } }
			public bool playOnAwake { get { return p.m_PlayOnAwake; } set { p.m_PlayOnAwake = value; } }
			public int maxParticles { get { return p.m_MaxParticles; } set { p.m_MaxParticles = value; } }
			public MinMaxCurve startLifetime { get { return p.m_StartLifetime; } set { p.m_StartLifetime = value.constant; } }
			public MinMaxCurve startSize { get { return p.m_StartSize; } set { p.m_StartSize = value.constant; } }
			public MinMaxCurve startSpeed { get { return p.m_StartSpeed; } set { p.m_StartSpeed = value.constant; } }
			public MinMaxGradient startColor { get { return p.m_StartColor; } set { p.m_StartColor = value.color; } }
			public float simulationSpeed { get; set; }
		}
		public struct EmissionModule
		{
			readonly ParticleSystem p;
			internal EmissionModule(ParticleSystem p) { this.p = p; }
			public bool enabled { get { return p.m_EmissionEnabled; } set { p.m_EmissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return p.m_Rate; } set { p.m_Rate = value.constant; } }
		}
		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Color32 startColor { get; set; }
			public float startSize { get; set; }
			public float startLifetime { get; set; }
		}

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
		public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
		public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
		public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public float duration => m_Duration;
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public float time { get { return m_Playing ? Time.time - m_Start : 0; } set { m_Start = Time.time - value; } }
		public int particleCount => m_Particles.Count;
		public bool isPlaying => m_Playing && !m_Paused && (m_Loop || Time.time - m_Start < m_Duration);
		public bool isPaused => m_Paused;
		public bool isStopped => !isPlaying && !m_Paused;
		public bool isEmitting => isPlaying;
		public bool IsAlive(bool withChildren = true) => isPlaying || m_Particles.Count > 0;
		public void Play(bool withChildren = true) { if (!m_Playing || m_Paused) { if (!m_Paused) m_Start = Time.time; m_Playing = true; m_Paused = false; } }
		public void Stop(bool withChildren = true) { m_Playing = false; m_Paused = false; }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) Clear(); }
		public void Pause(bool withChildren = true) { if (m_Playing) m_Paused = true; }
		public void Clear(bool withChildren = true) => m_Particles.Clear();
		public void Simulate(float t, bool withChildren = true, bool restart = true) { m_Start = Time.time - t; }
		public void Emit(int count)
		{
			for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
				m_Particles.Add(new Particle { position = transform.position, startSize = m_StartSize, startColor = m_StartColor, remainingLifetime = m_StartLifetime, startLifetime = m_StartLifetime });
		}
		public void Emit(EmitParams p, int count)
		{
			for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
				m_Particles.Add(new Particle { position = p.position, velocity = p.velocity, startSize = p.startSize, startColor = p.startColor, remainingLifetime = p.startLifetime, startLifetime = p.startLifetime });
		}
		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) m_Particles.Add(particles[i]);
		}
		public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);
	}
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
