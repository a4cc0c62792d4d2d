using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Dragon = Constants.Gameplay.DragonHelperTypes;
using Shot = Constants.OtherObjects.ProjectileTypes;

// Upgrade buys and dragon shots as GameplayManager.UpgradeBuysAndEquipmentBar and .DragonShots play them, on the copies MainManager's pool hands out.
public partial class BattleTests
{
	[Fact]
	public void UpgradeBuyEffectsRunOnThePoolsCopiesAndGiveThemBack()
	{
		MainManager game = Boot.Game(true);
		UpgradeItem item = new GameObject("UpgradeItem").AddComponent<UpgradeItem>();
		SceneBuilder.Fill(item, 2);

		item.PlayBuyFX();
		ParticlesExtension first = SceneBuilder.Field<ParticlesExtension>(item, "buyParticlesFX");
		Assert.Equal(SceneBuilder.Field<tk2dUIItem>(item, "buyButton").transform, first.transform.parent);
		Assert.True(first.Particles.emit);

		// A second buy gives the first particles back at once; the second ones go back when all they emitted is gone.
		item.PlayBuyFX();
		ParticlesExtension second = SceneBuilder.Field<ParticlesExtension>(item, "buyParticlesFX");
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal(game.Pool.transform, first.transform.parent);
		second.Particles.Emit();
		Boot.Step(Frame);
		second.Particles.ClearParticles();
		Boot.Step(Frame);
		Assert.False(second.gameObject.activeSelf);

		// A hero upgrade also flashes an additive aura on the knight (Init would fill the battle's own pools from its prefabs too).
		Gameplay gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
		GameplayMiniPool miniPool = new GameObject("MiniPool").AddComponent<GameplayMiniPool>();
		typeof(GameplayMiniPool).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(miniPool, gameplay);
		miniPool.CreatePlayerUpgradeLevelEffect(Vector3.zero);
		tk2dSprite aura = gameplay.GetComponentInChildren<tk2dSprite>();
		Assert.Same(game.UIAdditiveAtlasMaterial, aura.GetComponent<Renderer>().sharedMaterial);
		Boot.Step(Frame, 20);
		Assert.Equal(game.Pool.transform, aura.transform.parent);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void PooledTextIsResetWhenGivenBack()
	{
		MainManager game = Boot.Game(true);
		CustomTextMesh text = game.Pool.GetNextDynamicText();
		text.SetBig(true);
		text.TextMeshComponent.color = Color.black;
		game.Pool.FinishUsingText(text);
		Assert.Equal(Color.white, text.TextMeshComponent.color);
		Assert.False(text.gameObject.activeSelf);
	}

	// A dragon fireball's explosion bursts the particles of the pool's FireParticles copy, where the dragon's shot landed.
	[Fact]
	public void DragonFireballExplosionBurstsTheFireParticlesCopy()
	{
		Boot.Game(true);
		GameplayMiniPool miniPool = new GameObject("MiniPool").AddComponent<GameplayMiniPool>();
		// Init would also fill the battle's pools from prefabs with a layout, which are not written here.
		typeof(GameplayMiniPool).GetField("dragonFireballParticlesDictionary", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(miniPool, new Dictionary<Dragon, EllipsoidParticleEmitter>());
		miniPool.CreateDragonFireballParticles(Dragon.YellowFat2, new Vector3(1f, 2f, 0f));
		EllipsoidParticleEmitter particles = miniPool.GetComponentInChildren<EllipsoidParticleEmitter>();
		Assert.Equal(new Vector3(1f, 2f, 0f), particles.transform.position);
		Assert.True(particles.particleCount > 0 && !particles.emit);
	}

	// A dragon's fireball flies the solver's curve (under the gravity the solver assumes) and ends on its target at the solver's T.
	[Fact]
	public void DragonShotsFlyTheTrajectorySolversPath()
	{
		MainManager game = Boot.Game(true);
		Gameplay gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
		var ended = new List<ProjectileController>();
		ProjectileController fireball = Projectile(Shot.DragonFireball, new Vector3(-2f, -1.5f, 0f), gameplay);
		fireball.SetDragonFireballData(new Vector2(2f, -3f), Dragon.YellowFat2);
		fireball.Init(gameplay, null, 0);
		fireball.OnDestroy += ended.Add;
		DragonProjectileTrajectoryData solved = DragonProjectileTrajectoryData.CalculateBasedOnY(-2f, -1.5f, 2f, -3f, false);
		float t = 0f;
		Run(() => ended.Count > 0, () =>
		{
			fireball.CustomUpdate();
			t += Frame;
			if (ended.Count == 0)
			{
				Assert.Equal(-2f + solved.Velocity0.x * t, fireball.transform.position.x, 3);
				Assert.Equal(-1.5f + solved.Velocity0.y * t - 2.5f * t * t, fireball.transform.position.y, 3);
			}
		});
		Assert.InRange(t, solved.T, solved.T + Frame);
		Assert.Equal(new Vector2(2f, -3f), (Vector2)fireball.transform.position);

		// The brown armor dragon's arrow (index 2) goes up, then lands on the ground ahead within the camera.
		ProjectileController arrow = Projectile(Shot.ArmorArrow, new Vector3(-2f, -1.5f, 0f), gameplay, 2);
		arrow.OnDestroy += ended.Add;
		float top = -1.5f;
		Run(() => ended.Count > 1, () => { arrow.CustomUpdate(); top = Mathf.Max(top, arrow.transform.position.y); });
		Assert.True(top > -1f);
		Assert.InRange(arrow.transform.position.x, -0.5f, game.GlobalCameraRect.xMax);
		Assert.Empty(FrameLoop.Errors);
	}
}
