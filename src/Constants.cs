/*
 * Holds the game's shared enums, lookup tables and small formulas. Several enums act as indexes or
 * as parts of sprite names, so their order and values are data: reordering members changes which
 * list entry, sprite or bit a value maps to. The helpers convert between related enums by position
 * or name, for example upgrades to dragon helpers and ingredients to groups, and turn an artefact
 * level into the size of its effect. A few of them read balance or potion data from
 * MainManager.Instance, so that data must be in place when they are called.
 */
using System;
using System.Collections.Generic;
using ScottGarland;

namespace Constants
{
	public static class Gameplay
	{
		public enum CurrencyTypes { Coins, Diamonds, Skulls }

		/// <summary>
		/// Dragon1 to Dragon20 must stay last and contiguous. GetIfUpgradeIsHelperDragon tests for
		/// values at or above Dragon1, and GetHelperTypeForUpgrade subtracts Dragon1 to get an
		/// array index.
		/// </summary>
		public enum UpgradeTypes
		{
			Hero, Cannon, Snowball, Lightning, Poison, Fire,
			Dragon1, Dragon2, Dragon3, Dragon4, Dragon5, Dragon6, Dragon7, Dragon8, Dragon9, Dragon10,
			Dragon11, Dragon12, Dragon13, Dragon14, Dragon15, Dragon16, Dragon17, Dragon18, Dragon19, Dragon20
		}

		// Bit flags: summon availability is kept as an int mask of these values.
		[Flags]
		public enum DragonHelperTypes
		{
			/// <summary>
			/// Null is the empty mask. Every other member is a single bit, so masks combine with |
			/// and are tested with &amp;.
			/// </summary>
			Null = 0,
			PurpleInitial1 = 1 << 0, YellowFat2 = 1 << 1, RedFire3 = 1 << 2, CyanSnow4 = 1 << 3, GreenLeaf5 = 1 << 4,
			GreySpike6 = 1 << 5, BlueRain7 = 1 << 6, BrownArmor8 = 1 << 7, PinkBubble9 = 1 << 8, BlueCrystal10 = 1 << 9,
			GreenDino11 = 1 << 10, GreyMecha12 = 1 << 11, OrangePhoenix13 = 1 << 12, WhitePony14 = 1 << 13, WhiteSkeleton15 = 1 << 14,
			GreenCobra16 = 1 << 15, GreenGorinich17 = 1 << 16, BrownViking18 = 1 << 17, YellowRoyal19 = 1 << 18, PurpleCloud20 = 1 << 19,
			/// <summary>
			/// Bit 20 is not in DRAGON_HELPER_TYPES_UPGRADABLE_ONLY, so GetUpgradeTypeForHelper
			/// throws for the spider.
			/// </summary>
			SpiderInitial = 1 << 20
		}

		// Powerup values index the balance lists "spCooldown" and "spUseTime".
		public enum PowerupTypes { Spear, Lightning, Snowball, Cannon, Bow, Poison, Fire, Freeze, RapidSlash }

		/// <summary>
		/// The numbers differ from PowerupTypes, so conversion goes by name. EquipmentSection,
		/// PotionsSection and Horse have no powerup of the same name and convert to null.
		/// </summary>
		public enum UnlockableTypes { Spear, Lightning, Cannon, EquipmentSection, Snowball, PotionsSection, RapidSlash, Poison, Bow, Fire, Freeze, Horse }

		// The knight's own hit is reported as Sword, Normal or Regular; all three are the same value.
		public enum DamageTypes
		{
			Sword, Spear, Lightning, Snowball, Cannon, Bow, Poison, Fire, Freeze, DinoLightning, SkeletonBomb, SpikeHurricane, OtherDamage, Hypnotize,
			Normal = Sword, Regular = Sword
		}

		public enum ArtefactTypes
		{
			MirrorHorse, CannonMultiShot, FreezeDealsDamage, CannonSplash, PeriodicArrow, DoubleRapidSlash, DoubleCannonCooldown,
			PoisonSlowsDownBosses, IncreaseMaxTreasures, GoldenDragonFrequency, Alchemy, PoisonSupport, DiamondHorse, DoubleFreeze,
			DoubleRatingFromStars, CannonDealsMoreDamageToBoss, ExtendedPotionTime, BossBounceBackFromHit, AutoAttackHelperMultiplier,
			SecondDragonReverseSpikes, FirstDragonCriticalFireball, StunBoss, HorseBounce, RageModeAdrenaline, RageModeDurationBonus,
			MoreSkullsForMegabosses, SpiderHelper, ControlledSkeletonHeads
		}

