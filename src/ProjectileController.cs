using System;
using System.Collections.Generic;
using UnityEngine;
using ProjectileTypes = Constants.OtherObjects.ProjectileTypes;

// A shot of the battle: snowball, cannonball, arrow, poison drop or a dragon's missile. The
// manager sets its type and place, then moves it every frame (CustomUpdate) and checks it every
// 0.05 s (InfrequentUpdate). It reports each enemy it touches and, when its flight is over,
// OnDestroy; the manager then gives it back to the pool. Speeds are in units per second.
public class ProjectileController : MonoBehaviour
{
    // Monsters and bosses stand at this height under the manager.
    private const float GROUND_Y = -3.56f;

    public event Action<ProjectileController, GameObject> OnEnemyContacted;
    public event Action<ProjectileController> OnDestroy;

    private void DispatchOnEnemyContacted(GameObject enemy)
    {
        if (OnEnemyContacted != null)
        {
            OnEnemyContacted(this, enemy);
        }
    }

    private void DispatchOnDestroy()
    {
        if (OnDestroy != null)
        {
            OnDestroy(this);
        }
    }

    private IGameplayManager manager;
    private PlayerController player;
    private tk2dSprite sprite;
    private AreaCaster raycaster;
    private HashSet<GameObject> contactedEnemiesHashSet;
    private InvisibleButton linkedInvisibleButton;
    private Vector2 velocity;
    private float gravity;
    private float spin;
    private Vector2 dragonFireballTarget;
    // Time left until an aimed dragon shot reaches its target; 0 for a shot that is not aimed.
    private float flightTime;
    private bool rolling;
    private bool finished;

    public ProjectileTypes Type { get; private set; }
    public Constants.Gameplay.DragonHelperTypes Caster { get; private set; }
    public int DamageMultiplier { get; set; }
    public EllipsoidParticleEmitter LinkedParticles { get; set; }

    // The tap area that follows a skull. A tap on it (enabled with the ControlledSkeletonHeads
    // artefact) blows the skull up where it is.
    public InvisibleButton LinkedInvisibleButton
    {
        get { return linkedInvisibleButton; }
        set
        {
            if (linkedInvisibleButton != null)
            {
                linkedInvisibleButton.OnDown -= HandleLinkedInvisibleButtonOnDown;
            }
            linkedInvisibleButton = value;
            if (linkedInvisibleButton != null)
            {
                linkedInvisibleButton.OnDown += HandleLinkedInvisibleButtonOnDown;
            }
        }
    }

    private void Awake()
    {
        sprite = GetComponentInChildren<tk2dSprite>();
        raycaster = new AreaCaster(4, "LEnemies");
        contactedEnemiesHashSet = new HashSet<GameObject>();
    }

    // Called first for every shot, as the object comes from the pool: clears what the last shot
    // left.
    public void SetType(ProjectileTypes newType)
    {
        Type = newType;
        Caster = Constants.Gameplay.DragonHelperTypes.Null;
        DamageMultiplier = 1;
        LinkedParticles = null;
        LinkedInvisibleButton = null;
        contactedEnemiesHashSet.Clear();
        rolling = false;
        finished = false;
        transform.rotation = Quaternion.identity;
        sprite.scale = Vector3.one;
        sprite.SetSprite(MainManager.Instance.GameplayAtlas, "projectile" + newType);
    }

    // A dragon fireball is aimed at the target point and looks like its dragon's.
    public void SetDragonFireballData(Vector2 targetPosition, Constants.Gameplay.DragonHelperTypes caster)
    {
        dragonFireballTarget = targetPosition;
        Caster = caster;
        sprite.SetSprite(MainManager.Instance.GameplayAtlas, "projectile" + Type + caster);
    }

    public void UpgradeToCritical()
    {
        DamageMultiplier = MainManager.Instance.DynamicBalanceData.DragonCriticalDamageMultiplier;
        sprite.scale = new Vector3(1.5f, 1.5f, 1f);
    }

    // Launches the shot. index tells apart shots fired together: each further cannonball of a
    // volley flies farther, and an arrow from the bow (0) goes up while one from the camera's left
    // edge (1) flies flat. A dragon's arrow (2) and fireball are aimed with
    // DragonProjectileTrajectoryData, under the gravity it solves for.
    public void Init(IGameplayManager gameplayManager, PlayerController gameplayPlayer, int index)
    {
        manager = gameplayManager;
        player = gameplayPlayer;
        velocity = Vector2.zero;
        gravity = 15f;
        spin = 0f;
        flightTime = 0f;
        switch (Type)
        {
            case ProjectileTypes.PoisonDrop:
            case ProjectileTypes.PoisonSupportDrop:
                gravity = 30f;
                break;
            case ProjectileTypes.Cannonball:
                velocity = new Vector2(4f + index * 0.75f, 6f);
                spin = -360f;
                break;
            case ProjectileTypes.Arrow:
            case ProjectileTypes.ArmorArrow:
                if (index == 2)
                {
                    // A dragon's arrow lands on the ground ahead, as far as a dragon's fireball
                    // with no enemy to aim at: from 2 units ahead to the camera's right edge. Its
                    // gravity is the arrows' 15, which the solver's arrow mode assumes too.
                    dragonFireballTarget = new Vector2(UnityEngine.Random.Range(transform.position.x + 2f, MainManager.Instance.GlobalCameraRect.xMax), manager.transform.position.y + GROUND_Y);
                    Aim(true);
                }
                else
                {
                    velocity = index == 0 ? new Vector2(9f, 9f) : new Vector2(12f, 3f);
                }
                break;
            case ProjectileTypes.GorinichDagger:
                velocity = new Vector2(9f, 0f);
                spin = -720f;
                break;
            case ProjectileTypes.SkeletonBomb:
                velocity = new Vector2(4f, 5f);
                spin = -180f;
                break;
            case ProjectileTypes.PhoenixAsteroid:
                velocity = new Vector2(6f, -2f);
                break;
            case ProjectileTypes.GreyHurricane:
                velocity = new Vector2(5f, -4f);
                spin = 720f;
                break;
            case ProjectileTypes.VikingAxe:
                velocity = new Vector2(6f, 4f);
                spin = -720f;
                break;
            case ProjectileTypes.RoyalRuby:
                velocity = new Vector2(8f, 2f);
                spin = -360f;
                break;
            case ProjectileTypes.DragonFireball:
                gravity = 5f;
                Aim(false);
                break;
        }
    }

