// UnityEngine legacy particles (EllipsoidParticleEmitter, ParticleAnimator, Particle): plain stand-in holding emission state and the particles emitted (nothing simulates them).
namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position { get; set; }
		public float energy { get; set; }
	}

	public class ParticleEmitter : Component
	{
		const int BurstCount = 10;
		const float BurstEnergy = 3f;
		public bool emit { get; set; } = true;
		public Particle[] particles { get; set; } = new Particle[0];
		public int particleCount { get { return particles.Length; } }
		public void ClearParticles() { particles = new Particle[0]; }

		/// <summary>
		/// Always adds ten particles of energy 3 at the transform; Unity emits a random
		/// minEmission–maxEmission count.
		/// </summary>
		public void Emit()
		{
			Particle[] all = new Particle[particles.Length + BurstCount];
			particles.CopyTo(all, 0);
			for (int i = particles.Length; i < all.Length; i++) all[i] = new Particle { position = transform.position, energy = BurstEnergy };
			particles = all;
		}
	}

	public class EllipsoidParticleEmitter : ParticleEmitter
	{
	}

	public class ParticleAnimator : Component
	{
		public Color[] colorAnimation { get; set; } = new Color[5];
	}
}