		/// <summary>
		/// The value, padded to two digits, names the achievement's icon: KillXBosses (3) uses
		/// "ach_03".
		/// </summary>
		public enum AchievementTypes
		{
			TapXTimes, KillXMonsters, CollectXCoins, KillXBosses, CollectXIngredients, UpgradePlayerLevelXTimes, TapHorseXTimes,
			BounceEnemyOffHorseXTimes, LaunchXGoldenDragons, SaveXFairies, CollectXTreasures, CreateXPotions, BuyXSwords,
			KillXStrongMonsters, CompleteXKingdoms, WalkXKMs
		}

		public enum StatTypes
		{
			HeroUpgrades, MonstersKilled, StrongMonstersKilled, BossesKilled, MegabossesKilled, FairiesSaved, IngredientsCollected,
			PotionsCrafted, AchievementsStars, ActiveArtefacts, DistanceWalked, MinutesPlayed
		}

		// Potion sprites are "potion_" plus the value as two digits, so real potions start at 1.
		public enum PotionTypes
		{
			Unknown, HorseRunsFasterFor3Minutes, EnemiesSpawnDamagedFor5Minutes, SpearDeals4xDamageFor3Minutes, CooldownsAre2XFasterFor3Minutes,
			SpearIsEquippedFor5Minutes, CooldownsReloadImmediately, SingleLightningStrikesFor3Minutes, AllDamage10XFor1Minute,
			CoinForEveryHitFor3Minutes, Reward2XForEnemiesFor3Minutes, CriticalChance50For30Sec, Reward10XForEnemiesFor1Minute, FirePotion,
			RandomPoisonDropsAfterTapsFor3Minutes, SuperTapDamageAfterTapsFor1Minute, EndlessAttackFor1Minute, BounceBackBossFor1Minute,
			DragonHelperUpgrade, SkullForBoss1, SkullForBoss2, SkullForBoss3
		}

		// From common to rare; the value indexes per-group arrays.
		public enum IngredientGroups { Green, Red, Yellow, Black }

		// Four of each group, in group order, so value / 4 is the group (12, the save default, is the first Black one).
		public enum IngredientTypes
		{
			/// <summary>
			/// ingredientGroupArrays lists these same sixteen members in the same rows, so both
			/// must change together.
			/// </summary>
			Grass, Frog, Caterpillar, Egg,
			Hound, Mushroom, Rat, Snake,
			Feather, Eye, Fang, Root,
			Bat, Skull, Beetle, Tuft
		}

		public enum EquipmentTypes { Swords, Rings, Armor_DEPRECATED }

		public enum EquipmentAffectedPropertyTypes { HeroDamage, CannonDamage, SnowDamage, LightningDamage, PoisonDamage, FireDamage, CriticalChance, AllDamage }

		public enum RouletteRewardTypes { Multiplier, Currency }

		public enum TutorialGroups
		{
			None, DragonHelperBuy, UpgradesReminder, BossStartRushHit, BossGone, BossDead, UseFirstPowerup, UseTimeRoulette, UseSecondPowerup,
			Stats, CloseMap, ResetCooldowns, TreasureHorseUnlock, TreasureHorseHighlight, TreasureChest, GoldenDragon, GoldenDragon2, Potions,
			PotionsRoulette, Alchemy, EquipmentSwords, EquipmentRings, Intro, Megaboss, FirstArtefactBuy
		}