    // The solver's y(t) = y0 + v0y * t - 1/2 * gravity * t^2 meets the target at T; with no
    // solution (T = 0) the shot flies on from the solver's speed under the same gravity.
    private void Aim(bool arrowMode)
    {
        DragonProjectileTrajectoryData trajectory = DragonProjectileTrajectoryData.CalculateBasedOnY(transform.position.x, transform.position.y, dragonFireballTarget.x, dragonFireballTarget.y, arrowMode);
        velocity = trajectory.Velocity0;
        flightTime = trajectory.T;
    }

    public void CustomUpdate()
    {
        if (finished)
        {
            return;
        }

        float deltaTime = Time.smoothDeltaTime;
        Vector2 position = transform.position;
        velocity.y -= gravity * deltaTime;
        position += velocity * deltaTime;
        // Makes the step exact under constant gravity, so an aimed shot stays on its solved curve.
        position.y += 0.5f * gravity * deltaTime * deltaTime;
        if (rolling)
        {
            // On the ground it also moves back with the world as the player walks.
            position.x -= player.Speed.x / 100f * deltaTime * 60f;
        }
        bool targetReached = false;
        if (flightTime > 0f)
        {
            flightTime -= deltaTime;
            if (flightTime <= 0f)
            {
                position = dragonFireballTarget;
                targetReached = true;
            }
        }
        transform.position = new Vector3(position.x, position.y, transform.position.z);

        if (spin != 0f)
        {
            transform.Rotate(Vector3.forward * spin * deltaTime);
        }
        else if (Type == ProjectileTypes.Arrow || Type == ProjectileTypes.ArmorArrow)
        {
            transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg, Vector3.forward);
        }

        raycaster.UpdateWithCircle(position, GetBounds().extents.x);
        for (int i = 0; i < raycaster.NumContactedColliders; i++)
        {
            GameObject enemy = raycaster.ContactingCollidersArray[i].gameObject;
            // An enemy is reported once; only the hurricane goes on through the enemies it hits.
            if (contactedEnemiesHashSet.Add(enemy))
            {
                if (GetIfExplodes())
                {
                    Explode();
                    return;
                }
                DispatchOnEnemyContacted(enemy);
                if (Type != ProjectileTypes.GreyHurricane)
                {
                    Finish();
                    return;
                }
            }
        }

        float groundY = manager.transform.position.y + GROUND_Y;
        if (targetReached)
        {
            Finish();
        }
        else if (Type != ProjectileTypes.DragonFireball && !rolling && velocity.y < 0f && position.y - GetBounds().extents.y <= groundY)
        {
            if (GetIfExplodes())
            {
                Explode();
            }
            else if (Type == ProjectileTypes.Cannonball || Type == ProjectileTypes.GreyHurricane)
            {
                // Cannonballs and the hurricane go on rolling along the ground.
                rolling = true;
                velocity.y = 0f;
                gravity = 0f;
                transform.position = new Vector3(position.x, groundY + GetBounds().extents.y, transform.position.z);
            }
            else
            {
                Finish();
            }
        }
    }

    // Ends the flight of a shot that has left the camera to the side or below.
    public void InfrequentUpdate()
    {
        Rect cameraRect = MainManager.Instance.GlobalCameraRect;
        Bounds bounds = GetBounds();
        if (!finished && (transform.position.x - bounds.extents.x > cameraRect.xMax || transform.position.x + bounds.extents.x < cameraRect.xMin || transform.position.y + bounds.extents.y < cameraRect.yMin))
        {
            Finish();
        }
    }

    public Bounds GetBounds()
    {
        return sprite.GetBounds();
    }

    // Skulls and asteroids blow up on the first enemy or the ground and hurt everything around;
    // the manager finds the enemies, so the projectile itself is given as the contact.
    private bool GetIfExplodes()
    {
        return Type == ProjectileTypes.SkeletonBomb || Type == ProjectileTypes.PhoenixAsteroid;
    }

    private void Explode()
    {
        DispatchOnEnemyContacted(gameObject);
        Finish();
    }

    private void Finish()
    {
        finished = true;
        DispatchOnDestroy();
    }

    private void HandleLinkedInvisibleButtonOnDown(InvisibleButton target)
    {
        if (!finished)
        {
            Explode();
        }
    }
}
