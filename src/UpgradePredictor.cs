/*
 * Predicts coin-bought upgrades for the hero and the five damage types listed in the constructor.
 * Setters store a changed level, offset, coin count or target buy count and can rerun UpdateState.
 * UpdateState totals the cost of the next target levels, counts how many consecutive buys the
 * coins cover, and raises OnStateChanged. Getters then read damage, cost and availability from the
 * type's balance lists.
 */
using System;
using System.Collections.Generic;
using static Constants.Gameplay;
using ScottGarland;

public class UpgradePredictor : IUpgradePredictor
{
	public UpgradePredictor(UpgradeTypes type)
	{
		Type = type;

		// The -1 sentinels force the first setter call of each kind to register as a change.
		_currentLevel = -1;
		_levelOffset = -1;
		_targetBuys = -1;
		_coins = -1;

		switch (type)
		{
			case UpgradeTypes.Hero:
				_balanceDamageList = MainManager.Instance.DynamicBalanceData.KnightDamageList;
				_balanceCostList = MainManager.Instance.DynamicBalanceData.KnightUpgradeCostList;
				break;
			case UpgradeTypes.Cannon:
				_balanceDamageList = MainManager.Instance.DynamicBalanceData.CannonDamageList;
				_balanceCostList = MainManager.Instance.DynamicBalanceData.CannonUpgradeCostList;
				break;
			case UpgradeTypes.Snowball:
				_balanceDamageList = MainManager.Instance.DynamicBalanceData.SnowballDamageList;
				_balanceCostList = MainManager.Instance.DynamicBalanceData.SnowballUpgradeCostList;
				break;
			case UpgradeTypes.Lightning:
				_balanceDamageList = MainManager.Instance.DynamicBalanceData.LightningDamageList;
				_balanceCostList = MainManager.Instance.DynamicBalanceData.LightningUpgradeCostList;
				break;
			case UpgradeTypes.Poison:
				_balanceDamageList = MainManager.Instance.DynamicBalanceData.PoisonDamageList;
				_balanceCostList = MainManager.Instance.DynamicBalanceData.PoisonUpgradeCostList;
				break;
			case UpgradeTypes.Fire:
				_balanceDamageList = MainManager.Instance.DynamicBalanceData.FireDamageList;
				_balanceCostList = MainManager.Instance.DynamicBalanceData.FireUpgradeCostList;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		_availableBuys = 0;
		_targetCost = BigInteger.ZERO;
	}

	public event Action<UpgradePredictor> OnStateChanged = a => { };

	public UpgradeTypes Type { get; private set; }

	public void SetCurrentLevelAndOffset(int currentLevel, int levelOffset, bool updateState = true)
	{
		if (_currentLevel != currentLevel || _levelOffset != levelOffset)
		{
			_currentLevel = currentLevel;
			_levelOffset = levelOffset;

			if (updateState)
				UpdateState();
		}
	}

	public void SetCoins(BigInteger coins, bool updateState = true)
	{
		if (BigInteger.Compare(_coins, coins) != 0)
		{
			_coins = coins;

			if (updateState)
				UpdateState();
		}
	}

	public void SetTargetBuys(int targetBuys, bool updateState)
	{
		if (_targetBuys != targetBuys)
		{
			_targetBuys = targetBuys;

			if (updateState)
				UpdateState();
		}
	}

	private void UpdateState()
	{
		bool isCoinCountEnough = true;
		int targetBuys = _targetBuys;

		_availableBuys = 0;
		_targetCost = BigInteger.ZERO;
		
		// The loop starts at the current level, reads cost index i - 1, and stops at the list end
		// or after the target number of buys. With costs 10,20,30,40,50, level 2, target 2 and 45
		// coins, the first step adds 20 and counts one buy. The second adds 30 for a total of 50,
		// which is above 45, so the buy count stays 1 and the target cost is 50.
		for (int i = _currentLevel; i < _balanceCostList.Count && targetBuys > 0; i++, targetBuys--)
		{
			_targetCost += _balanceCostList[i - 1];

			if (isCoinCountEnough)
			{
				// Once coins fall short, the flag stays false, so only an affordable run from the
				// current level is counted.
				isCoinCountEnough = BigInteger.Compare(_coins, _targetCost) >= 0;

				if (isCoinCountEnough)
					_availableBuys++;
			}
		}

		OnStateChanged(this);
	}

	public bool GetIfTargetBuysAreAvailable()
	{
		// True only when every targeted buy is affordable.
		return _availableBuys == _targetBuys;
	}

	public int GetTargetBuys()
	{
		return _targetBuys;
	}

	public BigInteger GetTargetCost()
	{
		return _targetCost;
	}

	public int GetVisualLevel()
	{
		return _currentLevel - _levelOffset;
	}

	public BigInteger GetDamageForCurrentLevel()
	{
		return _balanceDamageList[_currentLevel - 1];
	}

	public BigInteger GetDamageForTargetLevel()
	{
		// Indexing past the damage list throws, so check GetIfWillReachMaxLevelOnBuy first.
		return _balanceDamageList[_currentLevel - 1 + _targetBuys];
	}

	public bool GetIfWillReachMaxLevelOnBuy()
	{
		// Level 4 with a target of 2 and 5 damage entries gives 3 + 2 = 5 >= 5, so the buy would
		// reach max.
		return (_currentLevel - 1 + _targetBuys) >= _balanceDamageList.Count;
	}

	public override string ToString()
	{
		return string.Format("[UpgradePredictor: Type={0}]", Type);
	}

	private int _currentLevel;
	private int _levelOffset;
	private int _targetBuys;
	private BigInteger _coins;

	private List<BigInteger> _balanceDamageList;
	private List<BigInteger> _balanceCostList;

	private int _availableBuys;
	private BigInteger _targetCost;
}