		public enum TutorialTypes
		{
			Wait, Demo1, Demo2,
			DragonsButton, DragonHelperBuy, UpgradesReminder, TapDamageUpgrade, BossStartRushInfo, BossStartRushBoss, UpgradesButton, BossGone, BossDead,
			UseFirstPowerup, UpgradesButtonForRoulette, UseTimeRoulette, UseCannonPowerup, MapButton, RatingButton, StatsStarsCollect, CloseMap,
			ResetCooldownsIntro, ResetCooldownsFinal, TreasureHorseUnlockInfo, TreasureHorseUnlockTap, TreasureHorseHighlight,
			TreasureChestTap, TreasureChestExchange, GoldenDragon, GoldenDragon2,
			PotionSection, PotionSelect, PotionIngredient1, PotionIngredient2, PotionIngredient3, PotionCraft, PotionSection2, PotionRouletteButton,
			AlchemyIntro1, AlchemyIntro2, AlchemyIngredient1, AlchemyIngredient2, AlchemyIngredient3, AlchemyCraft,
			EquipmentSection, EquipmentWelcome, EquipmentSwordBuy, EquipmentSummary, EquipmentSection2, EquipmentSectionRings,
			Intro1, Intro2, Megaboss1, Megaboss2, Megaboss3, Megaboss4, ArtefactButton, ArtefactBuy
		}

		/// <summary>
		/// Each array is built once, when the class is first used. Enum.GetValues orders them by
		/// numeric value, which for these enums is declaration order. Every reader gets the same
		/// array object.
		/// </summary>
		public static readonly UpgradeTypes[] UPGRADE_TYPES = (UpgradeTypes[])Enum.GetValues(typeof(UpgradeTypes));
		public static readonly PowerupTypes[] POWERUP_TYPES = (PowerupTypes[])Enum.GetValues(typeof(PowerupTypes));
		public static readonly ArtefactTypes[] ARTEFACT_TYPES = (ArtefactTypes[])Enum.GetValues(typeof(ArtefactTypes));
		public static readonly StatTypes[] STAT_TYPES = (StatTypes[])Enum.GetValues(typeof(StatTypes));
		public static readonly IngredientTypes[] INGREDIENT_TYPES = (IngredientTypes[])Enum.GetValues(typeof(IngredientTypes));
		public static readonly IngredientGroups[] INGREDIENT_GROUPS = (IngredientGroups[])Enum.GetValues(typeof(IngredientGroups));

		// Dragon1..Dragon20 in order; the spider comes from an artefact and has no upgrade.
		public static readonly DragonHelperTypes[] DRAGON_HELPER_TYPES_UPGRADABLE_ONLY =
		{
			DragonHelperTypes.PurpleInitial1, DragonHelperTypes.YellowFat2, DragonHelperTypes.RedFire3, DragonHelperTypes.CyanSnow4,
			DragonHelperTypes.GreenLeaf5, DragonHelperTypes.GreySpike6, DragonHelperTypes.BlueRain7, DragonHelperTypes.BrownArmor8,
			DragonHelperTypes.PinkBubble9, DragonHelperTypes.BlueCrystal10, DragonHelperTypes.GreenDino11, DragonHelperTypes.GreyMecha12,
			DragonHelperTypes.OrangePhoenix13, DragonHelperTypes.WhitePony14, DragonHelperTypes.WhiteSkeleton15, DragonHelperTypes.GreenCobra16,
			DragonHelperTypes.GreenGorinich17, DragonHelperTypes.BrownViking18, DragonHelperTypes.YellowRoyal19, DragonHelperTypes.PurpleCloud20
		};

