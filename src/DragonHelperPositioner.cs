/*
 * Assigns helper dragons their slots around the player. The constructor lays out a grid of
 * candidate slots and gives five types, including the spider at a hand-set spot under the player,
 * fixed positions. The remaining slots become a pool of free slots. ReservePosition hands every
 * other type the first free pool slot and records it, and FreePosition returns that slot to the
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class DragonHelperPositioner
{
	private float _playerDefaultX;
	private float _playerDefaultY;
	
	public Dictionary<Constants.Gameplay.DragonHelperTypes, UnityEngine.Vector3> _reservedConstantPositions;
	/// <summary>
	/// Pool of slots: ObjectA is true while the slot is free and ObjectB holds its position.
	/// </summary>
	public List<Container2<bool, Vector3>> _dynamicPositions;
	/// <summary>
	/// Maps each type that holds a pool slot to its index in _dynamicPositions.
	/// </summary>
	public Dictionary<Constants.Gameplay.DragonHelperTypes, int> _activePositions;
	
	
	public DragonHelperPositioner(float playerDefaultX, float playerDefaultY)
	{
		_playerDefaultX = playerDefaultX;
		_playerDefaultY = playerDefaultY;
		
		List<Vector3> dynamicPositionsList = new List<Vector3>();
		
		Vector3 startPosition = new Vector3(_playerDefaultX - 1.25f, -1.5f, -2.2f);
		int rowsCounter = 0;
		int colsCounter = 0;
		for(int i = 0; i < Constants.Gameplay.DRAGON_HELPER_TYPES_UPGRADABLE_ONLY.Length; i++)
		{
			// Indices 1, 3, 7 and 13 start new rows, giving row lengths of 1, 2, 4 and 6 before
			// the last row; e.g. i = 3 is row 2, column 0, and i = 5 is row 2, column 2.
			if(i == 1 || i == 3 || i == 7 || i == 13)
			{
				rowsCounter ++;
				colsCounter = 0;
			}
			else if(i != 0) // Spider Fixed
			{
				colsCounter ++;
			}
			
			// Each column steps 1.25 right and each row 1.25 up, and z shifts slightly by column
			// and row so overlapping helpers get distinct depths.
			Vector3 newPosition = new Vector3(startPosition.x + 1.25f * colsCounter, startPosition.y + 1.25f * rowsCounter, startPosition.z + 0.01f * colsCounter + 0.001f * rowsCounter);
			dynamicPositionsList.Add(newPosition);
		}
		
		// reserved positions
		
		_reservedConstantPositions = new Dictionary<Constants.Gameplay.DragonHelperTypes, Vector3>()
		{
			// spider fixed - manual position
			{ Constants.Gameplay.DragonHelperTypes.SpiderInitial, new Vector3(_playerDefaultX, _playerDefaultY - 0.55f, -2.201f) },
			
			{ Constants.Gameplay.DragonHelperTypes.RedFire3, dynamicPositionsList[3] },
			{ Constants.Gameplay.DragonHelperTypes.BrownViking18, dynamicPositionsList[7] },
			{ Constants.Gameplay.DragonHelperTypes.GreenGorinich17, dynamicPositionsList[0] },
			{ Constants.Gameplay.DragonHelperTypes.PurpleCloud20, dynamicPositionsList[13] },
		};
		
		// Removes from the highest index down so the lower indices still name the intended slots;
		// this needs at least 18 upgradable types.
		dynamicPositionsList.RemoveAt(17);
		dynamicPositionsList.RemoveAt(7);  // brown viking
		dynamicPositionsList.RemoveAt(3); // red fire
		dynamicPositionsList.RemoveAt(0);  // green gorinich
		
		
		// dynamic positions available
		
		_dynamicPositions = new List<Container2<bool, Vector3>>();
				
		for(int i = 0; i < dynamicPositionsList.Count; i++)
		{
			_dynamicPositions.Add(new Container2<bool, Vector3>(true, dynamicPositionsList[i]));
		}
		
		// positions taken
		
		_activePositions = new Dictionary<Constants.Gameplay.DragonHelperTypes, int>();
	}
	
	
	/// <summary>
	/// Reserved types get their fixed position and take no pool slot; others reuse the slot they
	/// already hold or claim the first free one, which requires a free slot to remain.
	/// </summary>
	public Vector3 ReservePosition(Constants.Gameplay.DragonHelperTypes targetType)
	{
		if(_reservedConstantPositions.ContainsKey(targetType))
		{
			return _reservedConstantPositions[targetType];
		}
		else
		{
			// returning active un-necessary
			if(_activePositions.ContainsKey(targetType))
			{
				return _dynamicPositions[_activePositions[targetType]].ObjectB;
			}
			else // finding a new one
			{
				Container2<bool, Vector3> targetValue = null;
				int targetIndex = -1;
				
				for(int i = 0; i < _dynamicPositions.Count; i++)
				{
					if(_dynamicPositions[i].ObjectA) // free entry
					{
						targetValue = _dynamicPositions[i];
						targetIndex = i;
						_dynamicPositions[i].ObjectA = false; // mark as reserved
						break;
					}
				}
				
				_activePositions.Add(targetType, targetIndex);
				
				return targetValue.ObjectB;
			}
		}
	}
	
	
	public void FreePosition(Constants.Gameplay.DragonHelperTypes targetType)
	{
		// Does nothing for types holding no pool slot, including the reserved ones.
		if(_activePositions.ContainsKey(targetType))
		{
			int tempIndex = _activePositions[targetType];
			_dynamicPositions[tempIndex].ObjectA = true;
			_activePositions.Remove(targetType);
		}
	}	
}
