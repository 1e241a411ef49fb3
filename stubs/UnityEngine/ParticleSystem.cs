// Stand-in for Unity's ParticleSystem, written from this project's calls.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	// Whether the system plays and emits; no particle is simulated.
	public class ParticleSystem : Component
	{
		private bool m_EmissionEnabled = true;

		public bool isPlaying { get; private set; }

		// The emission settings; like Unity's module, a copy of it still writes to this system.
		public struct EmissionModule
		{
			private readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public bool enabled
			{
				get => m_System.m_EmissionEnabled;
				set => m_System.m_EmissionEnabled = value;
			}
		}

		public EmissionModule emission => new EmissionModule(this);

		public void Play() => Play(true);

		// Plays this system and, if asked, the systems in its children.
		public void Play(bool withChildren)
		{
			isPlaying = true;
			if (withChildren) foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>()) child.isPlaying = true;
		}

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			isPlaying = false;
			if (withChildren) foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>()) child.isPlaying = false;
		}
	}
}