		// The steps of each group in the order GameplayManager queues them (index i is step i).
		public static readonly Dictionary<TutorialGroups, List<TutorialTypes>> TUTORIALS_BY_GROUP = new Dictionary<TutorialGroups, List<TutorialTypes>>()
		{
			{ TutorialGroups.None, new List<TutorialTypes>() },
			{ TutorialGroups.DragonHelperBuy, new List<TutorialTypes>() { TutorialTypes.DragonsButton, TutorialTypes.DragonHelperBuy } },
			{ TutorialGroups.UpgradesReminder, new List<TutorialTypes>() { TutorialTypes.UpgradesReminder, TutorialTypes.TapDamageUpgrade } },
			{ TutorialGroups.BossStartRushHit, new List<TutorialTypes>() { TutorialTypes.BossStartRushInfo, TutorialTypes.Wait, TutorialTypes.BossStartRushBoss } },
			{ TutorialGroups.BossGone, new List<TutorialTypes>() { TutorialTypes.UpgradesButton, TutorialTypes.TapDamageUpgrade } },
			{ TutorialGroups.BossDead, new List<TutorialTypes>() { TutorialTypes.UpgradesButton, TutorialTypes.TapDamageUpgrade } },
			{ TutorialGroups.UseFirstPowerup, new List<TutorialTypes>() { TutorialTypes.UseFirstPowerup } },
			{ TutorialGroups.UseTimeRoulette, new List<TutorialTypes>() { TutorialTypes.UpgradesButtonForRoulette, TutorialTypes.Wait, TutorialTypes.UseTimeRoulette } },
			{ TutorialGroups.UseSecondPowerup, new List<TutorialTypes>() { TutorialTypes.UseCannonPowerup } },
			{ TutorialGroups.Stats, new List<TutorialTypes>() { TutorialTypes.MapButton, TutorialTypes.RatingButton, TutorialTypes.StatsStarsCollect } },
			{ TutorialGroups.CloseMap, new List<TutorialTypes>() { TutorialTypes.CloseMap } },
			{ TutorialGroups.ResetCooldowns, new List<TutorialTypes>() { TutorialTypes.Wait, TutorialTypes.ResetCooldownsIntro, TutorialTypes.Wait, TutorialTypes.ResetCooldownsFinal } },
			{ TutorialGroups.TreasureHorseUnlock, new List<TutorialTypes>() { TutorialTypes.TreasureHorseUnlockInfo, TutorialTypes.Wait, TutorialTypes.TreasureHorseUnlockTap } },
			{ TutorialGroups.TreasureHorseHighlight, new List<TutorialTypes>() { TutorialTypes.TreasureHorseHighlight } },
			{ TutorialGroups.TreasureChest, new List<TutorialTypes>() { TutorialTypes.TreasureChestTap, TutorialTypes.TreasureChestExchange } },
			{ TutorialGroups.GoldenDragon, new List<TutorialTypes>() { TutorialTypes.GoldenDragon } },
			{ TutorialGroups.GoldenDragon2, new List<TutorialTypes>() { TutorialTypes.GoldenDragon2 } },
			{ TutorialGroups.Potions, new List<TutorialTypes>() { TutorialTypes.PotionSection, TutorialTypes.PotionSelect, TutorialTypes.PotionIngredient1, TutorialTypes.PotionIngredient2, TutorialTypes.PotionIngredient3, TutorialTypes.PotionCraft } },
			{ TutorialGroups.PotionsRoulette, new List<TutorialTypes>() { TutorialTypes.PotionSection2, TutorialTypes.PotionRouletteButton, TutorialTypes.Wait } },
			{ TutorialGroups.Alchemy, new List<TutorialTypes>() { TutorialTypes.AlchemyIntro1, TutorialTypes.Wait, TutorialTypes.AlchemyIntro2, TutorialTypes.AlchemyIngredient1, TutorialTypes.AlchemyIngredient2, TutorialTypes.AlchemyIngredient3, TutorialTypes.AlchemyCraft } },
			{ TutorialGroups.EquipmentSwords, new List<TutorialTypes>() { TutorialTypes.EquipmentSection, TutorialTypes.EquipmentWelcome, TutorialTypes.EquipmentSwordBuy, TutorialTypes.EquipmentSummary } },
			{ TutorialGroups.EquipmentRings, new List<TutorialTypes>() { TutorialTypes.EquipmentSection2, TutorialTypes.EquipmentSectionRings } },
			{ TutorialGroups.Intro, new List<TutorialTypes>() { TutorialTypes.Intro1, TutorialTypes.Wait, TutorialTypes.Intro2 } },
			{ TutorialGroups.Megaboss, new List<TutorialTypes>() { TutorialTypes.Megaboss1, TutorialTypes.Wait, TutorialTypes.Megaboss2, TutorialTypes.Wait, TutorialTypes.Megaboss3, TutorialTypes.Wait, TutorialTypes.Megaboss4 } },
			{ TutorialGroups.FirstArtefactBuy, new List<TutorialTypes>() { TutorialTypes.ArtefactButton, TutorialTypes.ArtefactBuy } }
		};

		// Monsters spawn at the near border, just right of the screen; the far border lies well beyond it.
		public const float XBorderNear = 4f;
		/// <summary>
		/// AutoTapHelper also reports this distance when it has no monster, so a missing monster
		/// counts as 12 units away.
		/// </summary>
		public const float XBorderFar = 12f;

