/*
 * Builds the scripted tutorial sequences for the gameplay scene. SetActiveTutorial stores the
 * chosen tutorial, then switches on its group and hands an ordered series of step descriptors to
 * gui.TopGUIOverlay.EnqueueParamsNormal: screen blocks, tutorial bubbles and message windows. Each
 * descriptor carries a callback that points the tutorial view at its targets, passes it offsets,
 * rotations, text anchors or text parameters, and in some groups changes game state such as
 * diamonds, ingredient amounts or button availability. Several groups contain wait steps that end
 * themselves by calling HideTutorial with TutorialTypes.Wait after a short DOTween delay or after
 * a currency animation. The ResetCooldowns group shares the refillCooldownsButtonCopy field across
 * three of its steps, so those steps must run in the order they are added.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {

	#region Tutorial Handling

	/// <summary>
	/// Stores newTutorial in activeTutorial before anything is queued, then switches on its ObjectA
	/// group; ObjectB is not read here. A group with no matching case falls through and queues
	/// nothing. Every descriptor is tagged "tut" plus the group name, for example "tutIntro" for
	/// TutorialGroups.Intro. The first constructor argument, TUTORIALS_BY_GROUP[tutorialGroup][n],
	/// is evaluated as soon as the descriptor is built. A group missing from the table, or a list
	/// shorter than the highest index used, therefore throws here rather than later. The callbacks
	/// capture the local tutorialGroup, so they keep the group chosen at this call.
	/// </summary>
	private void SetActiveTutorial(Container2<Constants.Gameplay.TutorialGroups, int> newTutorial) {
		activeTutorial = newTutorial;
		// All later lookups and tags use this local copy rather than reading activeTutorial again.
		Constants.Gameplay.TutorialGroups tutorialGroup = activeTutorial.ObjectA;
		switch (tutorialGroup) {
			case Constants.Gameplay.TutorialGroups.DragonHelperBuy: {
					// A block-screen step that opens many groups: it is built from the attack
					// button transforms, and its callback in the third slot switches the bar back
					// to the Gameplay section.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
					}, null, "tut" + tutorialGroup));

					// Step 0 points at the dragons button. The offset is left and up by three
					// quarters of the upgrades icon extents: extents (2, 1) give (-1.5, 0.75, 0).
					// The rotation is -135 degrees.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						// Step 0 of this group is where the skip control is turned on; later steps
						// in the group do not call ShowSkip again.
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.DragonsButton.transform}, Vector3.left * gui.GameplayBar.GetUpgradesIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetUpgradesIconBounds().extents.y * 0.75f, null, -135f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Takes the upgrade type for the first entry of DragonHelpersUnlockList.
						// The list must be non-empty, and DragonsBar.DragonItemsDictionary must
						// hold an item for that type, or this callback throws.
						Constants.Gameplay.UpgradeTypes upgradeType = Constants.Gameplay.GetUpgradeTypeForHelper(MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList[0]);
						// The pointer goes to the item's buy button position. The text is offset
						// upward by half the item height with a LowerCenter anchor: a height of 4
						// puts the text 2 units up. The arguments 0f and false leave rotation and
						// that flag at their neutral values.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.DragonsBar.DragonItemsDictionary[upgradeType].transform}, gui.DragonsBar.DragonItemsDictionary[upgradeType].GetBuyButtonTutorialLocalPosition(), null, 0f, false, Vector3.up * gui.DragonsBar.DragonItemsDictionary[upgradeType].GetHeight() * 0.5f, TextAnchor.LowerCenter);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.UpgradesReminder: {
					// Same block-screen opener as in the DragonHelperBuy group, returning the bar
					// to the Gameplay section.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
					}, null, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						// Mirrors the DragonHelperBuy step but on the upgrades button: the offset
						// goes right instead of left, with rotation 135, and true is passed after
						// the rotation.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.UpgradesButton.transform}, Vector3.right * gui.GameplayBar.GetUpgradesIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetUpgradesIconBounds().extents.y * 0.75f, null, 135f, true);
					}, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Targets the Hero upgrade item's buy button. The Hero entry must exist in
						// UpgradeItemsDictionary.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.UpgradesBar.UpgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].transform}, gui.UpgradesBar.UpgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].GetBuyButtonTutorialLocalPosition());
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.BossStartRushHit: {
					// Boss rush sequence: a block screen, an objective-bar pointer, a self-ending
					// wait step, then a pointer at the boss.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
					}, null, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						// The offset is taken from the objective bar's local position, minus its
						// extents, minus one unit on each axis. With localPosition (3, 2) and
						// extents (2, 0.5) this gives (0, 0.5, 0), just below and left of the
						// bar's corner.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){ gui.TopBar.ObjectiveContainer }, Vector3.right * (gui.TopBar.ObjectiveBar.transform.localPosition.x - gui.TopBar.ObjectiveBar.GetBounds().extents.x - 1f) + Vector3.up * (gui.TopBar.ObjectiveBar.transform.localPosition.y - gui.TopBar.ObjectiveBar.GetBounds().extents.y - 1f), null, -45f);
					}, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Wait step: SetData is called with only the step id, so nothing is
						// highlighted.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1]);
						// After 0.1 s this step ends itself through HideTutorial with type Wait.
						// The final true makes DOTween's delayed call ignore Time.timeScale, so a
						// paused or slowed game still advances.
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.BossStartRushHit, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// Points at the boss from the left by half its collider width: a collider
						// 3 units wide puts the arrow 1.5 units left of centre. Rotation is -45
						// and true is passed.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){boss.transform}, Vector3.left * boss.GetCollider().size.x * 0.5f, null, -45f, true);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.BossGone: {
					// The BossGone and BossDead groups build the same two tutorial steps; BossGone
					// also opens with this block screen.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
					}, null, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						// The Gameplay section is set again inside the step itself, not only in
						// the block screen before it.
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						// The upgrades and dragons bar buttons are set back to the showUpgrades
						// and showDragons flags, so the buttons the tutorial points at match the
						// current unlock state.
						gui.GameplayBar.SetUpgradesEnabled(showUpgrades);
						gui.GameplayBar.SetDragonsEnabled(showDragons);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.UpgradesButton.transform}, Vector3.right * gui.GameplayBar.GetUpgradesIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetUpgradesIconBounds().extents.y * 0.75f, null, 135f, true);
					}, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Sets the live aura timer to the full balance interval. Then 1 -
						// interval/interval gives 0, so the cooldown display shows an empty bar
						// while the player is guided to the Hero upgrade.
						auraExplosionInterval = MainManager.Instance.DynamicBalanceData.AuraExplosionInterval;
						gui.UpgradesBar.SetAuraCooldownValue(1f - auraExplosionInterval / MainManager.Instance.DynamicBalanceData.AuraExplosionInterval);

						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.UpgradesBar.UpgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].transform}, gui.UpgradesBar.UpgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].GetBuyButtonTutorialLocalPosition());
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.BossDead: {
					// Unlike BossGone, this group has no block screen first; step 0 switches the
					// section and restores the bar buttons itself.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						gui.GameplayBar.SetUpgradesEnabled(showUpgrades);
						gui.GameplayBar.SetDragonsEnabled(showDragons);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.UpgradesButton.transform}, Vector3.right * gui.GameplayBar.GetUpgradesIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetUpgradesIconBounds().extents.y * 0.75f, null, 135f, true);
					}, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Same aura reset as in BossGone: the timer becomes the full interval and
						// the displayed cooldown value becomes 0.
						auraExplosionInterval = MainManager.Instance.DynamicBalanceData.AuraExplosionInterval;
						gui.UpgradesBar.SetAuraCooldownValue(1f - auraExplosionInterval / MainManager.Instance.DynamicBalanceData.AuraExplosionInterval);

						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.UpgradesBar.UpgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].transform}, gui.UpgradesBar.UpgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].GetBuyButtonTutorialLocalPosition());
					}, "tut" + tutorialGroup));
					break;
				}
			// A single step with no skip call.
			case Constants.Gameplay.TutorialGroups.UseFirstPowerup: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// The powerup button is chosen by the first unlockable powerup at
						// actualMegabossLevel. The button dictionary must contain that powerup
						// type.
						var powerupButton = gui.GameplayBar.PowerupButtonsDictionary[MainManager.Instance.DynamicBalanceData.GetFirstUnlockablePowerup(actualMegabossLevel)];
						// The pointer sits below the button by its horizontal extent, so the
						// offset uses extents.x even though it moves along the y axis.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){powerupButton.transform}, -Vector3.up * powerupButton.GetBounds().extents.x);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.UseTimeRoulette: {
					// Block screen, then a pointer at the upgrades button, a self-ending wait
					// step, and a pointer at the roulette button.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, () => {
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
					}, null, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						// Same upgrades-button pointer as in UpgradesReminder: right and up by
						// 0.75 of the icon extents, rotation 135.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.UpgradesButton.transform}, Vector3.right * gui.GameplayBar.GetUpgradesIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetUpgradesIconBounds().extents.y * 0.75f, null, 135f, true);
					}, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1]);
						// The wait step closes itself after 0.1 s of unscaled time.
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.UseTimeRoulette, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// The pointer sits above the roulette button by three quarters of its
						// underlay sprite's vertical extent. Rotation 180 makes the pointer face
						// down at the button.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){gui.UpgradesBar.RouletteButton.transform}, Vector3.up * gui.UpgradesBar.RouletteButtonUnderlaySprite.GetBounds().extents.y * 0.75f, null, 180f);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.UseSecondPowerup: {
					// Unlike UseFirstPowerup, this group always targets the Cannon button instead
					// of looking up the first unlockable powerup.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.PowerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].transform}, -Vector3.up * gui.GameplayBar.PowerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().extents.x);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.Stats: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						// The skip control is turned off for this group, unlike most groups that
						// open with ShowSkip(true).
						gui.TopGUIOverlay.Tutorial.ShowSkip(false);
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// The pointer is offset from the map button by a fifth of its sprite width
						// to the left and half its height down: a size of (5, 2) gives (-1, -1,
						// 0). Rotation is -45 and true is passed.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.TopBar.MapButton.transform}, Vector3.left * gui.TopBar.MapButtonSprite.GetBounds().size.x / 5f + Vector3.down * gui.TopBar.MapButtonSprite.GetBounds().size.y / 2f, null, -45f, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Points at the map section's rating button from above, at 0.75 of the
						// sprite's vertical extent, with rotation 180.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.MapSection.RatingButton.transform}, Vector3.up * gui.MapSection.RatingButtonSprite.GetBounds().extents.y * 0.75f, null, 180f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// Highlights the stat items container. The local positions of the
						// HeroUpgrades and DistanceWalked stat items go in the third and fourth
						// slots. The text is raised 6 units and centred. Both stat types must
						// exist in StatItemsDictionary.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){gui.RatingSection.StatItemsContainer}, gui.RatingSection.StatItemsDictionary[Constants.Gameplay.StatTypes.HeroUpgrades].transform.localPosition, gui.RatingSection.StatItemsDictionary[Constants.Gameplay.StatTypes.DistanceWalked].transform.localPosition, 0f, false, Vector3.up * 6f, TextAnchor.MiddleCenter);
					}, "tut" + tutorialGroup));
					
					// A final block screen over the stat container, with no callbacks, closes the
					// group.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(3f, new List<Transform>(){gui.RatingSection.StatItemsContainer}, null, null, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.CloseMap: {
					// A single step pointing at the map back button. The offset is measured from
					// the rating section's close sprite: a fifth of its width to the right and
					// half its height up.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.MapSection.BackButton.transform}, Vector3.right * gui.RatingSection.CloseButtonSprite.GetBounds().size.x / 5f + Vector3.up * gui.RatingSection.CloseButtonSprite.GetBounds().size.y / 2f, null, 135f, true);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.ResetCooldowns: {
					// Resets the optional refill tutorial counter to -1. It blocks and hides the
					// real refill button while the rest of the group plays. The group then shows a
					// wait step that ends once the diamond bonus has been collected.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						bossesLeftToShowOptionalRefillTutorial = -1;

						gui.TopBar.BlockCooldownsRefillButtonDuringReload();
						// Deactivates the real refill button. It is set active again only in step
						// 3, after the button copy has flown back.
						gui.TopBar.SetCooldownsRefillButtonActive(false, false, true);

						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0]);
						// The bonus flag is set before the coroutine starts, so the diamond grant
						// happens once. Any later pass through this step takes the else branch and
						// just hides the step after 0.05 s of unscaled time.
						if(!cooldownsRefillDiamondsBonusRecieved) {
							cooldownsRefillDiamondsBonusRecieved = true;
							// The in-apps button is moved into the overlay's tutorial mode while
							// diamonds fly in. The completion callback turns that mode off before
							// ending the wait step.
							gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
							// Collects cooldownsRefillCost diamonds from the screen origin under
							// the source "Tutorial". Completion of the coroutine, not a timer, is
							// what hides this wait step.
							StartCoroutine(CollectCurrencyByParts(Vector3.zero, true, () => {
								gui.TopBar.SetInAppsButtonTutorialMode(false, null);
								HideTutorial(Constants.Gameplay.TutorialGroups.ResetCooldowns, Constants.Gameplay.TutorialTypes.Wait);
							}, Constants.Gameplay.CurrencyTypes.Diamonds, cooldownsRefillCost, "Tutorial"));
						} else {
							DOVirtual.DelayedCall(0.05f, () => {
								HideTutorial(Constants.Gameplay.TutorialGroups.ResetCooldowns, Constants.Gameplay.TutorialTypes.Wait);
							}, true);
						}
					}, "tut" + tutorialGroup));
					
					// A message window step that shows the refill tutorial text with a Great
					// button and places a copy of the refill button inside the window.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
					{
						gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.RefillCooldownsTutor, 
						                                        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RefillTutorialWindowMessage), 
						                                        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RefillTutorialWindowTitle), 
						                                        null,
						                                        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great),
						                                        null);
						
						// The copy is created only when the field is null. Step 2's tween nulls it
						// after destroying it, so each run of the group builds a fresh copy.
						if(refillCooldownsButtonCopy == null) {
							List<MonoBehaviour> compsToDisable = new List<MonoBehaviour>();
							List<bool> alreadyDisabled = new List<bool>();
							
							// Text mesh and highlighting components on the real button are
							// switched off before cloning. Instantiate copies component enabled
							// states, so the clone starts with them off.
							compsToDisable.AddRange(gui.TopBar.CooldownsRefillButton.GetComponentsInChildren<CustomTextMesh>());
							compsToDisable.AddRange(gui.TopBar.CooldownsRefillButton.GetComponentsInChildren<HighlightingButton>());
							foreach(MonoBehaviour comp in compsToDisable) {
								// This list records each component's enabled state from before the
								// change, in the same order as compsToDisable, so the loop below
								// can restore it index by index.
								alreadyDisabled.Add(comp.enabled);
								comp.enabled = false;
							}
							
							// The clone is made from the real button while its listed components
							// are disabled.
							refillCooldownsButtonCopy = Instantiate(gui.TopBar.CooldownsRefillButton).transform;
							
							// Other clean-ups
							Destroy(refillCooldownsButtonCopy.transform.Find("Tutorial").gameObject);
							
							// Puts each component on the real button back to the state recorded
							// before cloning. The real button's own look is therefore unchanged by
							// the copy step.
							for(int i = 0; i < compsToDisable.Count; i++) {
								compsToDisable[i].enabled = alreadyDisabled[i];
							}
						}
						
						// Moves the copy into the message window container at its icon offset. The
						// z of -1 places it in front of the window contents.
						refillCooldownsButtonCopy.SetParent(gui.TopGUIOverlay.MessageWindow.GetContainer());
						refillCooldownsButtonCopy.transform.localPosition = new Vector3(0f, gui.TopGUIOverlay.MessageWindow.IconVerticalOffset, -1f);
						refillCooldownsButtonCopy.gameObject.SetActive(true);
					}, "tut" + tutorialGroup, true));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// Reparents the copy back under the top bar and keeps its world x and y.
						// Only z is set to match the real button, so the flight stays in that
						// plane.
						refillCooldownsButtonCopy.SetParent(gui.TopBar.transform);
						refillCooldownsButtonCopy.transform.position = new Vector3(refillCooldownsButtonCopy.transform.position.x,
						                                                           refillCooldownsButtonCopy.transform.position.y,
						                                                           gui.TopBar.CooldownsRefillButtonPosition.z);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){refillCooldownsButtonCopy});
						
                        // Vector2.Distance drops z, so only the on-screen gap counts. The tween
                        // duration is that distance divided by 12.5: a gap of 5 units takes 0.4 s.
                        float dist = Vector2.Distance(refillCooldownsButtonCopy.position, gui.TopBar.CooldownsRefillButtonPosition);
                        // A coin flip swaps which axis gets InQuad and which gets InQuart. The two
                        // axes accelerate differently, so the copy flies in along a curve that
                        // bends one way or the other.
                        bool randomOrder = Random.value >= 0.5f;
                        Sequence s = DOTween.Sequence();
                        s.Append(refillCooldownsButtonCopy.DOMoveX(gui.TopBar.CooldownsRefillButtonPosition.x, dist / 12.5f).SetEase(randomOrder ? Ease.InQuad : Ease.InQuart));
                        s.Join(refillCooldownsButtonCopy.DOMoveY(gui.TopBar.CooldownsRefillButtonPosition.y, dist / 12.5f).SetEase(randomOrder ? Ease.InQuart : Ease.InQuad));
						// When the flight ends, the copy is destroyed and the field cleared for
						// the next run, and the wait step is hidden.
						s.OnComplete(() => {
							Destroy(refillCooldownsButtonCopy.gameObject);
							refillCooldownsButtonCopy = null;
							HideTutorial(Constants.Gameplay.TutorialGroups.ResetCooldowns, Constants.Gameplay.TutorialTypes.Wait);
						});
						// Normal update with the independent flag set, so the flight runs on
						// unscaled time like the delayed calls.
						s.SetUpdate(UpdateType.Normal, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], () =>
					{
						// Reactivates and unblocks the real refill button, undoing step 0 now that
						// the copy has arrived in its place.
						gui.TopBar.SetCooldownsRefillButtonActive(true, false, true);
						gui.TopBar.UnblockCooldownsRefillButtonAfterReload();

						// The pointer sits below the button by its vertical extent. The text
						// starts to its right by the horizontal extent plus UIScreenOffset,
						// anchored MiddleLeft so it grows away from the button.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], new List<Transform>(){gui.TopBar.CooldownsRefillButton.transform}, -Vector3.up * gui.TopBar.CooldownsRefillButtonSprite.GetBounds().extents.y, null, 0f, false, Vector3.right * (gui.TopBar.CooldownsRefillButtonSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset), TextAnchor.MiddleLeft);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.TreasureHorseUnlock: {
					// Block screen, a highlight on the horse and the treasure counter, a
					// self-ending wait step, then a pointer on the horse.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
					}, null, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						// Two transforms are highlighted together and no offset is given.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){treasureHorse.HorseTransform, gui.TopBar.TreasuresSprite.transform});
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1]);
						// The wait step ends itself after 0.1 s of unscaled time.
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.TreasureHorseUnlock, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));					
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// No pointer offset. The text is placed up by the horse's vertical extent
						// and left by its full width, anchored MiddleRight so it ends beside the
						// horse.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){treasureHorse.HorseTransform}, Vector3.zero, null, 0f, false, Vector3.up * treasureHorse.GetBounds().extents.y + Vector3.left * treasureHorse.GetBounds().size.x, TextAnchor.MiddleRight);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.TreasureHorseHighlight: {					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// Highlights the horse, the treasure sprite and the treasure text together
						// in a single step.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){treasureHorse.HorseTransform, gui.TopBar.TreasuresSprite.transform, gui.TopBar.TreasuresText.transform});
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.TreasureChest: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// The pointer is set right by a fifth of the chest collider's width and
						// down by half its height, with rotation 45. The text offset is the
						// negated world position of the chest button, which cancels that position.
						// Vector3.up is passed in the last slot.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.TopBar.ChestButton.transform}, Vector3.right * gui.TopBar.ChestButtonCollider.size.x / 5f + Vector3.down * gui.TopBar.ChestButtonCollider.size.y / 2f, null, 45f, false, -gui.TopBar.ChestButton.transform.position, TextAnchor.UpperCenter, Vector3.up);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Fills the step text with the current treasures count and the exchange
						// reward, formatted by WrapBigInteger. The reward comes from
						// CalculateTreasureExchangeReward when this step's callback runs, not when
						// it is queued.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.ChestSection.ExchangeButton.transform}, -Vector3.up * gui.ChestSection.GetChestExchangeButtonBounds().extents.y * 0.75f, null, 0f, false, Vector3.up *1.75f, TextAnchor.MiddleCenter, Vector3.zero, new string[2]{treasures.ToString(), MainManager.Instance.WrapBigInteger(CalculateTreasureExchangeReward())});
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.GoldenDragon: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// The text sits below the coin ghost by three times its height, anchored
						// UpperCenter. The ghost's world position goes in the last slot.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){coinGhost.transform}, Vector3.zero, null, 0f, false, Vector3.down * coinGhost.GetBounds().size.y * 3f, TextAnchor.UpperCenter, coinGhost.GetTransform().position);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.GoldenDragon2: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// GoldenDragon2 repeats GoldenDragon's step exactly; only its step id and
						// tag differ.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){coinGhost.transform}, Vector3.zero, null, 0f, false, Vector3.down * coinGhost.GetBounds().size.y * 3f, TextAnchor.UpperCenter, coinGhost.GetTransform().position);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.Potions: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// Points at the potion button from the left and above, at 0.75 of the icon
						// extents, with rotation -135.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.PotionButton.transform}, -Vector3.right * gui.GameplayBar.GetPotionIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetPotionIconBounds().extents.y * 0.75f, null, -135f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// The potion section must already contain the potion item at index 0 when
						// this step runs; the pointer goes below it.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.PotionSection.GetPotionItemByIndex(0).transform}, -Vector3.up * gui.PotionSection.GetPotionItemByIndex(0).GetBounds().extents.y * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// Steps 2 to 4 walk through the first potion's three ingredient buttons,
						// (0,0), (0,1) and (0,2), each with the pointer below the button by its
						// horizontal extent.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){gui.PotionSection.GetPotionIngredientButtonByIndex(0, 0).transform}, -Vector3.up * gui.PotionSection.GetPotionIngredientButtonByIndex(0, 0).GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], new List<Transform>(){gui.PotionSection.GetPotionIngredientButtonByIndex(0, 1).transform}, -Vector3.up * gui.PotionSection.GetPotionIngredientButtonByIndex(0, 1).GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][4], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][4], new List<Transform>(){gui.PotionSection.GetPotionIngredientButtonByIndex(0, 2).transform}, -Vector3.up * gui.PotionSection.GetPotionIngredientButtonByIndex(0, 2).GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][5], () =>
					{
						// The last step points below the create button at 0.75 of its vertical
						// extent.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][5], new List<Transform>(){gui.PotionSection.CreateButton.transform}, -Vector3.up * gui.PotionSection.GetCreateButtonBounds().extents.y * 0.75f);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.PotionsRoulette: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// Same potion-button pointer as in the Potions group, without turning on
						// the skip control.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.PotionButton.transform}, -Vector3.right * gui.GameplayBar.GetPotionIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetPotionIconBounds().extents.y * 0.75f, null, -135f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// The pointer is placed left and below the roulette button at 0.75 of its
						// sprite extents, rotation -45.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.PotionSection.RouletteButton.transform}, -Vector3.right * gui.PotionSection.RouletteButtonSprite.GetBounds().extents.x * 0.75f - Vector3.up * gui.PotionSection.RouletteButtonSprite.GetBounds().extents.y * 0.75f, null, -45f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2]);

                        // A one-time grant of IngredientSpinPrice diamonds. The flag is set first,
                        // so repeat runs skip straight to the timed hide.
                        if (!potionsRouletteDiamondsBonusRecieved)
                        {
                            potionsRouletteDiamondsBonusRecieved = true;
                            // Diamonds tutorial mode is turned on while the coins fly. The coins
                            // are sent toward the diamonds pad, shifted 5 units along negative z.
                            // The completion callback turns the mode off and ends the wait step.
                            gui.PotionSection.SetDiamondsTutorialMode(true, gui.TopGUIOverlay.transform);
                            StartCoroutine(CollectCurrencyByParts(Vector3.zero, true, () =>
                            {
                                gui.PotionSection.SetDiamondsTutorialMode(false);
                                HideTutorial(Constants.Gameplay.TutorialGroups.PotionsRoulette, Constants.Gameplay.TutorialTypes.Wait);
                            }, Constants.Gameplay.CurrencyTypes.Diamonds, MainManager.Instance.DynamicBalanceData.IngredientSpinPrice, "Tutorial", 
                                   null, null, 10, 0.05f, null, gui.PotionSection.DiamondsPad.GetSpritePosition() - Vector3.forward * 5f, null, gui.PotionSection));
                        }
                        else
                        {
                            // With the bonus already given, the wait step still ends itself after
                            // 0.05 s of unscaled time.
                            DOVirtual.DelayedCall(0.05f, () =>
                            {
                                HideTutorial(Constants.Gameplay.TutorialGroups.PotionsRoulette, Constants.Gameplay.TutorialTypes.Wait);
                            }, true);
                        }
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.Alchemy: {					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						// Works on a copy of the Green ingredient group, so removing Caterpillar
						// does not change the shared array.
						List<Constants.Gameplay.IngredientTypes> tempIngredientGroupArray = new List<Constants.Gameplay.IngredientTypes>(Constants.Gameplay.GetIngredientGroupArray(Constants.Gameplay.IngredientGroups.Green));
						tempIngredientGroupArray.Remove(Constants.Gameplay.IngredientTypes.Caterpillar);
						
						foreach(Constants.Gameplay.IngredientTypes ingredient in tempIngredientGroupArray) {
							// Tops up every green ingredient except Caterpillar to at least 1: an
							// amount of 0 becomes 1, and 3 stays 3. Caterpillar is left at
							// whatever amount it has. Each type must already be a key in
							// ingredientAmountsDictionary.
							if(ingredientAmountsDictionary[ingredient] <= 0) ingredientAmountsDictionary[ingredient] = 1;
						}
						
						// Only when diamonds are below the red craft price is that price added: 20
						// diamonds with a price of 50 become 70. A balance equal to the price gets
						// nothing. The UI is then refreshed to show the new balance.
						if(diamonds < MainManager.Instance.DynamicBalanceData.IngredientCraftRedPrice) {
							diamonds = diamonds + MainManager.Instance.DynamicBalanceData.IngredientCraftRedPrice;
							OnDiamondsChangedUpdateUI(System.DateTime.Now, null);
						}
						
						// No targets are passed. The offset is measured from the Egg ingredient
						// button: below it by 0.75 of its horizontal extent.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], null, -Vector3.up * gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Egg].GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1]);
						// The wait step ends itself after 0.1 s of unscaled time.
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.Alchemy, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// Disables the potion lady, then calls the potion button's click handler
						// to open the section from code. The last block screen of this group
						// enables the lady again.
						gui.PotionSection.SetLadyEnabled(false);
						HandleGUIGameplayBarPotionButtonOnClick();
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2]);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], () =>
					{
						// Steps 3 to 5 point at the Grass, Frog and Caterpillar buttons in turn,
						// each below the button by 0.75 of its horizontal extent.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], new List<Transform>(){gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Grass].transform}, -Vector3.up * gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Grass].GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][4], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][4], new List<Transform>(){gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Frog].transform}, -Vector3.up * gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Frog].GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][5], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][5], new List<Transform>(){gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Caterpillar].transform}, -Vector3.up * gui.PotionSection.IngredientButtonsDictionary[Constants.Gameplay.IngredientTypes.Caterpillar].GetBounds().extents.x * 0.75f);
					}, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][6], () =>
					{
						// The text offset cancels the create button's local position and drops a
						// further 3.6 units plus the first potion item's height. The text
						// therefore sits under that potion item, centred.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][6], new List<Transform>(){gui.PotionSection.CreateButton.transform}, -Vector3.up * gui.PotionSection.GetCreateButtonBounds().extents.y * 0.75f, null, 0f, false, new Vector3(-gui.PotionSection.CreateButton.transform.localPosition.x, -gui.PotionSection.CreateButton.transform.localPosition.y - 3.6f - gui.PotionSection.GetPotionItemByIndex(0).GetBounds().size.y, 0f), TextAnchor.MiddleCenter);
					}, "tut" + tutorialGroup));

					// Short closing block screen. Its callback is in the fourth slot, and it only
					// re-enables the potion lady disabled in step 2.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(0.1f, null, null, () =>
					{
						gui.PotionSection.SetLadyEnabled(true);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.EquipmentSwords: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// Points at the equipment button from the left and above at 0.75 of its
						// icon extents, rotation -135.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.EquipmentButton.transform}, -Vector3.right * gui.GameplayBar.GetEquipmentIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetEquipmentIconBounds().extents.y * 0.75f, null, -135f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, null, () =>
					{
						// Adds the first sword's price to diamonds so the guided purchase is
						// covered: 10 diamonds and a price of 40 become 50. The sword's buy button
						// is hidden and instant refresh is turned off until later steps restore
						// them.
						BigInteger itemPrice = gui.EquipmentSection.SwordItemsPoolList[0].AssociatedItemData.Price;
						diamonds += itemPrice;
						OnDiamondsChangedUpdateUI(System.DateTime.Now, null);
						gui.EquipmentSection.SwordItemsPoolList[0].SetBuyButtonVisible(false);
						gui.EquipmentSection.SetInstantRefreshAvailable(false);
					}, null, "tut" + tutorialGroup));
					
					// The welcome mini window; the final true is passed to the window descriptor.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
					{
						gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.EquipmentTutorA,
						                                            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.TutorialEquipmentWelcomeMessage), 
						                                            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great),
																	null
						                                            );
					}, "tut" + tutorialGroup, true));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						// Shows the sword buy button hidden in the block-screen step, then points
						// at it. The horizontal offset comes from the item and the vertical drop
						// is 0.75 of the buy button extents. The text goes 1.5 item heights below,
						// anchored UpperCenter.
						gui.EquipmentSection.SwordItemsPoolList[0].SetBuyButtonVisible(true);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], new List<Transform>(){gui.EquipmentSection.SwordItemsPoolList[0].transform}, Vector3.right * gui.EquipmentSection.SwordItemsPoolList[0].GetBuyButtonHorizontalOffset() - Vector3.up * gui.EquipmentSection.SwordItemsPoolList[0].GetBuyButtonVerticalExtents() * 0.75f, null, 0f, false, -Vector3.up * gui.EquipmentSection.SwordItemsPoolList[0].GetBounds().size.y * 1.5f, TextAnchor.UpperCenter);
					}, "tut" + tutorialGroup));
					
					// A plain block screen with no targets or callbacks sits between the pointer
					// step and the summary window.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, null, null, null, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
					{
						// The summary text gets EquipmentGenerationInterval as its only parameter.
						gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.EquipmentTutorB,
						                                            MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TutorialEquipmentSummaryMessage, new string[]{MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval.ToString()}), 
						                                            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK),
																	null
						                                            );
						// Turns instant refresh back on, ending the lock set in the block-screen
						// step.
						gui.EquipmentSection.SetInstantRefreshAvailable(true);
					}, "tut" + tutorialGroup, true));
					break;
				}
			case Constants.Gameplay.TutorialGroups.EquipmentRings: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// The pointer matches EquipmentSwords. A Vector2 text offset is passed; it
						// cancels the button's x and rises 1.5 icon widths, anchored LowerCenter.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.EquipmentButton.transform}, -Vector3.right * gui.GameplayBar.GetEquipmentIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetEquipmentIconBounds().extents.y * 0.75f, null, -135f, false, new Vector2(-gui.GameplayBar.EquipmentButton.transform.position.x, gui.GameplayBar.GetEquipmentIconBounds().size.x * 1.5f), TextAnchor.LowerCenter);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Points below the Rings toggle button. The text starts right of it by its
						// horizontal extent plus UIScreenOffset, anchored MiddleLeft. The Rings
						// entry must exist in SectionToggleButtonsDictionary.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.EquipmentSection.SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].transform}, -Vector3.up * gui.EquipmentSection.SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].GetBounds().extents.y * 0.75f, null, 0f, false, Vector3.right * (gui.EquipmentSection.SectionToggleButtonsDictionary[Constants.Gameplay.EquipmentTypes.Rings].GetBounds().extents.x + Constants.UI.UIScreenOffset), TextAnchor.MiddleLeft);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.Intro: {
					// The block screen has no callback here, so the section is left as it is.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, null, null, "tut" + tutorialGroup));

					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0]);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1]);
						// The middle step ends itself after 0.1 s of unscaled time, and step 2
						// follows.
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.Intro, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2]);
					}, "tut" + tutorialGroup));
					break;
				}
			// Seven text-only steps. Steps 1, 3 and 5 are wait steps that each end themselves
			// after 0.1 s through HideTutorial.
			case Constants.Gameplay.TutorialGroups.Megaboss: {
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						gui.TopGUIOverlay.Tutorial.ShowSkip(true);
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0]);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1]);
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.Megaboss, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][2]);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][3]);
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.Megaboss, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][4], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][4]);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][5], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][5]);
						DOVirtual.DelayedCall(0.1f, () => {
							HideTutorial(Constants.Gameplay.TutorialGroups.Megaboss, Constants.Gameplay.TutorialTypes.Wait);
						}, true);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][6], () =>
					{
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][6]);
					}, "tut" + tutorialGroup));
					break;
				}
			case Constants.Gameplay.TutorialGroups.FirstArtefactBuy: {
					// Block screen without a callback, then the artefacts button pointer and the
					// artefact buy pointer.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, gui.AttackButtonTransforms, null, null, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], () =>
					{
						ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
						// The offset for the artefacts button is computed from the equipment icon
						// bounds: left and up at 0.75 of those extents, rotation -135.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][0], new List<Transform>(){gui.GameplayBar.ArtefactsButton.transform}, -Vector3.right * gui.GameplayBar.GetEquipmentIconBounds().extents.x * 0.75f + Vector3.up * gui.GameplayBar.GetEquipmentIconBounds().extents.y * 0.75f, null, -135f);
					}, "tut" + tutorialGroup));
					
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], () =>
					{
						// Starts at the AutoAttackHelperMultiplier item's buy button position and
						// drops by three eighths of the sprite height (0.5 × 0.75): a height of 2
						// moves the pointer 0.75 down.
						gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup][1], new List<Transform>(){gui.ArtefactsSection.ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier].transform}, gui.ArtefactsSection.ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier].GetBuyButtonLocalPosition() - Vector3.up * gui.ArtefactsSection.ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier].GetBuyButtonSpriteHeight() * 0.5f * 0.75f);
					}, "tut" + tutorialGroup));
					break;
				}
		}
	}

	#endregion
}
