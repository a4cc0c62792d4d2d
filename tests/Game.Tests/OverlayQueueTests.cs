/*
 * Each test builds a fresh overlay through BuildOverlay, enqueues entries with EnqueueParamsNormal
 * or EnqueueParamsCritical, then advances the game with Boot.Step and checks which window is
 * active, the fade sprite, the delayed blocker and Time.timeScale. Removing the active entry,
 * whether by RemoveActiveParams or RemoveParamsByTag, starts the next entry and runs its show
 * callback before the call returns. Private scene references are read through SceneBuilder.Field,
 * and every test ends by checking that FrameLoop.Errors stayed empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// UITopGUIOverlay's queue, as GameplayManager uses it: windows, block screens and tutorial steps shown one at a time.
public class OverlayQueueTests
{
	// The overlay as the battle scene holds it: every [SerializeField] reference a child object with its component.
	static UITopGUIOverlay BuildOverlay()
	{
		Boot.Game(true);
		GameObject root = new GameObject("TopGUIOverlay");
		// The object stays inactive while the component is added and filled, so the overlay's
		// activation callbacks see the references Fill sets, three levels of child objects deep.
		root.SetActive(false);
		UITopGUIOverlay overlay = root.AddComponent<UITopGUIOverlay>();
		SceneBuilder.Fill(overlay, 3);
		root.SetActive(true);
		overlay.Init();
		return overlay;
	}

	[Fact]
	public void QueuedWindowsShowOneAtATimeWithTheDimAndTimeStopped()
	{
		UITopGUIOverlay overlay = BuildOverlay();
		tk2dSlicedSprite fade = SceneBuilder.Field<tk2dSlicedSprite>(overlay, "fadeSprite");
		int shownA = 0, shownB = 0;
		Assert.False(fade.gameObject.activeSelf);

		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(overlay.MessageWindow, () => shownA++));
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(overlay.MiniMessageWindow, () => shownB++));
		// Five steps of 0.1 give the first window time to grow to full scale, while the second
		// stays queued.
		Boot.Step(0.1f, 5);

		Assert.True(overlay.MessageWindow.gameObject.activeSelf);
		Assert.Equal(Vector3.one, SceneBuilder.Field<Transform>(overlay.MessageWindow, "_container").localScale);
		Assert.False(overlay.MiniMessageWindow.gameObject.activeSelf);
		Assert.Equal((1, 0), (shownA, shownB));
		Assert.Equal(0f, Time.timeScale);
		Assert.True(fade.gameObject.activeSelf);
		// A shown window stops the clock and raises the dim to alpha 0.75, checked to three
		// decimals.
		Assert.Equal(0.75f, fade.color.a, 3);

		overlay.RemoveActiveParams();
		Boot.Step(0.1f, 5);
		Assert.False(overlay.MessageWindow.gameObject.activeSelf);
		Assert.True(overlay.MiniMessageWindow.gameObject.activeSelf);
		Assert.Equal((1, 1), (shownA, shownB));
		// Between two windows the dim and the stopped clock carry over rather than being reset.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(0.75f, fade.color.a, 3);

		overlay.RemoveActiveParams();
		Boot.Step(0.1f, 5);
		Assert.False(overlay.MiniMessageWindow.gameObject.activeSelf);
		// Once the queue is empty the clock runs again, and the dim and the delayed blocker are
		// gone.
		Assert.Equal(1f, Time.timeScale);
		Assert.False(fade.gameObject.activeSelf);
		Assert.False(SceneBuilder.Field<BoxCollider>(overlay, "delayedBlocker").gameObject.activeSelf);
		Assert.Empty(FrameLoop.Errors);
	}

	// The first boss's chest, queued as GameplayManager queues it, opens under the stopped clock; OK hides it as its handler does.
	[Fact]
	public void BossRewardWindowOpensAndClosesWhileTimeIsStopped()
	{
		UITopGUIOverlay overlay = BuildOverlay();
		BossRewardWindow window = overlay.BossRewardGetWindow;
		tk2dUIItem ok = SceneBuilder.Field<tk2dUIItem>(window, "okButton");
		// RemoveActiveParams is passed as the hide callback, so the entry leaves the queue only
		// after the window has hidden.
		window.OnGetBossReward += (unlockable, position) => window.HideOKButton(overlay.RemoveActiveParams);
		window.SetData(Constants.Gameplay.UnlockableTypes.Spear);
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(window));
		// Twenty steps, two seconds, let the chest play through to its open sprite with the OK
		// button enabled.
		Boot.Step(0.1f, 20);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(ok.enabled);
		Assert.Equal("chestOpen", SceneBuilder.Field<tk2dSprite>(window, "treasureSprite").CurrentSprite.name);

		ok.SimulateClick();
		Boot.Step(0.1f, 10);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void CriticalEntriesGoAheadOfQueuedOnesButNeverReplaceTheActiveOne()
	{
		UITopGUIOverlay overlay = BuildOverlay();
		List<string> shown = new List<string>();
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(overlay.MessageWindow, () => shown.Add("first")));
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(overlay.RewardGetWindow, () => shown.Add("normal")));
		overlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(overlay.WaitWindow, () => shown.Add("critical")));
		// Enqueueing a critical entry leaves the active first window in place: it waits at the
		// head of the queue, ahead of the normal one.
		Assert.Equal(new[] { "first" }, shown);

		overlay.RemoveActiveParams();
		Assert.Equal(new[] { "first", "critical" }, shown);
		overlay.RemoveActiveParams();
		Assert.Equal(new[] { "first", "critical", "normal" }, shown);
		Boot.Step(0.1f, 5);
		Assert.True(overlay.RewardGetWindow.gameObject.activeSelf);
		Assert.False(overlay.WaitWindow.gameObject.activeSelf);
		Assert.Empty(FrameLoop.Errors);
	}

	// A block screen lifts the listed transforms in front of the blocker, keeps time running and releases itself after its
	// delay in game time; overlapping blocks (a window's show and hide) keep the blocker up until the last one ends.
	[Fact]
	public void BlockScreenReleasesItselfAfterItsDelayAndHoldsTheBlockerWhileAnyBlockRuns()
	{
		UITopGUIOverlay overlay = BuildOverlay();
		BoxCollider blocker = SceneBuilder.Field<BoxCollider>(overlay, "delayedBlocker");
		Transform button = new GameObject("AttackButton").transform;
		button.position = new Vector3(1f, 2f, 5f);
		int activated = 0, deactivated = 0, tutorialShown = 0;

		// With its last argument false the banner leaves the clock at 1, yet the delayed blocker
		// is already up.
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(overlay.BannerWindow, null, null, false));
		Assert.Equal(1f, Time.timeScale);
		Assert.True(blocker.gameObject.activeSelf);
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1f, new List<Transform> { button }, () => activated++, () => deactivated++, "tut"));
		overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TutorialTypes.UpgradesButton, () => tutorialShown++));
		overlay.RemoveActiveParams();

		Assert.Equal(1, activated);
		// Activation moves the listed button to one unit in front of the blocker on z, and the end
		// of the block puts it back at 5.
		Assert.Equal(blocker.transform.position.z - 1f, button.position.z);
		Assert.Equal(1f, Time.timeScale);
		Boot.Step(0.1f, 3);
		Assert.False(overlay.BannerWindow.gameObject.activeSelf);
		Assert.True(blocker.gameObject.activeSelf);
		Assert.Equal(0, deactivated);

		// After 0.3 s the block is still on; eight more steps reach 1.1 s, past its one second
		// delay, so it ends and the tutorial step after it stops the clock.
		Boot.Step(0.1f, 8);
		Assert.Equal((1, 5f), (deactivated, button.position.z));
		Assert.False(blocker.gameObject.activeSelf);
		Assert.Equal(1, tutorialShown);
		Assert.True(overlay.Tutorial.gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Empty(FrameLoop.Errors);
	}

	// Tutorial steps stay until removed; RemoveParamsByTag drops the active entry and only the leading run of that tag.
	[Fact]
	public void RemoveByTagDropsTheActiveEntryAndTheLeadingRunOfThatTag()
	{
		UITopGUIOverlay overlay = BuildOverlay();
		List<string> shown = new List<string>();
		foreach (string tag in new[] { "tutA", "tutA", "tutB", "tutA" })
		{
			overlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TutorialTypes.MapButton, () => shown.Add(tag), tag));
		}
		Boot.Step(0.5f, 4);
		Assert.Equal(new[] { "tutA" }, shown);
		Assert.True(overlay.Tutorial.gameObject.activeSelf);

		// With the queue tutA, tutA, tutB, tutA, this drops the active tutA and the next one, so
		// tutB shows; the last tutA survives because tutB stands before it.
		overlay.RemoveParamsByTag("tutA");
		Assert.Equal(new[] { "tutA", "tutB" }, shown);
		overlay.RemoveParamsByTag("tutB");
		Assert.Equal(new[] { "tutA", "tutB", "tutA" }, shown);
		Assert.Equal(0f, Time.timeScale);

		// Removing the last entry hides the tutorial and restarts the clock.
		overlay.RemoveActiveParams();
		Assert.False(overlay.Tutorial.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(FrameLoop.Errors);
	}
}
