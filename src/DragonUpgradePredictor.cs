/*
 * Tracks one dragon helper's level, damage, unlock progress, mana, summons and last state, and
 * decides whether a single buy is currently available. Each setter stores one changed input and
 * can rerun UpdateState, which recounts available buys and raises OnStateChanged. Callers that set
 * several inputs can pass false to all but the last to raise one event. The level must be set to
 * at least 1 before SetBaseDamage, because damage is read from the multiplier list at index level
 * minus 1.
 */
using System;
using System.Collections.Generic;
using static Constants.Gameplay;
using ScottGarland;

public class DragonUpgradePredictor : IUpgradePredictor
{
	public DragonUpgradePredictor(UpgradeTypes type, DragonHelperTypes helperType)
	{
		Type = type;
		HelperType = helperType;

		// The -1 sentinels make the first setter call count as a change, so its value is stored
		// and state is updated.
		_currentLevel = -1;
		_levelOffset = -1;
		// Nothing in the class changes this, so every prediction here covers exactly one buy.
		_targetBuys = 1;
		_baseDamage = BigInteger.ZERO;
		_monstersLeftToUnlock = 1;
		_mana = -1;
		_lastState = DragonHelperStateData.States.Null;
		_summons = -1;

		// Each dragon type reads its own multiplier list from the balance data; any other upgrade
		// type throws.
		switch (type)
		{
			case UpgradeTypes.Dragon1:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon1DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon2:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon2DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon3:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon3DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon4:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon4DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon5:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon5DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon6:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon6DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon7:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon7DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon8:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon8DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon9:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon9DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon10:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon10DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon11:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon11DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon12:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon12DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon13:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon13DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon14:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon14DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon15:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon15DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon16:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon16DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon17:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon17DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon18:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon18DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon19:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon19DamageMultipliersList;
				break;
			case UpgradeTypes.Dragon20:
				_balanceDamageMultipliersList = MainManager.Instance.DynamicBalanceData.Dragon20DamageMultipliersList;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		_availableBuys = 0;
		_currentDamage = BigInteger.ZERO;
	}

	/// <summary>
	/// The empty default handler lets UpdateState raise the event without a null check.
	/// </summary>
	public event Action<DragonUpgradePredictor> OnStateChanged = a => { };

	public UpgradeTypes Type { get; private set; }
	public DragonHelperTypes HelperType { get; private set; }

	public void SetCurrentLevelAndOffset(int currentLevel, int levelOffset, bool updateState = true)
	{
		if (_currentLevel != currentLevel || _levelOffset != levelOffset)
		{
			_currentLevel = currentLevel;
			_levelOffset = levelOffset;

			// Level 1 reads multiplier index 0; the result uses the current base damage, which
			// stays zero until SetBaseDamage runs.
			_currentDamage = Utils.MultiplyBigIntegerByFloat(_baseDamage, _balanceDamageMultipliersList[_currentLevel - 1]);

			if (updateState)
				UpdateState();
		}
	}

	/// <summary>
	/// Unlike the other setters, updateState has no default here.
	/// </summary>
	public void SetBaseDamage(BigInteger baseDamage, bool updateState)
	{
		if (_baseDamage != baseDamage)
		{
			_baseDamage = baseDamage;

			_currentDamage = Utils.MultiplyBigIntegerByFloat(_baseDamage, _balanceDamageMultipliersList[_currentLevel - 1]);

			if (updateState)
				UpdateState();
		}
	}

	public void SetMonstersLeftToUnlock(BigInteger monstersLeftToUnlock, bool updateState = true)
	{
		if (_monstersLeftToUnlock != monstersLeftToUnlock)
		{
			_monstersLeftToUnlock = monstersLeftToUnlock;

			if (updateState)
				UpdateState();
		}
	}

	public void SetMana(int mana, bool updateState = true)
	{
		if (_mana != mana)
		{
			_mana = mana;

			if (updateState)
				UpdateState();
		}
	}

	public void SetLastState(DragonHelperStateData.States lastState, bool updateState)
	{
		if (_lastState != lastState)
		{
			_lastState = lastState;

			if (updateState)
				UpdateState();
		}
	}

	public void SetSummons(int summons, bool updateState = true)
	{
		if (_summons != summons)
		{
			_summons = summons;

			if (updateState)
				UpdateState();
		}
	}

	/// <summary>
	/// The checks form a priority chain, and at most one buy is counted. A locked helper can only
	/// count its unlock, once no monsters remain. An unlocked helper counts an upgrade when it is
	/// ready and not yet at max. Otherwise it counts a summon when there is no last state and the
	/// mana meets the summon cost.
	/// </summary>
	private void UpdateState()
	{
		_availableBuys = 0;
		
		if (GetIfNotUnlocked())
		{
			if (_monstersLeftToUnlock.IsZero)
				_availableBuys++;
		}
		else if (GetIfReadyToUpgrade() && !GetIfWillReachMaxLevelOnBuy())
		{
			_availableBuys++;
		}
		else if (_lastState == DragonHelperStateData.States.Null
			&& _mana >= MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[HelperType].ManaForSummon)
		{
			_availableBuys++;
		}

		OnStateChanged(this);
	}

	public bool GetIfTargetBuysAreAvailable()
	{
		// With a target of 1, this is true exactly when UpdateState counted one buy.
		return _availableBuys == _targetBuys;
	}

	public int GetSummonManaCost()
	{
		return MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[HelperType].ManaForSummon;
	}

	public int GetVisualLevel()
	{
		// Subtracts the offset and one more, so level 5 with offset 2 shows 2.
		return _currentLevel - _levelOffset - 1;
	}

	public BigInteger GetDamageForCurrentLevel()
	{
		return _currentDamage;
	}

	public float GetDamageMultiplierForCurrentLevel()
	{
		return _balanceDamageMultipliersList[_currentLevel - 1];
	}

	public float GetDamageMultiplierForTargetLevel()
	{
		// Reads index equal to the current level, so it throws at max level; check
		// GetIfWillReachMaxLevelOnBuy first.
		return _balanceDamageMultipliersList[_currentLevel - 1 + _targetBuys];
	}

	public bool GetIfWillReachMaxLevelOnBuy()
	{
		// With 10 multipliers, level 10 gives 9 + 1 = 10 >= 10, so the next buy would reach max.
		return (_currentLevel - 1 + _targetBuys) >= _balanceDamageMultipliersList.Count;
	}

	public bool GetIfNotUnlocked()
	{
		// Only level 1 with offset 0 counts as locked.
		return _currentLevel == 1 && _levelOffset == 0;
	}

	public BigInteger GetMonstersLeftToUnlock()
	{
		return _monstersLeftToUnlock;
	}

	public int GetTargetBuys()
	{
		return _targetBuys;
	}

	public BigInteger GetTargetCost()
	{
		// Always zero here; availability depends on unlock progress, summons and mana instead of
		// coins.
		return BigInteger.ZERO;
	}

	public bool GetIfReadyToUpgrade()
	{
		// True after three or more recorded summons.
		return _summons >= 3;
	}

	public override string ToString()
	{
		return string.Format("[UpgradePredictor: Type={0}]", Type);
	}

	private int _currentLevel;
	private int _levelOffset;
	private int _targetBuys;
	private BigInteger _baseDamage;
	private BigInteger _monstersLeftToUnlock;
	private int _mana;
	private DragonHelperStateData.States _lastState;
	private int _summons;

	private List<float> _balanceDamageMultipliersList;

	private int _availableBuys;
	private BigInteger _currentDamage;
}
