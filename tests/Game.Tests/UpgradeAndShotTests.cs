using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Upgrade buys as GameplayManager.12 plays them, on the copies MainManager's pool hands out.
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
}
