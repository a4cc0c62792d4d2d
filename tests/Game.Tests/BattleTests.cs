/*
 * Builds the battle's enemies, powerups, dragon helper state, treasure horse and projectiles in
 * code, then steps simulated time with Boot.Step and calls their CustomUpdate or InfrequentUpdate
 * directly, recording each event and gameplay request into lists that the asserts compare. Each
 * test first calls Boot.Game(true), because Init methods and expected values read
 * MainManager.Instance and its DynamicBalanceData. Small builder methods (Add, Enemy, Monster,
 * Boss, Powerups, Horse, Projectile) wire serialized fields through reflection and SceneBuilder.
 * Run repeats frames until a condition holds and fails after a frame cap. Several tests end by
 * checking that FrameLoop.Errors stayed empty over the stepped frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using ScottGarland;
using UnityEngine;
using Xunit;
using Dragon = Constants.Gameplay.DragonHelperTypes;
using Damage = Constants.Gameplay.DamageTypes;
using Hit = Constants.Enemy.HitResults;
using Powerup = Constants.Gameplay.PowerupTypes;
using States = PowerupManager.PowerupStates;
using Shot = Constants.OtherObjects.ProjectileTypes;

// The battle's objects built as the battle scene holds them (the serialized fields set as Unity's loader does) and driven as
// GameplayManager drives them: Init, then CustomUpdate each frame and InfrequentUpdate every 0.05 s.
public partial class BattleTests
{
	/// <summary>
	/// One step of 1/30 s. Run's default cap of 2000 frames is therefore about 66.7 s of simulated
	/// time.
	/// </summary>
	const float Frame = 1f / 30f;

	// The gameplay manager as the battle's objects see it; records what they ask of it.
	class Gameplay : MonoBehaviour, IGameplayManager
	{
		/// <summary>
		/// Requests are kept in the order they arrive, as "cannon", "poison", "spear True", "spear
		/// False", "snowball", "freeze" and "unfreeze". Tests clear the list between phases and
		/// compare it whole or count one entry.
		/// </summary>
		public readonly List<string> Calls = new List<string>();
		/// <summary>
		/// Returned by GetSnowballOrFreezeTarget. While it is null, the snowball and freeze
		/// powerups decline to be used.
		/// </summary>
		public BossController Target;
		/// <summary>
		/// Being an iterator, the body runs, and "cannon" is recorded, only when the returned
		/// enumerator is first advanced, not when the method is called.
		/// </summary>
		public IEnumerator ShootCannonCoroutine() { Calls.Add("cannon"); yield break; }
		public void DropPoison(bool normalDrop) { Calls.Add("poison"); }
		public void SetSpearMode(bool active) { Calls.Add("spear " + active); }
		/// <summary>
		/// An empty list, so lightning never has anything to strike here.
		/// </summary>
		public List<IHittable> GetLightningTargets(bool fromPowerup) { return new List<IHittable>(); }
		public IEnumerator LightningCoroutine(bool fromPowerup, List<IHittable> lightningTargets) { yield break; }
		public void LaunchSnowball(BossController target) { Calls.Add("snowball"); }
		public IEnumerator CreateFireParticlesCoroutine(bool fromPowerup) { yield break; }
		public BossController GetSnowballOrFreezeTarget() { return Target; }
		public void FreezeTarget(BossController target) { Calls.Add("freeze"); }
		public void UnfreezeAllTargets() { Calls.Add("unfreeze"); }
		/// <summary>
		/// A zero-size box at the origin.
		/// </summary>
		public Bounds GetActionAreaBounds() { return new Bounds(); }
		/// <summary>
		/// Every property type reports a player damage of 1.
		/// </summary>
		public BigInteger GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes type) { return 1; }
	}

	static T Add<T>(string name, Transform parent) where T : Component
	{
		// A fresh object is made a child of parent with worldPositionStays false, so its local
		// position stays at zero under the parent.
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	// A monster or boss: the body is its own transform, the fall animator sits in its container, burning on a child.
	static T Enemy<T>(Transform parent, string bodyField) where T : MonoBehaviour
	{
		// The object is named after the component type, e.g. "MonsterController".
		T enemy = Add<T>(typeof(T).Name, parent);
		// The private body field is pointed at the enemy's own transform. A misspelt field name
		// makes GetField return null and this line throw.
		enemy.GetType().GetField(bodyField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(enemy, enemy.transform);
		SceneBuilder.Fill(enemy, 2);
		SceneBuilder.Field<Animator>(enemy, "fallAnimator").transform.SetParent(SceneBuilder.Field<Transform>(enemy, "fallAnimationContainer"), false);
		Add<EllipsoidParticleEmitter>("FireParticles", Add<HittableByFire>("Fire", enemy.transform).transform);
		return enemy;
	}

	static MonsterController Monster(Transform parent, float x, Constants.Enemy.MonsterTypes type = Constants.Enemy.MonsterTypes.Normal)
	{
		MonsterController monster = Enemy<MonsterController>(parent, "monsterTransform");
		monster.Init(x, 0f, null, type, 1, 1, false, 1, 1f, 1, 0);
		return monster;
	}

	// The stand-in Animator plays no clip: the fall clip's drop below the camera is made here.
	static void PlayFall(Component enemy)
	{
		// The animator's object is moved 30 units down inside its container, which is what the
		// death callback waits for.
		SceneBuilder.Field<Animator>(enemy, "fallAnimator").transform.localPosition = new Vector3(0f, -30f, 0f);
	}

	static void Run(Func<bool> done, Action frame, int maxFrames = 2000)
	{
		// The condition is checked before each step, so a condition already true steps no time.
		// Otherwise each pass steps one Frame and then runs the frame action.
		for (int i = 0; !done(); i++)
		{
			// Fails with "never happened" once maxFrames steps have passed without the condition.
			Assert.True(i < maxFrames, "never happened");
			Boot.Step(Frame);
			frame();
		}
	}

	[Fact]
	public void MonsterTakesBalanceHealthAndDiesAtZeroRaisingItsEvents()
	{
		// Must come before Monster, whose Init reads the balance data from MainManager.Instance.
		MainManager game = Boot.Game(true);
		Transform field = new GameObject("Gameplay").transform;
		MonsterController monster = Monster(field, 1f);
		BigInteger baseHealth = game.DynamicBalanceData.MonstersHealthList[0];

		Assert.Equal(baseHealth, monster.InitialHealth);
		Assert.Equal(baseHealth, monster.Health);
		Assert.Equal(Constants.Layers.ENEMIES, monster.gameObject.layer);
		Assert.StartsWith("m01", monster.EnemyTag);
		Assert.StartsWith("monster_01_", SceneBuilder.Field<tk2dSprite>(monster, "sprite").CurrentSprite.name);

		var died = new List<MonsterController>();
		var finished = new List<Hit>();
		monster.OnMonsterDied += m => { died.Add(m); Assert.True(m.IsStillAlive); };
		Assert.Equal(Hit.Injured, monster.Hit(1, 1f, Damage.Regular, false, (m, r) => finished.Add(r)));
		Assert.Equal(baseHealth - 1, monster.Health);
		// The bar shows remaining over initial health to four decimals. With the shipped first
		// health of 6, a hit of 1 leaves 5/6 ≈ 0.8333. ToInt32 needs the health to fit in an int.
		Assert.Equal((float)BigInteger.ToInt32(baseHealth - 1) / BigInteger.ToInt32(baseHealth), SceneBuilder.Field<tk2dUIProgressBar>(monster, "healthBar").Value, 4);
		Assert.Empty(died);

		Assert.Equal(Hit.Defeated, monster.Hit(baseHealth - 1, 1f, Damage.Cannon, true, (m, r) => finished.Add(r)));
		Assert.Equal(new[] { monster }, died);
		Assert.False(monster.IsStillAlive);
		Assert.Equal(Constants.Layers.DEFAULT, monster.gameObject.layer);
		Assert.False(SceneBuilder.Field<tk2dUIProgressBar>(monster, "healthBar").gameObject.activeSelf);
		// A dead monster ignores later hits with NoResult and raises no second death event.
		Assert.Equal(Hit.NoResult, monster.Hit(5, 1f, Damage.Regular, false, (m, r) => finished.Add(r)));

		// The finished callback waits for the body to fall below the camera, then the body is back under its parent.
		Boot.Step(Frame, 5);
		Assert.Empty(finished);
		PlayFall(monster);
		Run(() => finished.Count > 0, () => { });
		Assert.Equal(new[] { Hit.Defeated }, finished);
		// After the fall the body is returned under the Gameplay object it was built in.
		Assert.Equal(field, monster.transform.parent);
		Assert.Equal(monster.transform, SceneBuilder.Field<Transform>(monster, "fallAnimationContainer").parent);
		Assert.Empty(FrameLoop.Errors);
	}

	// The knight as the demo equips it: Init, a sword with no properties and the first ring, no armor.
	[Fact]
	public void KnightWithoutArmorGetsItsDamage()
	{
		MainManager game = Boot.Game(true);
		PlayerController knight = new GameObject("Player").AddComponent<PlayerController>();
		SceneBuilder.Fill(knight, 2);
		knight.Init();
		knight.SyncLevel(1);
		// A sword with an empty property dictionary and a price of 0 coins, so it adds no property
		// to the knight's damage.
		knight.EquipNewItem(Constants.Gameplay.EquipmentTypes.Swords, new EquipmentData("SW_DEMO", "05", Constants.Gameplay.EquipmentTypes.Swords, new SwordsComplexNameData(true), Constants.Gameplay.CurrencyTypes.Coins, 0, new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>()));
		knight.EquipNewItem(Constants.Gameplay.EquipmentTypes.Rings, game.RingsDataDictionary["RN_1"]);
		// With no armor, the first ring and this sword, the actual damage is the first entry of
		// the knight damage list, so nothing equipped changes it.
		Assert.Equal(game.DynamicBalanceData.KnightDamageList[0], knight.GetActualDamage(1, true));
	}

	[Fact]
	public void MonsterHealthFollowsBossLevelKingdomStrongnessAndTheDamagePotion()
	{
		Boot.Game(true);
		MonsterController monster = Monster(new GameObject("Gameplay").transform, 1f);
		BigInteger baseHealth = MainManager.Instance.DynamicBalanceData.MonstersHealthList[0];

		// Boss level 3 adds 2 increments (0.1 each), two hardenings 2 x 0.05: kingdom 10 x 1.2 x 1.1 = 13.2 times the base.
		monster.Init(1f, 0f, null, Constants.Enemy.MonsterTypes.Normal, 1, 2, false, 1, 10f, 3, 2);
		Assert.Equal(Utils.MultiplyBigIntegerByFloat(baseHealth, 13.2f), monster.InitialHealth);
		// Boss level 6 starts the interval over; a strong monster multiplies the base.
		monster.Init(1f, 0f, null, Constants.Enemy.MonsterTypes.Strong, 1, 2, false, 5, 2f, 6, 0);
		Assert.Equal(baseHealth * 10, monster.InitialHealth);
		Assert.Equal("f02", monster.EnemyTag);
		Assert.Equal("fat_02", SceneBuilder.Field<tk2dSprite>(monster, "sprite").CurrentSprite.name);
		Assert.Equal(Constants.Enemy.EnemyTypes.StrongMonster, monster.GetEnemyType());
		// Spawned under the damage potion: 25% to 75% of its health left, shown on the bar.
		monster.Init(1f, 0f, null, Constants.Enemy.MonsterTypes.Strong, 1, 2, true, 5, 2f, 6, 0);
		// The bounds use integer division, so the lower bound is rounded down: an initial health
		// of 10 allows 2 to 7.
		Assert.InRange(BigInteger.ToInt32(monster.Health), BigInteger.ToInt32(monster.InitialHealth) / 4, BigInteger.ToInt32(monster.InitialHealth) * 3 / 4);
		// The bar is compared exactly, so it must use the same GetBigIntegerPercentage helper on
		// the same two values.
		Assert.Equal(Utils.GetBigIntegerPercentage(monster.InitialHealth, monster.Health), SceneBuilder.Field<tk2dUIProgressBar>(monster, "healthBar").Value);
	}

	[Fact]
	public void HypnotizedMonsterRunsRightMeetingEachNeighbourAndLeavesTheCamera()
	{
		Boot.Game(true);
		Transform field = new GameObject("Gameplay").transform;
		MonsterController a = Monster(field, 0f), b = Monster(field, 1f), c = Monster(field, 2f);
		// Neighbours are chained a → b → c, and the hypnotized runner follows this chain to meet
		// each one in turn.
		a.ActiveMonsterToTheRight = b;
		b.ActiveMonsterToTheRight = c;
		var met = new List<MonsterController>();
		var finished = new List<Hit>();
		bool died = false;
		a.OnHypnotizedEncounteredAnotherMonster += (self, other) => { Assert.Same(a, self); met.Add(other); };
		a.OnMonsterDied += m => died = true;

		// A hypnotize hit of 0 damage still counts as a defeat. It returns Defeated and raises
		// OnMonsterDied at once, while the finished callback waits for the run to end.
		Assert.Equal(Hit.Defeated, a.Hit(0, 1f, Damage.Hypnotize, false, (m, r) => finished.Add(r)));
		Assert.True(died);
		// The sprite is flipped so that it faces right, the way it runs.
		Assert.True(SceneBuilder.Field<tk2dSprite>(a, "sprite").FlipX);
		Run(() => finished.Count > 0, () => { });

		Assert.Equal(new[] { b, c }, met);
		Assert.Equal(new[] { Hit.Defeated }, finished);
		// The finished callback comes only once the runner has passed the camera's right edge.
		Assert.True(a.transform.localPosition.x >= MainManager.Instance.GlobalCameraRect.xMax);
		Assert.True(b.IsStillAlive && c.IsStillAlive);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void PoisonAndBurningTickEveryFifthOfASecondOnlyWhileTheMonsterLives()
	{
		Boot.Game(true);
		MonsterController monster = Monster(new GameObject("Gameplay").transform, 1f);
		var poison = new List<BigInteger>();
		var fire = new List<BigInteger>();
		monster.OnPoisonTick += (target, damage) => poison.Add(damage);
		monster.OnFireTick += (target, damage) => { Assert.Same(monster, target); fire.Add(damage); };
		// Time is not stepped between calls, so the tick counts below reflect one 0.05 s
		// InfrequentUpdate per call. For example, 40 calls are 2 s, which gives 10 ticks at five a
		// second.
		Action<int> ticks = n => { for (int i = 0; i < n; i++) monster.InfrequentUpdate(); };

		// Poison pays what it absorbed about five times a second (float drift makes it every fifth call, not fourth).
		monster.PoisonDamageAbsorbed = 10;
		Assert.NotEqual(Color.white, SceneBuilder.Field<tk2dSprite>(monster, "sprite").color);
		ticks(40);
		Assert.InRange(poison.Count, 8, 10);
		// Each tick pays the whole absorbed amount of 10 rather than a share of it.
		Assert.All(poison, damage => Assert.Equal((BigInteger)10, damage));
		int paid = poison.Count;
		// With nothing absorbed, the ticks stop, the tint returns to white and the poison
		// particles are hidden.
		monster.PoisonDamageAbsorbed = 0;
		ticks(10);
		Assert.Equal(paid, poison.Count);
		Assert.Equal(Color.white, SceneBuilder.Field<tk2dSprite>(monster, "sprite").color);
		Assert.False(SceneBuilder.Field<EllipsoidParticleEmitter>(monster, "poisonParticles").gameObject.activeSelf);

		// A stackable burn of 100 a second for 1 s pays 20 five times; re-initialising a pooled monster must not double the ticks.
		monster.Init(1f, 0f, null, Constants.Enemy.MonsterTypes.Normal, 1, 1, false, 1, 1f, 1, 0);
		EllipsoidParticleEmitter flames = monster.FireComponent.GetComponentInChildren<EllipsoidParticleEmitter>(true);
		monster.FireComponent.SetOnFireStackable(100, 1f);
		Assert.True(flames.gameObject.activeSelf && flames.emit);
		// 28 calls are 1.4 s, enough for the 1 s burn. Worked case: 100 per second × 0.2 s = 20 a
		// tick, five ticks.
		ticks(28);
		Assert.Equal(new BigInteger[] { 20, 20, 20, 20, 20 }, fire);
		// The flames stop emitting once the burn has run out.
		Assert.False(flames.emit);

		// The exclusive burn is replaced, not stacked, adds to the stackable ones and goes out after 0.5 s.
		fire.Clear();
		// The second exclusive burn replaces the first, so only one 50-per-second burn is running.
		monster.FireComponent.SetOnFireExclusive(50);
		monster.FireComponent.SetOnFireExclusive(50);
		monster.FireComponent.SetOnFireStackable(100, 0.2f);
		ticks(12);
		// Worked case over 12 calls (0.6 s): at 0.2 s the exclusive 50 × 0.2 = 10 plus the
		// stackable 100 × 0.2 = 20 give 30; at 0.4 s only the exclusive 10 remains; the 0.5 s
		// exclusive burn has ended before 0.6 s.
		Assert.Equal(new BigInteger[] { 30, 10 }, fire);

		// Ticks after death are dropped.
		fire.Clear();
		// The monster is killed with exactly its remaining health and no finished callback. A burn
		// set afterwards pays no ticks.
		monster.Hit(monster.Health, 1f, Damage.Fire, false, null);
		monster.FireComponent.SetOnFireStackable(100, 1f);
		ticks(8);
		Assert.Empty(fire);
	}

	static BossController Boss(Transform parent)
	{
		BossController boss = Enemy<BossController>(parent, "bossTransform");
		boss.InitBoss(3, 1000);
		return boss;
	}

	[Fact]
	public void BossAppearsWalksInRushesAcrossAndReportsEachRush()
	{
		MainManager game = Boot.Game(true);
		BossController boss = Boss(new GameObject("Gameplay").transform);
		Rect camera = game.GlobalCameraRect;
		Assert.Equal(Constants.Enemy.BossStates.Hidden, boss.State);
		Assert.Equal("b03", boss.EnemyTag);
		Assert.True(boss.CompareTag("Boss"));
		Assert.Same(game.BossesAtlas, SceneBuilder.Field<tk2dSprite>(boss, "sprite").Collection);

		// ReadyToRush places the boss beyond the camera's right edge.
		boss.PrepareToRush(false);
		Assert.Equal(Constants.Enemy.BossStates.ReadyToRush, boss.State);
		Assert.True(boss.transform.localPosition.x > camera.xMax);
		// The boss walks in within 100 frames until it is inside the right edge.
		Run(() => boss.transform.localPosition.x <= camera.xMax, boss.CustomUpdate, 100);
		float x = boss.transform.localPosition.x;
		Boot.Step(Frame, 5);
		boss.CustomUpdate();
		// Once inside, it waits: five more frames and an update leave x unchanged until Rush is
		// called.
		Assert.Equal(x, boss.transform.localPosition.x);

		var rushes = new List<bool>();
		boss.OnRushFinished += (b, first) => rushes.Add(first);
		boss.Rush();
		Assert.Equal(Constants.Enemy.BossStates.RushingNow, boss.State);
		Assert.Equal(Constants.Layers.ENEMIES, boss.gameObject.layer);
		Run(() => rushes.Count > 0, boss.CustomUpdate, 500);
		// A rush ends only after the boss has crossed past the camera's left edge, and the boss
		// then counts as AlreadyRushed.
		Assert.True(boss.transform.localPosition.x < camera.xMin);
		Assert.True(boss.AlreadyRushed);

		boss.PrepareToRush(false);
		boss.Rush();
		Run(() => rushes.Count > 1, boss.CustomUpdate, 500);
		Assert.Equal(new[] { true, false }, rushes);

		boss.Hide();
		Assert.Equal(Constants.Enemy.BossStates.Hidden, boss.State);
		Assert.False(SceneBuilder.Field<tk2dSprite>(boss, "sprite").gameObject.activeSelf);
		// Hide parks the boss at XBorderFar with its sprite object inactive.
		Assert.Equal(Constants.Gameplay.XBorderFar, boss.transform.localPosition.x);
	}

	[Fact]
	public void RushingBossIsHeldByIceSlowedByStunAndPoisonAndPushedBackByABounceHit()
	{
		Boot.Game(true);
		BossController boss = Boss(new GameObject("Gameplay").transform);
		boss.PrepareToRush(false);
		boss.Rush();
		// The boss is set at x = 0 so that every measured step lies well inside the camera.
		boss.transform.localPosition = new Vector3(0f, boss.transform.localPosition.y, boss.transform.localPosition.z);
		// Returns one frame's movement. Negative means leftward, the rushing direction.
		Func<float> step = () => { float x = boss.transform.localPosition.x; Boot.Step(Frame); boss.CustomUpdate(); return boss.transform.localPosition.x - x; };
		float normal = step();
		Assert.True(normal < 0f);

		boss.Freeze(true);
		// A manual freeze holds the boss completely still.
		Assert.Equal(0f, step());
		boss.Freeze(false);
		boss.FrozenManuallyTimeout = 0.1f;
		Assert.True(boss.Frozen);
		// The 0.1 s timeout keeps it frozen until two infrequent updates, 2 × 0.05 s, have used it
		// up.
		boss.InfrequentUpdate();
		boss.InfrequentUpdate();
		Assert.False(boss.Frozen);
		Assert.Equal(normal, step(), 4);

		boss.StunTimeout = 1f;
		// A running stun cuts the step to a fifth.
		Assert.Equal(normal / 5f, step(), 4);
		boss.StunTimeout = 0f;
		boss.SetPoisonSlowDownPercantage(0.5f);
		boss.PoisonDamageAbsorbed = 10;
		// A slowdown of 0.5 while poison is absorbed halves the step.
		Assert.Equal(normal / 2f, step(), 4);
		boss.PoisonDamageAbsorbed = 0;

		// A bounce hit throws it back for a few frames, never past the camera's right edge; then it comes on again.
		Assert.Equal(Hit.Injured, boss.Hit(1, 1f, Damage.Regular, false, true, null, null));
		Assert.True(step() > 0f);
		// The push-back must end within 60 frames and never reach the camera's right edge.
		for (int frames = 0; step() >= 0f; frames++)
		{
			Assert.True(frames < 60 && boss.transform.localPosition.x < MainManager.Instance.GlobalCameraRect.xMax);
		}
	}

	[Fact]
	public void BossDiesAtZeroAndMegaBossLivesChooseGhostOrBody()
	{
		MainManager game = Boot.Game(true);
		Transform field = new GameObject("Gameplay").transform;
		BossController boss = Boss(field);
		// Boss 31 uses the second atlas. Starting at 250 of 1000 puts the bar at 0.25, and the
		// boss counts as already rushed.
		boss.InitBoss(31, 1000, true, 250);
		Assert.Same(game.BossesAtlas2, SceneBuilder.Field<tk2dSprite>(boss, "sprite").Collection);
		Assert.Equal(0.25f, SceneBuilder.Field<tk2dUIProgressBar>(boss, "healthBar").Value);
		Assert.True(boss.AlreadyRushed);
		boss.RestoreHealth();
		Assert.Equal((BigInteger)1000, boss.Health);

		var finished = new List<Hit>();
		Action<BossController, Hit, bool> done = (b, r, x) => finished.Add(r);
		Assert.Equal(Hit.Injured, boss.Hit(400, 1f, Damage.Sword, false, false, null, done));
		Assert.Equal((BigInteger)600, boss.Health);
		// Worked case: 1000 − 400 = 600, then 600 − 600 = 0 is the defeat.
		Assert.Equal(Hit.Defeated, boss.Hit(600, 1f, Damage.Lightning, false, false, null, done));
		Assert.Equal((BigInteger)0, boss.Health);
		Assert.Equal(Hit.NoResult, boss.Hit(1, 1f, Damage.Sword, false, false, null, done));
		boss.Defeat();
		Assert.Equal(Constants.Enemy.BossStates.Defeated, boss.State);
		PlayFall(boss);
		Run(() => finished.Count > 0, () => { });
		Assert.Equal(new[] { Hit.Defeated }, finished);
		Assert.Equal(field, boss.transform.parent);

		BossController mega = Boss(field);
		mega.InitMegaBoss(12, 2, 5000);
		Assert.Equal(Constants.Enemy.EnemyTypes.MegaBoss, mega.GetEnemyType());
		Assert.Null(mega.EnemyTag);
		Assert.Equal("megabossGhost_02", SceneBuilder.Field<tk2dSprite>(mega, "sprite").CurrentSprite.name);
		Assert.True(SceneBuilder.Field<EllipsoidParticleEmitter>(mega, "ghostParticles").gameObject.activeSelf);
		mega.InitMegaBoss(12, 1, 5000);
		Assert.Equal("mb12", mega.EnemyTag);
		Assert.Equal("megaboss_02", SceneBuilder.Field<tk2dSprite>(mega, "sprite").CurrentSprite.name);
		Assert.False(SceneBuilder.Field<EllipsoidParticleEmitter>(mega, "ghostParticles").gameObject.activeSelf);
		Assert.Empty(FrameLoop.Errors);
	}

	static PowerupManager Powerups(out Gameplay gameplay, Dictionary<Powerup, PowerupManager.PowerupData> saved = null)
	{
		gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
		// When no dictionary is given, the manager reads the save file's powerup data.
		var manager = new PowerupManager(gameplay, saved ?? MainManager.Instance.SaveFile.powerupManagerDataDictionary);
		manager.PostInit(1f, 2f, 1f);
		return manager;
	}

	static PowerupManager.PowerupData Data(PowerupManager manager, Powerup type)
	{
		// Throws KeyNotFoundException if the manager holds no entry for the type.
		return manager.GetDataDictionaryCopy()[type];
	}

	[Fact]
	public void PowerupIsUsedForItsTimeThenReloadsAndTheBoosterRefillsIt()
	{
		Boot.Game(true);
		PowerupManager manager = Powerups(out Gameplay gameplay);
		int reloadingChanges = 0;
		manager.OnReloadingChanged += () => reloadingChanges++;

		// A locked powerup cannot be used. UnlockPowerup makes it ready at once.
		Assert.False(manager.UsePowerup(Powerup.Spear));
		manager.UnlockPowerup(Powerup.Spear);
		Assert.True(manager.GetIfPowerupIsReadyToBeUsed(Powerup.Spear));
		Assert.True(manager.UsePowerup(Powerup.Spear));
		// A second use while it is running is refused and makes no gameplay call.
		Assert.False(manager.UsePowerup(Powerup.Spear));
		Assert.Equal(new[] { "spear True" }, gameplay.Calls);

		float useTime = Data(manager, Powerup.Spear).InitialUseTime;
		float used = 0f;
		Run(() => !manager.GetIfPowerupIsInUse(Powerup.Spear), () => { manager.CustomUpdate(); used += Time.deltaTime; });
		// The accumulated deltaTime covers the use time plus at most three frames of 1/30 s.
		Assert.InRange(used, useTime, useTime + 0.1f);
		Assert.Equal(new[] { "spear True", "spear False" }, gameplay.Calls);
		Assert.True(manager.GetIfPowerupIsReloading(Powerup.Spear));
		Assert.Equal(1, reloadingChanges);
		PowerupManager.PowerupData spear = Data(manager, Powerup.Spear);
		// AvailableDate is wall-clock UtcNow plus the cooldown, with 5 s allowed for the run.
		Assert.InRange((spear.AvailableDate - DateTime.UtcNow).TotalSeconds, spear.InitialCooldownTime - 5, spear.InitialCooldownTime);
		Assert.Equal(new[] { Powerup.Spear }, manager.GetReloadingPowerupsList());

		// The booster finishes running reloads within 0.2 s and divides later cooldowns by 3.
		manager.AllPowerupsOneThirdCooldownsTempBooster = true;
		Assert.True(Data(manager, Powerup.Spear).IsRefillingNow || manager.GetIfPowerupIsReloading(Powerup.Spear));
		// Reloads are timed by DateTime.UtcNow and not by simulated time, so real time must pass
		// before the booster's 0.2 s limit has been reached.
		Thread.Sleep(300);
		manager.CustomUpdate();
		Assert.True(manager.GetIfPowerupIsReadyToBeUsed(Powerup.Spear));
		// A finished reload restores the full use time and counts as the second reloading change.
		Assert.Equal(useTime, Data(manager, Powerup.Spear).UseTimeLeft);
		Assert.Equal(2, reloadingChanges);
		manager.UsePowerup(Powerup.Spear);
		Run(() => manager.GetIfPowerupIsReloading(Powerup.Spear), manager.CustomUpdate);
		// Under the booster the next cooldown is a third: 30 s would become 10 s.
		Assert.InRange((Data(manager, Powerup.Spear).AvailableDate - DateTime.UtcNow).TotalSeconds, spear.InitialCooldownTime / 3f - 5, spear.InitialCooldownTime / 3f);

		// Blocking stops a use; unblocking makes it available with its full time.
		manager.SetPowerupBlocked(Powerup.Spear, false);
		gameplay.Calls.Clear();
		manager.UsePowerup(Powerup.Spear);
		// Blocking a running spear ends its effect (the "spear False" call) and leaves the Blocked
		// state.
		manager.SetPowerupBlocked(Powerup.Spear, true);
		Assert.Equal(States.Blocked, Data(manager, Powerup.Spear).State);
		Assert.Equal(new[] { "spear True", "spear False" }, gameplay.Calls);
		manager.SetPowerupBlocked(Powerup.Spear, false);
		Assert.True(manager.GetIfPowerupIsReadyToBeUsed(Powerup.Spear));
	}

	[Fact]
	public void PowerupsAskTheGameplayForTheirEffectsAtTheirRates()
	{
		Boot.Game(true);
		PowerupManager manager = Powerups(out Gameplay gameplay);
		foreach (Powerup type in new[] { Powerup.Cannon, Powerup.Poison, Powerup.Snowball, Powerup.Freeze }) manager.UnlockPowerup(type);
		// Clears the calls, runs the given number of infrequent updates at 0.05 s each, and counts
		// the matching requests.
		Func<int, string, int> count = (ticks, call) => { gameplay.Calls.Clear(); for (int i = 0; i < ticks; i++) manager.InfrequentUpdate(); return gameplay.Calls.FindAll(c => c == call).Count; };

		// An unlocked cannon shoots every 3 s, at once when used and then about ten times as often.
		Assert.Equal(0, count(59, "cannon"));
		Assert.Equal(1, count(2, "cannon"));
		Assert.True(manager.UsePowerup(Powerup.Cannon));
		// In use, the cannon shoots on the very next update. Over 60 calls (3 s) it shoots about
		// every 0.3 s.
		Assert.Equal(1, count(1, "cannon"));
		Assert.InRange(count(60, "cannon"), 8, 10);
		// Poison drops at once, then its use time spread over the drops per use.
		Assert.Equal(0, count(60, "poison"));
		Assert.True(manager.UsePowerup(Powerup.Poison));
		float interval = Data(manager, Powerup.Poison).InitialUseTime / MainManager.Instance.DynamicBalanceData.PoisonDropsPerUse;
		// One drop comes at once, then one per interval over 3 s. For an interval of 0.5 s this
		// expects 1 + 6 = 7. The 0.001 keeps a quotient that lands just under a whole number from
		// losing a drop.
		Assert.Equal(1 + (int)(3f / interval + 0.001f), count(61, "poison"));

		// Without a target the snowball and the ice are not used and cost nothing.
		gameplay.Calls.Clear();
		Assert.False(manager.UsePowerup(Powerup.Snowball));
		Assert.False(manager.UsePowerup(Powerup.Freeze));
		// A refused freeze is still ready, so nothing was spent.
		Assert.True(manager.GetIfPowerupIsReadyToBeUsed(Powerup.Freeze));
		// A bare, uninitialised boss is enough here; it only has to be non-null.
		gameplay.Target = new GameObject("Boss").AddComponent<BossController>();
		Assert.True(manager.UsePowerup(Powerup.Snowball));
		Assert.True(manager.UsePowerup(Powerup.Freeze));
		manager.SetPowerupBlocked(Powerup.Freeze, true);
		// Blocking freeze while it is in use also releases every frozen target.
		Assert.Equal(new[] { "snowball", "freeze", "unfreeze" }, gameplay.Calls);
	}

	[Fact]
	public void SavedPowerupStatesAreRepairedOnLoad()
	{
		Boot.Game(true);
		DateTime now = DateTime.UtcNow;
		var saved = new Dictionary<Powerup, PowerupManager.PowerupData>();
		// Every powerup type first gets a default entry, so the manager finds data for each.
		foreach (Powerup type in Enum.GetValues(typeof(Powerup))) saved[type] = new PowerupManager.PowerupData(type);
		saved[Powerup.RapidSlash] = new PowerupManager.PowerupData(Powerup.RapidSlash, true, States.Available, 1f, now);
		saved[Powerup.Spear] = new PowerupManager.PowerupData(Powerup.Spear, true, States.Using, 2f, now);
		saved[Powerup.Lightning] = new PowerupManager.PowerupData(Powerup.Lightning, true, States.Reloading, 0f, now.AddSeconds(-1));
		saved[Powerup.Snowball] = new PowerupManager.PowerupData(Powerup.Snowball, true, States.Reloading, 0f, now.AddSeconds(50));
		saved[Powerup.Cannon] = new PowerupManager.PowerupData(Powerup.Cannon, true, States.Blocked, 0f, now);
		saved[Powerup.Fire] = new PowerupManager.PowerupData(Powerup.Fire, false, States.Using, 2f, now);
		var dispatched = new List<Powerup>();
		var gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
		var manager = new PowerupManager(gameplay, saved);
		manager.OnPowerupStateChanged += data => dispatched.Add(data.Type);
		// PostInit repairs the loaded states and raises nine state changes doing so. Reloading
		// with a passed date becomes Available with its full use time, a future date is kept,
		// Available, Using and Blocked states become Reloading or Available, and a locked Fire
		// keeps Using but is not in use.
		manager.PostInit(1f, 1f, 1f);

		Assert.Equal(9, dispatched.Count);
		Assert.Equal(States.Reloading, Data(manager, Powerup.RapidSlash).State);
		Assert.Equal(States.Reloading, Data(manager, Powerup.Spear).State);
		Assert.Equal(States.Available, Data(manager, Powerup.Lightning).State);
		Assert.Equal(Data(manager, Powerup.Lightning).InitialUseTime, Data(manager, Powerup.Lightning).UseTimeLeft);
		Assert.Equal(now.AddSeconds(50), Data(manager, Powerup.Snowball).AvailableDate);
		Assert.Equal(States.Available, Data(manager, Powerup.Cannon).State);
		Assert.Equal(States.Using, Data(manager, Powerup.Fire).State);
		Assert.False(manager.GetIfPowerupIsInUse(Powerup.Fire));
		// The Spear entry of the dictionary passed in still reads Using after the repair.
		Assert.Equal(States.Using, saved[Powerup.Spear].State);
		// Loading asks nothing of the gameplay, so a Using state does not restart its effect.
		Assert.Empty(gameplay.Calls);
	}

	[Fact]
	public void DragonHelperSummonRunsItsTimerAndSavedStatesResume()
	{
		Boot.Game(true);
		var dragon = new DragonHelperStateData(Dragon.PurpleInitial1, DragonHelperStateData.States.Null, DateTime.UtcNow, 2);
		int changed = 0, stayed = 0;
		dragon.OnStateChanged += d => changed++;
		dragon.OnTimerStateStayed += d => stayed++;

		// A counted summon adds one to the summons (2 → 3) and sets the target date to now plus
		// the summon duration.
		dragon.Summon(true);
		float duration = MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[Dragon.PurpleInitial1].SummonDuration;
		Assert.Equal(DragonHelperStateData.States.Summoned, dragon.State);
		Assert.Equal(3, dragon.Summons);
		Assert.InRange((dragon.TargetDate - DateTime.UtcNow).TotalSeconds, duration - 5, duration);
		Assert.InRange(dragon.CalculateTimeoutPercentage(), 0.9f, 1f);
		dragon.Summon(true);
		dragon.RefillAndSummon();
		dragon.UpdateTimers();
		Assert.Equal(1, changed);
		// The repeated summon, the refill and the timer update raise no further state change and
		// one stayed event between them.
		Assert.Equal(1, stayed);

		// A save keeps a running summon; an expired one, or a refill, ends on loading.
		var loaded = new DragonHelperStateData(Dragon.PurpleInitial1, dragon.GetSerializedJSON());
		Assert.Equal(DragonHelperStateData.States.Summoned, loaded.State);
		Assert.Equal(3, loaded.Summons);
		Assert.InRange((loaded.TargetDate - dragon.TargetDate).TotalSeconds, -0.01, 0.01);
		// An expired summon and a running refill both come back as Null on loading.
		Assert.Equal(DragonHelperStateData.States.Null, new DragonHelperStateData(Dragon.RedFire3, DragonHelperStateData.States.Summoned, DateTime.UtcNow.AddSeconds(-1), 1).State);
		Assert.Equal(DragonHelperStateData.States.Null, new DragonHelperStateData(Dragon.RedFire3, DragonHelperStateData.States.Refilling, DateTime.UtcNow.AddHours(1), 1).State);
		Assert.Equal(0, new DragonHelperStateData(Dragon.RedFire3, Boomlagoon.JSON.JSONObject.Parse("{\"s\":0,\"td\":45000}")).Summons);

		// Summons stop at 3; a summon that is not counted leaves them.
		dragon.SetNextState();
		Assert.Equal(DragonHelperStateData.States.Null, dragon.State);
		dragon.Summon(true);
		// Summons stop at 3 even for a counted summon. After ResetSummons, an uncounted summon
		// leaves them at 0.
		Assert.Equal(3, dragon.Summons);
		dragon.Reset();
		dragon.ResetSummons();
		dragon.Summon(false);
		Assert.Equal(0, dragon.Summons);
		// Five state changes in all since the first summon.
		Assert.Equal(5, changed);
		Assert.Equal(0, dragon.CalculateRefillSkipPrice());
	}

	static TreasureHorse Horse()
	{
		TreasureHorse horse = new GameObject("TreasureHorse").AddComponent<TreasureHorse>();
		SceneBuilder.Fill(horse, 2);
		// Gives the turbo button's object a BoxCollider before Init.
		SceneBuilder.Field<tk2dUIItem>(horse, "turboButton").gameObject.AddComponent<BoxCollider>();
		horse.Init(new GameObject("HorseCave").AddComponent<tk2dTiledSprite>());
		return horse;
	}

	[Fact]
	public void TreasureHorseArrivesBackAtTheLeftEdgeAndBringsADiamondWhenLoaded()
	{
		MainManager game = Boot.Game(true);
		TreasureHorse horse = Horse();
		horse.SetMirrorMode(false);
		horse.SetDiamondMode(1, true);
		horse.ApplySpeedPotion(true);
		Transform button = SceneBuilder.Field<tk2dUIItem>(horse, "turboButton").transform;
		Animator animator = SceneBuilder.Field<Animator>(horse, "horseAnimator");
		var arrivals = new List<bool>();
		horse.OnHorseArrived += withDiamond => arrivals.Add(withDiamond);
		// The horse starts at the camera's left edge.
		Assert.Equal(game.GlobalCameraRect.xMin, button.position.x);
		Assert.Equal(4f, animator.speed);
		float start = Time.time;

		// At the right edge it turns, loaded with treasure (and this time a diamond); only the return is an arrival.
		Run(() => horse.ReturningFromHangar, () => horse.CustomUpdate(true), 1000);
		// Reaching the right edge loads the treasure and the diamond but reports no arrival.
		Assert.Empty(arrivals);
		Assert.True(SceneBuilder.Field<tk2dSprite>(horse, "treasureSprite").gameObject.activeSelf);
		Assert.True(SceneBuilder.Field<tk2dSprite>(horse, "diamondSprite").gameObject.activeSelf);
		// A leg at four times the speed lasts a quarter of the income interval's half.
		Assert.InRange(Time.time - start, game.DynamicBalanceData.TreasureIncomeInterval / 8f - 0.1f, game.DynamicBalanceData.TreasureIncomeInterval / 8f + 0.1f);

		float x = button.position.x;
		// Passing false pauses the horse: its position holds and the animator speed drops to 0.
		horse.CustomUpdate(false);
		Assert.Equal(x, button.position.x);
		Assert.Equal(0f, animator.speed);
		Run(() => arrivals.Count > 0, () => horse.CustomUpdate(true), 1000);
		// The arrival back at the left edge reports true, because the diamond was carried, and the
		// treasure sprite is hidden.
		Assert.Equal(new[] { true }, arrivals);
		Assert.False(SceneBuilder.Field<tk2dSprite>(horse, "treasureSprite").gameObject.activeSelf);

		// In mirror mode the twin's arrival at the left edge, as the horse reaches the right one, pays too.
		horse.SetMirrorMode(true);
		Run(() => arrivals.Count > 1, () => horse.CustomUpdate(true), 1000);
		Assert.True(horse.ReturningFromHangar);
		// The twin's arrival reports false, since no diamond comes with it, while the horse itself
		// is at the right edge returning.
		Assert.Equal(new[] { true, false }, arrivals);
	}

	[Fact]
	public void TappingTheHorseSpeedsItUpForOneLeg()
	{
		Boot.Game(true);
		TreasureHorse horse = Horse();
		Animator animator = SceneBuilder.Field<Animator>(horse, "horseAnimator");
		var taps = new List<bool>();
		horse.OnHorseTap += first => taps.Add(first);

		horse.SimulateTap();
		horse.SimulateTap();
		// Only the first tap of the leg reports true. The second still counts, but no second boost
		// is added.
		Assert.Equal(new[] { true, false }, taps);
		Assert.True(horse.TapSpeedBoostApplied);
		Assert.Equal(1f, animator.speed);
		// The boost starts when the hop lands.
		Boot.Step(0.1f, 5);
		Assert.Equal(4f, animator.speed);
		horse.SetAdSpeedUpMode(true);
		Assert.Equal(8f, animator.speed);
		Run(() => horse.ReturningFromHangar, () => horse.CustomUpdate(true), 1000);
		Assert.False(horse.TapSpeedBoostApplied);
		Assert.Equal(2f, animator.speed);
		Assert.Empty(FrameLoop.Errors);
	}

	static ProjectileController Projectile(Shot type, Vector3 position, Gameplay gameplay, int index = 0)
	{
		GameObject root = new GameObject("Projectile");
		// The sprite sits on a child, where GetComponentInChildren finds it.
		Add<tk2dSprite>("Sprite", root.transform);
		ProjectileController shot = root.AddComponent<ProjectileController>();
		shot.SetType(type);
		shot.transform.position = position;
		shot.Init(gameplay, null, index);
		return shot;
	}

	[Fact]
	public void ProjectileFlightEndsOnceAtTheGroundTheTargetOrOffCamera()
	{
		MainManager game = Boot.Game(true);
		Gameplay gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
		var ended = new List<ProjectileController>();
		var contacts = new List<GameObject>();
		// Records every end of flight and every enemy contact for each watched projectile.
		Action<ProjectileController> watch = p => { p.OnDestroy += ended.Add; p.OnEnemyContacted += (s, e) => contacts.Add(e); };

		ProjectileController arrow = Projectile(Shot.Arrow, new Vector3(-3f, -3f, 0f), gameplay);
		watch(arrow);
		Assert.Equal("projectileArrow", arrow.GetComponentInChildren<tk2dSprite>().CurrentSprite.name);
		float top = -3f;
		Run(() => ended.Count > 0, () => { arrow.CustomUpdate(); top = Mathf.Max(top, arrow.transform.position.y); });
		// The arrow rises from −3 above −1 before coming down.
		Assert.True(top > -1f);
		// The arrow lands between −4.06 and −3.06.
		Assert.InRange(arrow.transform.position.y, -3.56f - 0.5f, -3.06f);
		Vector3 landed = arrow.transform.position;
		arrow.CustomUpdate();
		arrow.InfrequentUpdate();
		Assert.Equal(landed, arrow.transform.position);
		Assert.Equal(new[] { arrow }, ended);

		// Taken again from the pool as a dragon's fireball: onto its target, critical, its dragon's look.
		ended.Clear();
		arrow.SetType(Shot.DragonFireball);
		arrow.transform.position = new Vector3(-3f, 0f, 0f);
		arrow.SetDragonFireballData(new Vector2(1f, -2f), Dragon.RedFire3);
		arrow.UpgradeToCritical();
		arrow.Init(gameplay, null, 0);
		Assert.Equal("projectileDragonFireballRedFire3", arrow.GetComponentInChildren<tk2dSprite>().CurrentSprite.name);
		Assert.Equal(game.DynamicBalanceData.DragonCriticalDamageMultiplier, arrow.DamageMultiplier);
		Run(() => ended.Count > 0, arrow.CustomUpdate);
		// The fireball stops exactly on its target point.
		Assert.Equal(new Vector2(1f, -2f), (Vector2)arrow.transform.position);

		ProjectileController ball = Projectile(Shot.Cannonball, new Vector3(game.GlobalCameraRect.xMax + 1f, 0f, 0f), gameplay);
		watch(ball);
		// A cannonball right of the camera ends on a single infrequent update with no
		// CustomUpdate.
		ball.InfrequentUpdate();
		Assert.Equal(new[] { arrow, ball }, ended);
		// No enemy exists here, so no contact is raised by any flight.
		Assert.Empty(contacts);
	}

	[Fact]
	public void SkullBlowsUpOnTheGroundOrWhenItsTapAreaIsPressed()
	{
		Boot.Game(true);
		Gameplay gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
		var events = new List<string>();
		ProjectileController skull = Projectile(Shot.SkeletonBomb, new Vector3(-3f, -3f, 0f), gameplay);
		// The skull reports itself as the contacted object when it explodes. Any other object is
		// recorded as an ordinary contact.
		skull.OnEnemyContacted += (s, e) => events.Add(e == s.gameObject ? "explode" : "contact");
		skull.OnDestroy += s => events.Add("end");
		Run(() => events.Count > 0, skull.CustomUpdate);
		// On the ground it explodes first and ends after that.
		Assert.Equal(new[] { "explode", "end" }, events);

		InvisibleButton tapArea = new GameObject("TapArea").AddComponent<InvisibleButton>();
		SceneBuilder.Fill(tapArea, 2);
		Boot.Step(Frame);
		events.Clear();
		skull.SetType(Shot.SkeletonBomb);
		skull.Init(gameplay, null, 0);
		// The re-initialised skull is linked to the tap area's button.
		skull.LinkedInvisibleButton = tapArea;
		SceneBuilder.Field<tk2dUIItem>(tapArea, "_button").SimulateClick();
		SceneBuilder.Field<tk2dUIItem>(tapArea, "_button").SimulateClick();
		// The second click finds the skull already ended and adds nothing, so only one explode and
		// end pair is recorded.
		Assert.Equal(new[] { "explode", "end" }, events);
		Assert.Empty(FrameLoop.Errors);
	}
}
