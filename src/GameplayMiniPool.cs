/*
 * Init must run before any other member, since every pool, stack and the dictionary stay null
 * until then. Monsters, projectiles, tap areas and skull spikes come from fixed pools, each with a
 * Get and a Return pair. The three projectile particle kinds use stacks that grow only when every
 * emitter made so far is in use. A return hides an emitter after a delay, and only then can it be
 * reused. Dragon fire emitters are made once per dragon type and never returned; EverySecondUpdate
 * hides them, and the blood emitter, once their last particles are gone. Flash and aura sprites
 * are borrowed from MainManager's sprite pool and given back when their fade ends.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// The battle's own pool. Monsters, projectiles, the particles some projectiles carry, the tap
// areas of skulls and the skull spikes are made from MainManager's prefabs and reused. It also
// plays the battle's short effects: blood, flashes, auras and the dragons' fire.
public class GameplayMiniPool : MonoBehaviour
{
    /// <summary>
    /// One emitter serves every blood burst; each call moves it to the new spot and emits again.
    /// </summary>
    [SerializeField] private EllipsoidParticleEmitter greenBloodParticles;

    /// <summary>
    /// Its transform becomes the parent of the flash and aura sprites.
    /// </summary>
    private IGameplayManager manager;
    private MBPool<MonsterController> monstersPool;
    private MBPool<ProjectileController> projectilesPool;
    private MBPool<InvisibleButton> invisibleButtonsPool;
    private MBPool<AnimatorWrapper> skullSpikesPool;
    /// <summary>
    /// Idle emitters, one stack per projectile particle kind; they start empty.
    /// </summary>
    private Stack<EllipsoidParticleEmitter> fuseParticlesStack;
    private Stack<EllipsoidParticleEmitter> asteroidParticlesStack;
    private Stack<EllipsoidParticleEmitter> hurricaneParticlesStack;
    /// <summary>
    /// One fire emitter per dragon type, shared by its bursts and its lasting fire; entries are
    /// never removed here.
    /// </summary>
    private Dictionary<Constants.Gameplay.DragonHelperTypes, EllipsoidParticleEmitter> dragonFireballParticlesDictionary;

    /// <summary>
    /// Call once per battle before anything else; the pools are built from MainManager's prefabs at
    /// this point.
    /// </summary>
    public void Init(IGameplayManager gameplayManager)
    {
        manager = gameplayManager;
        monstersPool = new MBPool<MonsterController>(transform, MainManager.Instance.MonsterPrefab, 10);
        projectilesPool = new MBPool<ProjectileController>(transform, MainManager.Instance.ProjectilePrefab, 10);
        invisibleButtonsPool = new MBPool<InvisibleButton>(transform, MainManager.Instance.InvisibleButtonPrefab, 2);
        skullSpikesPool = new MBPool<AnimatorWrapper>(transform, MainManager.Instance.DragonSpikesPrefab, 5);
        fuseParticlesStack = new Stack<EllipsoidParticleEmitter>();
        asteroidParticlesStack = new Stack<EllipsoidParticleEmitter>();
        hurricaneParticlesStack = new Stack<EllipsoidParticleEmitter>();
        dragonFireballParticlesDictionary = new Dictionary<Constants.Gameplay.DragonHelperTypes, EllipsoidParticleEmitter>();
    }

    public MonsterController GetMonsterFromPool()
    {
        return monstersPool.GetObjectFromPool();
    }

    public void ReturnMonsterToPool(MonsterController monster)
    {
        monstersPool.ReturnObjectToPool(monster);
    }

    public ProjectileController GetProjectileFromPool()
    {
        return projectilesPool.GetObjectFromPool();
    }

    public void ReturnProjectileToPool(ProjectileController projectile)
    {
        projectilesPool.ReturnObjectToPool(projectile);
    }

    public InvisibleButton GetInvisibleButtonFromPool()
    {
        return invisibleButtonsPool.GetObjectFromPool();
    }

    public void ReturnInvisibleButtonToPool(InvisibleButton invisibleButton)
    {
        invisibleButtonsPool.ReturnObjectToPool(invisibleButton);
    }

    public AnimatorWrapper GetSkullSpikesFromPool()
    {
        return skullSpikesPool.GetObjectFromPool();
    }

    public void ReturnSkullSpikesToPool(AnimatorWrapper skullSpikes)
    {
        skullSpikesPool.ReturnObjectToPool(skullSpikes);
    }

    /// <summary>
    /// Hands out an emitter that is cleared and already emitting. Give it back through the matching
    /// Return method so it lands in the same stack.
    /// </summary>
    public EllipsoidParticleEmitter GetProjectileFuseParticlesFromPool()
    {
        return GetParticles(fuseParticlesStack, MainManager.Instance.ProjectileFuseParticlesPrefab);
    }

    /// <summary>
    /// The delay should cover the life of the last emitted particles, or flames still on screen are
    /// hidden with the emitter.
    /// </summary>
    public void ReturnProjectileFuseParticlesToPool(EllipsoidParticleEmitter particles, float delay)
    {
        ReturnParticles(fuseParticlesStack, particles, delay);
    }

    public EllipsoidParticleEmitter GetProjectileAsteroidParticlesFromPool()
    {
        return GetParticles(asteroidParticlesStack, MainManager.Instance.ProjectileAsteroidParticlesPrefab);
    }

    public void ReturnProjectileAsteroidParticlesToPool(EllipsoidParticleEmitter particles, float delay)
    {
        ReturnParticles(asteroidParticlesStack, particles, delay);
    }

    public EllipsoidParticleEmitter GetProjectileHurricaneParticlesFromPool()
    {
        return GetParticles(hurricaneParticlesStack, MainManager.Instance.ProjectileWindParticlesPrefab);
    }

    public void ReturnProjectileHurricaneParticlesToPool(EllipsoidParticleEmitter particles, float delay)
    {
        ReturnParticles(hurricaneParticlesStack, particles, delay);
    }

    public void CreateGreenBlood(Vector3 position)
    {
        greenBloodParticles.gameObject.SetActive(true);
        greenBloodParticles.transform.position = position;
        // Gives one burst; EverySecondUpdate hides the emitter later, once no particles are left.
        greenBloodParticles.Emit();
    }

    // A burst of fire where a dragon's shot lands.
    public void CreateDragonFireballParticles(Constants.Gameplay.DragonHelperTypes dragonType, Vector3 position)
    {
        EllipsoidParticleEmitter particles = GetDragonFireballParticles(dragonType, position);
        // Clearing emit makes this a single burst, even if the same dragon's lasting fire was on,
        // and lets EverySecondUpdate hide the emitter afterwards.
        particles.emit = false;
        particles.Emit();
    }

    // Turns a dragon's lasting fire (the red dragon's breath) on or off at the given place.
    public void SetDragonFireballParticlesActive(Constants.Gameplay.DragonHelperTypes dragonType, Vector3 position, bool active)
    {
        // Switching it off leaves the live flames to fade out; EverySecondUpdate then hides the
        // emitter.
        GetDragonFireballParticles(dragonType, position).emit = active;
    }

    // A white flash over the whole camera, fading in 0.5 s.
    public void CreateFlashEffect()
    {
        // The sprite is borrowed from the shared pool and given back in the fade's OnComplete.
        tk2dSprite flashSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
        flashSprite.transform.parent = manager.transform;
        flashSprite.SetSprite(MainManager.Instance.UIAtlas, "whiteSquare");
        flashSprite.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.center.x, MainManager.Instance.GlobalCameraRect.center.y, manager.transform.position.z - 20f);
        // Scale is the camera rect divided by the sprite's size: a 10 x 6 rect over a 2 x 2 sprite
        // gives 5 x 3, filling the view.
        flashSprite.scale = new Vector2(MainManager.Instance.GlobalCameraRect.size.x / flashSprite.GetBounds().size.x, MainManager.Instance.GlobalCameraRect.size.y / flashSprite.GetBounds().size.y);
        flashSprite.color = new Color(1f, 1f, 1f, 0.75f);
        DOTween.ToAlpha(() => flashSprite.color, newColor => flashSprite.color = newColor, 0f, 0.5f).SetEase(Ease.OutSine).OnComplete(() => MainManager.Instance.Pool.FinishUsingSprite(flashSprite));
    }

    public void CreatePlayerAuraExplosion(Vector3 position)
    {
        // endScale is applied against the 0.1 start scale, so 6 means a 60-fold growth.
        CreateAura(position, new Color(1f, 0.85f, 0.3f), 6f);
    }

    public void CreatePowerupUseEffect(Vector3 position)
    {
        CreateAura(position, Color.white, 2f);
    }

    public void CreatePlayerUpgradeLevelEffect(Vector3 position)
    {
        CreateAura(position, new Color(0.99f, 0.9f, 0.32f), 3f);
    }

    // Hides the emitters that have stopped and whose last particles are gone.
    public void EverySecondUpdate()
    {
        foreach (EllipsoidParticleEmitter particles in dragonFireballParticlesDictionary.Values)
        {
            HideIfFinished(particles);
        }
        HideIfFinished(greenBloodParticles);
    }

    private void HideIfFinished(EllipsoidParticleEmitter particles)
    {
        // An emitter that is still emitting stays shown even when it happens to have zero
        // particles at this moment.
        if (particles.gameObject.activeSelf && !particles.emit && particles.particleCount == 0)
        {
            particles.gameObject.SetActive(false);
        }
    }

    private EllipsoidParticleEmitter GetDragonFireballParticles(Constants.Gameplay.DragonHelperTypes dragonType, Vector3 position)
    {
        EllipsoidParticleEmitter particles;
        // The first call for a type makes the emitter; later calls reuse it and only move it.
        if (!dragonFireballParticlesDictionary.TryGetValue(dragonType, out particles))
        {
            particles = Instantiate(MainManager.Instance.FireParticlesPrefab).GetComponent<EllipsoidParticleEmitter>();
            particles.transform.parent = transform;
            dragonFireballParticlesDictionary.Add(dragonType, particles);
        }
        // Turned on again on every call, since EverySecondUpdate may have hidden it.
        particles.gameObject.SetActive(true);
        particles.transform.position = position;
        return particles;
    }

    private EllipsoidParticleEmitter GetParticles(Stack<EllipsoidParticleEmitter> particlesStack, GameObject prefab)
    {
        // Pops the most recently returned emitter, or makes a new one when none is idle; a new one
        // gets its parent only when it is returned.
        EllipsoidParticleEmitter particles = particlesStack.Count > 0 ? particlesStack.Pop() : Instantiate(prefab).GetComponent<EllipsoidParticleEmitter>();
        particles.gameObject.SetActive(true);
        // Drops particles left over from its last projectile before it emits again.
        particles.ClearParticles();
        particles.emit = true;
        return particles;
    }

    // The particles leave their projectile at once and stop emitting; after the delay, when those
    // already emitted have faded, they are hidden and can be reused.
    private void ReturnParticles(Stack<EllipsoidParticleEmitter> particlesStack, EllipsoidParticleEmitter particles, float delay)
    {
        particles.transform.parent = transform;
        particles.emit = false;
        // The final false makes the delay run in scaled time, so a zero timeScale also holds the
        // return back.
        DOVirtual.DelayedCall(delay, () =>
        {
            particles.gameObject.SetActive(false);
            // An emitter is pushed only after it is hidden, so GetParticles never hands out one
            // whose old particles are still showing.
            particlesStack.Push(particles);
        }, false);
    }

    private void CreateAura(Vector3 position, Color color, float endScale)
    {
        tk2dSprite aura = MainManager.Instance.Pool.GetNextDynamicSprite();
        aura.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
        aura.color = color;
        Renderer auraRenderer = aura.GetComponent<Renderer>();
        // The materials are compared by name rather than by reference, so a material with the same
        // name is left in place.
        if (auraRenderer.sharedMaterial.name != MainManager.Instance.UIAdditiveAtlasMaterial.name)
        {
            auraRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
        }
        aura.transform.parent = manager.transform;
        aura.transform.position = position;
        aura.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
        // The growth takes 0.3 s and the fade runs from 0.1 s to 0.35 s. The scale tween has
        // therefore ended before the sprite is given back.
        aura.transform.DOScale(new Vector3(endScale, endScale, 1f), 0.3f).SetEase(Ease.OutCubic);
        DOTween.ToAlpha(() => aura.color, newColor => aura.color = newColor, 0f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutSine).OnComplete(() => MainManager.Instance.Pool.FinishUsingSprite(aura));
    }
}