		/// <summary>
		/// Row i holds the four ingredients whose value divided by 4 is i, so it is indexed by the
		/// IngredientGroups value.
		/// </summary>
		private static readonly IngredientTypes[][] ingredientGroupArrays =
		{
			new[] { IngredientTypes.Grass, IngredientTypes.Frog, IngredientTypes.Caterpillar, IngredientTypes.Egg },
			new[] { IngredientTypes.Hound, IngredientTypes.Mushroom, IngredientTypes.Rat, IngredientTypes.Snake },
			new[] { IngredientTypes.Feather, IngredientTypes.Eye, IngredientTypes.Fang, IngredientTypes.Root },
			new[] { IngredientTypes.Bat, IngredientTypes.Skull, IngredientTypes.Beetle, IngredientTypes.Tuft }
		};

		// Megaboss levels 1..10 of a world follow each other, so world 2, megaboss 1 is level 11.
		public static int GetActualMegabossLevel(int worldLevel, int megaBossLevel)
		{
			// Both arguments count from 1: world 3, megaboss 10 gives 20 + 10 = 30.
			return (worldLevel - 1) * 10 + megaBossLevel;
		}

		public static int GetInitialMegaBossLives(int megaBossLevel)
		{
			// The level counts from 1 and the list from 0, so level 1 reads entry 0. A level past
			// the end of the list throws.
			return MainManager.Instance.DynamicBalanceData.MegaBossLives[megaBossLevel - 1];
		}

		public static PowerupTypes? ConvertUnlockableToPowerup(this UnlockableTypes unlockable)
		{
			PowerupTypes powerup;
			// The unlockable's name is parsed as a powerup name, so Cannon (2) becomes
			// PowerupTypes.Cannon (3) and Horse becomes null.
			return Enum.TryParse(unlockable.ToString(), out powerup) ? powerup : (PowerupTypes?)null;
		}

		public static bool GetIfUpgradeIsHelperDragon(UpgradeTypes type)
		{
			return type >= UpgradeTypes.Dragon1;
		}

		public static DragonHelperTypes GetHelperTypeForUpgrade(UpgradeTypes type)
		{
			// Dragon1 maps to index 0 and PurpleInitial1, and Dragon20 to index 19 and
			// PurpleCloud20. A non-dragon upgrade such as Hero gives a negative index and throws.
			return DRAGON_HELPER_TYPES_UPGRADABLE_ONLY[type - UpgradeTypes.Dragon1];
		}

		public static UpgradeTypes GetUpgradeTypeForHelper(DragonHelperTypes type)
		{
			// Array.IndexOf needs an exact single value from the table. Null, SpiderInitial and
			// any combined mask give −1, and the method throws.
			int index = Array.IndexOf(DRAGON_HELPER_TYPES_UPGRADABLE_ONLY, type);
			if (index < 0)
				throw new ArgumentOutOfRangeException(type.ToString());
			return UpgradeTypes.Dragon1 + index;
		}

		public static IngredientGroups GetGroupForIngredient(IngredientTypes ingredient)
		{
			// Integer division groups by fours: Fang (10) / 4 = 2, Yellow; Bat (12) / 4 = 3,
			// Black.
			return (IngredientGroups)((int)ingredient / 4);
		}

		public static IngredientTypes[] GetIngredientGroupArray(IngredientGroups group)
		{
			// Returns the stored row itself, not a copy, and any group outside 0..3 throws.
			return ingredientGroupArrays[(int)group];
		}

		public static IngredientTypes GetRandomIngredientFromGroup(this IngredientGroups group)
		{
			IngredientTypes[] ingredients = ingredientGroupArrays[(int)group];
			// The int overload of Range excludes its upper bound, so it picks indexes 0 to 3 with
			// equal chance.
			return ingredients[UnityEngine.Random.Range(0, ingredients.Length)];
		}

		public static string GetIngredientSpriteName(IngredientTypes ingredient)
		{
			// The enum member's name is used as text, so Frog gives "ingredientFrog", and renaming
			// a member changes the sprite it asks for.
			return "ingredient" + ingredient;
		}

		// Artefact effects by artefact level (0 = not bought); the "Double..." ones reach x2 at level 5.
		public static float GetRapidSlashBonusMultiplier(int level)
		{
			// The bonus grows linearly: level 0 gives 0 and level 5 gives 0.2 × 5 = 1.
			return 0.2f * level;
		}

		public static float GetCannonCooldownBonusMultiplier(int level)
		{
			return 0.2f * level;
		}

