using System.Collections;
using System.Collections.Generic;
using ScottGarland;
using static Constants.Enemy;
using UnityEngine;
using static Constants.Gameplay;
using static Constants.Common;
using DG.Tweening;
using System;
using System.Linq;
#if PURCHASE_APPODEAL_STATS
using Prime31.Purchasing;
#endif

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    private static bool gameStartedEventSent = false;

    #region Private_Methods

	private bool CheckTutorialShowPossibility(TutorialGroups tutorialGroup)
	{
        if(this.enableTutorials == false)
        {
            this.earlyTutorialsHashset.Add(tutorialGroup);
            return false;
        }

        bool result = false;

        switch (tutorialGroup)
        {
            case TutorialGroups.DragonHelperBuy:
                UpgradeTypes targetUpgradeType = Constants.Gameplay.GetUpgradeTypeForHelper(MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList[0]);
                result = this.showDragons &&
                    this.dragonUpgradePredictorsDictionary.ContainsKey(targetUpgradeType) &&
                    this.dragonUpgradePredictorsDictionary[targetUpgradeType].GetIfNotUnlocked() &&
                    this.dragonUpgradePredictorsDictionary[targetUpgradeType].GetIfTargetBuysAreAvailable();
                break;
            case TutorialGroups.UpgradesReminder:
                result = MainManager.Instance.DynamicBalanceData.UpgradesReminderBossLevel > 0 &&
                    this.showUpgrades &&
                    (this.worldLevel > 1 || this.bossLevel >= MainManager.Instance.DynamicBalanceData.UpgradesReminderBossLevel) &&
                    this.upgradePredictorsDictionary[UpgradeTypes.Hero].GetIfTargetBuysAreAvailable();
                break;
            case TutorialGroups.BossStartRushHit:
                result = this.boss.IsStillAlive && this.boss.State == BossStates.ReadyToRush;
                break;
            case TutorialGroups.BossGone:
            case TutorialGroups.BossDead:
                result = this.showUpgrades &&
                    this.upgradePredictorsDictionary[UpgradeTypes.Hero].GetIfTargetBuysAreAvailable();
                break;
            case TutorialGroups.UseFirstPowerup:
                result = this.powerupManager.GetIfPowerupIsReadyToBeUsed(MainManager.Instance.DynamicBalanceData.GetFirstUnlockablePowerup(actualMegabossLevel));
                break;
            case TutorialGroups.UseTimeRoulette:
                result = this.timeRouletteUnlocked &&
                    !this.timeRouletteFirstRewardTaken &&
                    (worldLevel > 1 || bossesKilledSinceLastReborn >= MainManager.Instance.DynamicBalanceData.RouletteUnlockBossLevel - 1);
                break;
            case TutorialGroups.UseSecondPowerup:
                result = this.powerupManager.GetIfPowerupIsReadyToBeUsed(PowerupTypes.Cannon);
                break;
            case TutorialGroups.Stats:
                result = this.worldLevel > 1 || this.bossesKilledSinceLastReborn > MainManager.Instance.DynamicBalanceData.StatsUnlockBossLevel - 1;
                break;
            case TutorialGroups.CloseMap:
                result = true;
                break;
            case TutorialGroups.ResetCooldowns:
                result = this.gui.TopBar.CooldownsRefillButtonIsActive && (diamonds >= this.cooldownsRefillCost || this.cooldownsRefillDiamondsBonusRecieved == false);
                break;
            case TutorialGroups.TreasureHorseUnlock:
                result = this.horseUnlocked && this.treasures < this.maxTreasures;
                break;
            case TutorialGroups.TreasureHorseHighlight:
                result = this.horseUnlocked && this.treasures == GetMinimumTreasuresToConvert() - 1;
                break;
            case TutorialGroups.TreasureChest:
                result = this.horseUnlocked && this.treasures >= GetMinimumTreasuresToConvert();
                break;
            case TutorialGroups.GoldenDragon:
                result = coinGhost.RushingNow && coinGhost.GetTransform().position.x <= 0 && coinGhost.GetTransform().position.x >= MainManager.Instance.GlobalCameraRect.xMin * 0.25f;
                break;
            case TutorialGroups.GoldenDragon2:
                result = coinGhostFirstVideoAdOffered == false && coinGhost.RushingNow && coinGhost.GetTransform().position.x <= 0 && coinGhost.GetTransform().position.x >= MainManager.Instance.GlobalCameraRect.xMin * 0.25f;
                break;
            case TutorialGroups.Potions:
                result = this.potionsAreAvailable;
                break;
            case TutorialGroups.PotionsRoulette:
                result = this.potionsAreAvailable && this.enablePotionsRoulette &&
                    (diamonds >= MainManager.Instance.DynamicBalanceData.IngredientSpinPrice || this.potionsRouletteDiamondsBonusRecieved == false);
                break;
            case TutorialGroups.Alchemy:
                result = this.potionsAreAvailable && this.artefactLevelsDictionary[ArtefactTypes.Alchemy] > 0;
                break;
            case TutorialGroups.EquipmentSwords:
                result = this.equipmentIsAvailable;
                break;
            case TutorialGroups.EquipmentRings:
                result = this.equipmentIsAvailable && this.equipmentRingsAvailable;
                break;
            case TutorialGroups.Intro:
            case TutorialGroups.Megaboss:
                result = true;
                break;
            case TutorialGroups.FirstArtefactBuy:
                result = (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) &&
                    artefactLevelsDictionary[ArtefactTypes.AutoAttackHelperMultiplier] == 0 && 
                    skulls >= MainManager.Instance.ArtefactsDataDictionary[ArtefactTypes.AutoAttackHelperMultiplier].UpgradePriceList[artefactLevelsDictionary[ArtefactTypes.AutoAttackHelperMultiplier]];
                break;
        }

		return result;
	}

	private void ShowTutorialGroup(TutorialGroups tutorialGroup)
	{
        if(this.GetIfTutorialGroupIsComplete(tutorialGroup) == false && this.activeTutorialGroupsList.Contains(tutorialGroup) == false)
        {
            if(CheckTutorialShowPossibility(tutorialGroup) == true)
            {
                this.activeTutorialGroupsList.Add(tutorialGroup);
                if(this.activeTutorial == null)
                {
                    this.SetActiveTutorial(new Container2<TutorialGroups, int>(this.activeTutorialGroupsList[0], this.tutorialIndexesDictionary[this.activeTutorialGroupsList[0]]));
                }
            }
        }
	}

    private void HideTutorial(TutorialGroups tutorialGroup, TutorialTypes tutorialType)
    {
        if(this.activeTutorial != null && this.activeTutorial.ObjectA == tutorialGroup
            && Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == tutorialType)
        {
            
            if(this.tutorialIndexesDictionary[tutorialGroup] + 1 >= Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup].Count)
            {
                this.gui.TopGUIOverlay.Tutorial.HideSkip();
            }

            MainManager.Instance.Leanplum.Track("_tutorialAdvanced", this.activeTutorial.ObjectA.ToString() + "-" + this.activeTutorial.ObjectB);


            this.tutorialIndexesDictionary[tutorialGroup]++;
            if (GetIfTutorialGroupIsComplete(tutorialGroup) == false)
            {
                this.activeTutorial = new Container2<TutorialGroups, int>(tutorialGroup, this.tutorialIndexesDictionary[tutorialGroup]);
            }
            else
            {
                this.activeTutorialGroupsList.RemoveAt(0);
                while(this.activeTutorialGroupsList.Count > 0)
                {
                    if(CheckTutorialShowPossibility(activeTutorialGroupsList[0]) == true)
                    {
                        this.SetActiveTutorial(new Container2<TutorialGroups, int>(this.activeTutorialGroupsList[0], this.tutorialIndexesDictionary[this.activeTutorialGroupsList[0]]));
                        break;
                    }else
                    {
                        this.activeTutorialGroupsList.RemoveAt(0);
                    }
                }
                if(this.activeTutorialGroupsList.Count <= 0)
                {
                    this.activeTutorial = null;
                }

                if(tutorialGroup == TutorialGroups.TreasureHorseUnlock)
                {
                    MainManager.Instance.Adjust.Track("YOUR_ADJUST_EVENT_TOKEN");
                }


            }

            this.gui.TopGUIOverlay.RemoveActiveParams();
        }
    }

    private void SkipTutorial()
    {
        if (this.activeTutorial != null)
        {
            var tutorialGroup = activeTutorial.ObjectA;
            var tutorialType = activeTutorial.ObjectB;
            this.gui.TopGUIOverlay.Tutorial.HideSkip();

            gui.TopGUIOverlay.RemoveParamsByTag("tut" + tutorialGroup.ToString());
            MainManager.Instance.Leanplum.Track("_tutorialAdvanced", this.activeTutorial.ObjectA.ToString() + "-" + this.activeTutorial.ObjectB + "_skipped");

            this.tutorialIndexesDictionary[tutorialGroup] = Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup].Count;
            this.activeTutorialGroupsList.RemoveAt(0);
            while (this.activeTutorialGroupsList.Count > 0)
            {
                if (CheckTutorialShowPossibility(activeTutorialGroupsList[0]) == true)
                {
                    this.SetActiveTutorial(new Container2<TutorialGroups, int>(this.activeTutorialGroupsList[0], this.tutorialIndexesDictionary[this.activeTutorialGroupsList[0]]));
                    break;
                }
                else
                {
                    this.activeTutorialGroupsList.RemoveAt(0);
                }
            }
            if (this.activeTutorialGroupsList.Count <= 0)
            {
                this.activeTutorial = null;
            }

            switch (tutorialGroup)
            {
                case TutorialGroups.DragonHelperBuy:
                    break;
                case TutorialGroups.UpgradesReminder:
                    break;
                case TutorialGroups.BossStartRushHit:
                    break;
                case TutorialGroups.BossGone:
                case TutorialGroups.BossDead:
                    gui.GameplayBar.SetUpgradesEnabled(this.showUpgrades);
                    gui.GameplayBar.SetDragonsEnabled(this.showDragons);
                    break;
                case TutorialGroups.UseFirstPowerup:
                    break;
                case TutorialGroups.UseTimeRoulette:
                    break;
                case TutorialGroups.UseSecondPowerup:
                    break;
                case TutorialGroups.Stats:
                    break;
                case TutorialGroups.CloseMap:
                    break;
                case TutorialGroups.ResetCooldowns:
                    break;
                case TutorialGroups.TreasureHorseUnlock:
                    MainManager.Instance.Adjust.Track("YOUR_ADJUST_EVENT_TOKEN");
                    break;
                case TutorialGroups.TreasureHorseHighlight:
                    break;
                case TutorialGroups.TreasureChest:
                    break;
                case TutorialGroups.GoldenDragon:
                    break;
                case TutorialGroups.GoldenDragon2:
                    break;
                case TutorialGroups.Potions:
                    break;
                case TutorialGroups.PotionsRoulette:
                    break;
                case TutorialGroups.Alchemy:
                    break;
                case TutorialGroups.EquipmentSwords:
                    break;
                case TutorialGroups.EquipmentRings:
                    break;
                case TutorialGroups.Intro:
                    break;
                case TutorialGroups.Megaboss:
                    break;
                case TutorialGroups.FirstArtefactBuy:
                    break;
            }
        }
    }

    private void RestoreTutorialStates()
    {
        List<TutorialGroups> keysList = new List<TutorialGroups>(tutorialIndexesDictionary.Keys);

        foreach (var key in keysList)
        {
            switch (key)
            {
                case TutorialGroups.Intro:
                case TutorialGroups.Megaboss:
                case TutorialGroups.BossStartRushHit:
                case TutorialGroups.PotionsRoulette:
                    this.tutorialIndexesDictionary[key] = Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count;
                    break;
            }

            if (GetIfTutorialGroupIsComplete(key) == false)
            {
                switch (key)
                {
                    case TutorialGroups.BossGone:
                    case TutorialGroups.BossDead:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.DragonHelperBuy:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.UpgradesReminder:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.BossStartRushHit:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.UseFirstPowerup:
                        break;
                    case TutorialGroups.UseTimeRoulette:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.UseSecondPowerup:
                        break;
                    case TutorialGroups.Stats:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.CloseMap:
                        break;
                    case TutorialGroups.ResetCooldowns:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.TreasureHorseUnlock:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.TreasureHorseHighlight:
                        break;
                    case TutorialGroups.TreasureChest:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        else
                        {
                            this.tutorialIndexesDictionary[key] = Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count;
                        }
                        break;
                    case TutorialGroups.GoldenDragon:
                        break;
                    case TutorialGroups.GoldenDragon2:
                        break;
                    case TutorialGroups.Potions:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.PotionsRoulette:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.Alchemy:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.EquipmentSwords:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 2) //из-за новой страницы с обучением дополнительных слотов и колец
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }else
                        {
                            this.tutorialIndexesDictionary[key] = Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count;
                        }
                        break;
                    case TutorialGroups.EquipmentRings:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.Intro:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                    case TutorialGroups.Megaboss:
                    case TutorialGroups.FirstArtefactBuy:
                        if (this.tutorialIndexesDictionary[key] <= Constants.Gameplay.TUTORIALS_BY_GROUP[key].Count - 1)
                        {
                            this.tutorialIndexesDictionary[key] = 0;
                        }
                        break;
                }
            }
        }
    }

    private void TryToShowAnyTutorial()
    {
        foreach (var item in this.tutorialIndexesDictionary)
        {
            if (item.Key != TutorialGroups.TreasureHorseHighlight && item.Key != TutorialGroups.None && item.Key != TutorialGroups.CloseMap) //tutorials that can only been born passively
            {
                if (this.GetIfTutorialGroupIsComplete(item.Key) == false)
                {
                    this.ShowTutorialGroup(item.Key);
                }
            }
        }
    }

    private bool GetIfTutorialGroupIsComplete(TutorialGroups tutorialGroup)
    {
        return this.tutorialIndexesDictionary[tutorialGroup] >= Constants.Gameplay.TUTORIALS_BY_GROUP[tutorialGroup].Count;
    }

    #endregion

    #region EventHandlers

    private void HandleTopGUIOverlayOnFadeTapped(tk2dUITouch touch)
    {
        if (this.activeTutorial != null)
        {
            if (this.activeTutorial.ObjectA == TutorialGroups.Intro)
            {
                this.HideTutorial(TutorialGroups.Intro, Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB]);
            }
            else if (this.activeTutorial.ObjectA == TutorialGroups.Megaboss)
            {
                this.HideTutorial(TutorialGroups.Megaboss, Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB]);
            }
            else if (this.activeTutorial.ObjectA == TutorialGroups.BossStartRushHit)
            {
                this.HideTutorial(TutorialGroups.BossStartRushHit, Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB]);
            }
            else if (this.activeTutorial.ObjectA == TutorialGroups.BossGone && Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == TutorialTypes.BossGone)
            {
                this.HideTutorial(TutorialGroups.BossGone, TutorialTypes.BossGone);
            }
            else if (this.activeTutorial.ObjectA == TutorialGroups.BossDead && Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == TutorialTypes.BossDead)
            {
                this.HideTutorial(TutorialGroups.BossDead, TutorialTypes.BossDead);
            }
            else if (this.activeTutorial.ObjectA == TutorialGroups.Alchemy && Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == TutorialTypes.AlchemyIntro1)
            {
                this.HideTutorial(TutorialGroups.Alchemy, TutorialTypes.AlchemyIntro1);
            }
            else if (this.activeTutorial.ObjectA == TutorialGroups.Alchemy && Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == TutorialTypes.AlchemyIntro2)
            {
                this.HideTutorial(TutorialGroups.Alchemy, TutorialTypes.AlchemyIntro2);
            }
			else if (this.activeTutorial.ObjectA == TutorialGroups.TreasureHorseUnlock)
			{
				if(Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == TutorialTypes.TreasureHorseUnlockInfo){
					this.HideTutorial(TutorialGroups.TreasureHorseUnlock, TutorialTypes.TreasureHorseUnlockInfo);
				}else if(Constants.Gameplay.TUTORIALS_BY_GROUP[this.activeTutorial.ObjectA][this.activeTutorial.ObjectB] == TutorialTypes.TreasureHorseUnlockTap)
				{
                    var hits = Physics.RaycastAll(MainManager.Instance.GlobalCameraUnity.ScreenPointToRay(touch.position));
                    foreach (var hit in hits)
                    {
                        if (hit.collider == treasureHorse.HorseCollider)
                        { 
                            HandleGUIOnAttackColliderDown(touch.position.x.CompareTo(0f));
                            treasureHorse.SimulateTap();
                            break;
                        }
                    }
				}
			}
        }
    }

    #endregion

    Transform IGameplayManager.transform => this.transform;

    Coroutine IGameplayManager.StartCoroutine(IEnumerator coroutine) => base.StartCoroutine(coroutine);
}
