using System;
using UnityEngine;

// Sits beside a particle emitter and calls back once the particles it emitted are all gone.
public class ParticlesExtension : MonoBehaviour
{
    private Action<ParticlesExtension> onEmitCompletedCallback;
    private bool particlesWereEmitted;

    public EllipsoidParticleEmitter Particles { get { return GetComponent<EllipsoidParticleEmitter>(); } }

    // Null clears the callback.
    public void SetOnEmitCompletedCallback(Action<ParticlesExtension> callback)
    {
        onEmitCompletedCallback = callback;
        particlesWereEmitted = false;
    }

    private void Update()
    {
        if (onEmitCompletedCallback != null)
        {
            if (Particles.particleCount > 0)
            {
                particlesWereEmitted = true;
            }
            else if (particlesWereEmitted)
            {
                particlesWereEmitted = false;
                onEmitCompletedCallback(this);
            }
        }
    }
}