		public static float GetFreezeBonusMultiplier(int level)
		{
			return 0.2f * level;
		}

		public static float GetCannonBossDamageBonusMultiplier(int level)
		{
			// Half a unit per level: level 4 gives 2.
			return 0.5f * level;
		}

		public static float GetGoldenDragonBonusFrequencyPercentage(int level)
		{
			// Level 3 gives 0.05 × 3 = 0.15.
			return 0.05f * level;
		}

		public static float GetPoisonSlowDownChance(int level)
		{
			// Level 10 gives 0.1 × 10 = 1.
			return 0.1f * level;
		}

		public static float GetHorseDiamondChance(int level)
		{
			// Five per level: level 4 gives 20.
			return 5f * level;
		}

		public static int GetPoisonSupportTaps(int level)
		{
			// Integer division makes the interval shrink with each level: level 0 gives 100, 1
			// gives 50, 2 gives 33 and 3 gives 25.
			return 100 / (level + 1);
		}

		/// <summary>
		/// Level 3 adds 15; the same five-per-level rule holds for the megaboss skulls bonus below.
		/// </summary>
		public static int GetMaxTreasuresBonus(int level)
		{
			return 5 * level;
		}

		public static int GetMegabossSkullsBonus(int level)
		{
			return 5 * level;
		}

		public static int GetRageModeDurationBonus(int level)
		{
			// Ten per level: level 2 adds 20.
			return 10 * level;
		}

		public static BigInteger GetSpiderHelperDamageMultiplier(int level)
		{
			// The int product converts implicitly to BigInteger: level 3 gives 6 and level 0 gives
			// 0.
			return 2 * level;
		}

		// The ghost sword hits level times the base rate per second.
		public static float GetGhostSwordAttackInterval(int level)
		{
			// The interval is the inverse of base rate × level: a base of 0.5 at level 2 is one
			// hit per second, an interval of 1 s. This is float division, so level 0 yields
			// infinity instead of throwing.
			return 1f / (MainManager.Instance.DynamicBalanceData.AutoAttackHelperBaseHitsPerSecond * level);
		}

		// Each level adds a tenth of the potion's own duration.
		public static int GetPotionTimeBonus(PotionTypes potion, int level)
		{
			// The multiplication comes before the division, so only the final result is truncated:
			// a duration of 180 at level 3 gives 540 / 10 = 54, and a duration of 25 at level 1
			// gives 2.
			return MainManager.Instance.PotionsDataDictionary[potion].Duration * level / 10;
		}

		public static int GetMiniPotionTimeBonus(PotionTypes potion, int level)
		{
			// The same tenth-per-level rule, but based on the balance's mini potion length rather
			// than on the potion's own duration.
			return MainManager.Instance.DynamicBalanceData.CoinGhostMiniPotionLength * level / 10;
		}
	}

	public static class UI
	{
		public enum GameplayBarTypes { Gameplay, Upgrades, Dragons }

		public enum SectionTypes { Achievements, Equipment, InAppPurchases, MegaBoss, Potions, Advanced, Rating, Armor, Map, Roulette, Chest, Artefacts, Social }

		public const float UIScreenOffset = 0.1f;
	}

	public static class Enemy
	{
		public enum EnemyTypes { Monster, StrongMonster, Boss, MegaBoss }

		public enum MonsterTypes { Normal, Strong }

		/// <summary>
		/// AutoTapHelper adds a boss to its targets only while it is in RushingNow.
		/// </summary>
		public enum BossStates { Hidden, ReadyToRush, RushingNow, Defeated }

		public enum HitResults { NoResult, Injured, Defeated }
	}

	public static class Layers
	{
		public const int DEFAULT = 0;
		public const int ENEMIES = 8;
	}

	public static class OtherObjects
	{
		public enum CoinGhostRewardTypes { Currency, MiniPotion, RefillCooldowns }

		public enum ProjectileTypes
		{
			Snowball, Cannonball, Arrow, PoisonDrop, PoisonSupportDrop, DragonFireball,
			SkeletonBomb, GreyHurricane, ArmorArrow, PhoenixAsteroid, VikingAxe, GorinichDagger, RoyalRuby
		}
	}

	public static class Global
	{
		public enum BalanceType { BuiltIn }
	}

	public static class Audio
	{
	}

	public static class Common
	{
	}
}
