using System;
using System.Collections.Generic;
using ScottGarland;
using UnityEngine;

// Burning on a monster or boss. Each burn deals its damage per second, paid out in ticks every
// 0.2 s (InfrequentUpdate runs every 0.05 s). Stackable burns add up; the exclusive burn (fire
// ability or potion) replaces the last one and must be renewed, or it goes out after 0.5 s.
public class HittableByFire : MonoBehaviour
{
    private const float TICK_INTERVAL = 0.2f;
    private const float EXCLUSIVE_DURATION = 0.5f;

    public event Action<BigInteger> OnHit;

    private void DispatchOnHit(BigInteger damage)
    {
        if (OnHit != null)
        {
            OnHit(damage);
        }
    }

    private IHittable owner;
    private EllipsoidParticleEmitter fireParticles;
    // ObjectA is the damage per second, ObjectB the time left.
    private List<Container2<BigInteger, float>> stackableBurnsList;
    private Container2<BigInteger, float> exclusiveBurn;
    private float tickTimeout;

    public void Init(IHittable newOwner)
    {
        owner = newOwner;
        fireParticles = GetComponentInChildren<EllipsoidParticleEmitter>(true);
        stackableBurnsList = new List<Container2<BigInteger, float>>();
        exclusiveBurn = new Container2<BigInteger, float>(0, 0f);
    }

    // Puts every burn out. With hideParticles the flames vanish at once, otherwise the ones
    // already emitted die out on their own.
    public void Reset(bool hideParticles)
    {
        stackableBurnsList.Clear();
        exclusiveBurn.ObjectB = 0f;
        tickTimeout = TICK_INTERVAL;
        fireParticles.emit = false;
        if (hideParticles)
        {
            fireParticles.ClearParticles();
            fireParticles.gameObject.SetActive(false);
        }
    }

    public void SetOnFireExclusive(BigInteger damagePerSecond)
    {
        exclusiveBurn.ObjectA = damagePerSecond;
        exclusiveBurn.ObjectB = EXCLUSIVE_DURATION;
        Ignite();
    }

    public void SetOnFireStackable(BigInteger damagePerSecond, float duration)
    {
        stackableBurnsList.Add(new Container2<BigInteger, float>(damagePerSecond, duration));
        Ignite();
    }

    public void InfrequentUpdate()
    {
        if (!GetIfBurning())
        {
            return;
        }

        // The 0.01 margin keeps float drift from 0.2 - 4 * 0.05 from delaying a tick by a call.
        tickTimeout -= 0.05f;
        if (tickTimeout < 0.01f)
        {
            tickTimeout = TICK_INTERVAL;
            BigInteger damage = exclusiveBurn.ObjectB >= 0.01f ? exclusiveBurn.ObjectA : 0;
            foreach (var burn in stackableBurnsList)
            {
                damage += burn.ObjectA;
            }
            damage = Utils.MultiplyBigIntegerByFloat(damage, TICK_INTERVAL);
            if (damage > 0)
            {
                DispatchOnHit(damage);
            }
        }

        exclusiveBurn.ObjectB -= 0.05f;
        foreach (var burn in stackableBurnsList)
        {
            burn.ObjectB -= 0.05f;
        }
        stackableBurnsList.RemoveAll(burn => burn.ObjectB < 0.01f);

        SyncParticlesManually();
    }

    // Moves the flames onto the owner, which may have been moved or reparented since, and lets
    // them emit only while it burns.
    public void SyncParticlesManually()
    {
        fireParticles.transform.position = owner.GetCenterPosition() - Vector3.forward * 0.3f;
        fireParticles.emit = GetIfBurning();
    }

    public bool GetIfAnyParticlesAreVisible()
    {
        return fireParticles.gameObject.activeSelf && fireParticles.particleCount > 0;
    }

    // Halves the energy left to every live flame, so they die out sooner.
    public void SpeedUpParticlesClearance()
    {
        Particle[] particles = fireParticles.particles;
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].energy *= 0.5f;
        }
        fireParticles.particles = particles;
    }

    private void Ignite()
    {
        if (!fireParticles.gameObject.activeSelf)
        {
            fireParticles.gameObject.SetActive(true);
            fireParticles.ClearParticles();
        }
        SyncParticlesManually();
    }

    private bool GetIfBurning()
    {
        return exclusiveBurn.ObjectB >= 0.01f || stackableBurnsList.Count > 0;
    }
}
