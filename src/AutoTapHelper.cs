using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

// The ghost sword floating beside the knight. While active, the battle makes it attack on its own
// timer; it hits what is in the knight's weapon range from its own position, with the knight's
// damage and critical chance, and reports the hit as not done by the knight.
public class AutoTapHelper : MonoBehaviour
{
    public event PlayerController.OnAttackHandler OnAttack;

    private void DispatchOnAttack(List<GameObject> monstersInAttackRangeList, BigInteger damage, bool critical)
    {
        if (OnAttack != null)
        {
            OnAttack(monstersInAttackRangeList, damage, critical, false);
        }
    }

    [SerializeField] private tk2dSprite weaponSprite;

    private List<GameObject> enemiesInAttackRangeList;

    public bool IsActive { get; private set; }
    public MonsterController NearestMonster { get; set; }

    public void Init()
    {
        enemiesInAttackRangeList = new List<GameObject>();
    }

    public void SetActive(bool active)
    {
        IsActive = active;
        gameObject.SetActive(active);
    }

    public void ChangeWeaponSprite(string spriteName)
    {
        weaponSprite.SetSprite(MainManager.Instance.GameplayAtlas, spriteName);
    }

    public void Attack(PlayerController player, BossController boss, BossController megaBoss, bool playCriticalHitSound)
    {
        enemiesInAttackRangeList.Clear();

        if (NearestMonster != null && GetDistanceToMonster(NearestMonster) <= PlayerController.WEAPON_RANGE_DISTANCE)
        {
            enemiesInAttackRangeList.Add(NearestMonster.gameObject);
        }

        // As for the knight, a rushing boss is hit on both sides of the sword, and boss takes
        // priority over megaBoss.
        BossController rushingBoss = boss.State == Constants.Enemy.BossStates.RushingNow ? boss : (megaBoss.State == Constants.Enemy.BossStates.RushingNow ? megaBoss : null);
        if (rushingBoss != null)
        {
            var distance = rushingBoss.transform.position.x - rushingBoss.GetCollider().size.x * 0.5f - weaponSprite.transform.position.x;
            if (Mathf.Abs(distance) <= PlayerController.WEAPON_RANGE_DISTANCE)
            {
                enemiesInAttackRangeList.Add(rushingBoss.gameObject);
            }
        }

        // The sword only swings when something is in reach.
        if (enemiesInAttackRangeList.Count == 0)
        {
            return;
        }

        var damage = player.GetActualDamage(0);
        var critical = UnityEngine.Random.Range(0, 101) <= player.GetCriticalHitChance();
        if (critical)
        {
            damage *= player.GetCriticalHitMultiplier();
        }

        DispatchOnAttack(enemiesInAttackRangeList, damage, critical);

        MainManager.Instance.GlobalSound.PlaySound((critical && playCriticalHitSound) ? SoundManager.Sounds.CriticalHit : SoundManager.Sounds.KnightAttack);
    }

    public void EnemyHitRebound(bool critical)
    {
        DOTween.Complete(GetHashCode() + "enemyhitRebound");

        var mult = critical ? 2f : 1f;

        var s = DOTween.Sequence().SetId(GetHashCode() + "enemyhitRebound");
        s.Insert(0f, weaponSprite.transform.DOShakePosition(0.05f * mult, Vector3.left * 0.1f * mult, 15, 30f, false, true));
        s.Insert(0.05f * mult, weaponSprite.transform.DOLocalMoveX(0f, 0.05f * mult));
    }

    // From the sword to the monster's near collider edge; negative once the monster is past the
    // sword.
    public float GetDistanceToMonster(MonsterController monster)
    {
        if (monster != null)
        {
            return monster.transform.position.x - monster.GetCollider().size.x * 0.5f - weaponSprite.transform.position.x;
        }

        return Constants.Gameplay.XBorderFar;
    }
}
