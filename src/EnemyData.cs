/*
 * Immutable record of one enemy kind: its type, tag, name, sprite id and tk2d sprite collection.
 */
using UnityEngine;

public class EnemyData
{
	public Constants.Enemy.EnemyTypes Type { get; private set; }
	public string Tag { get; private set; }
	public string Name { get; private set; }
	public string SpriteID { get; private set; }
	public tk2dSpriteCollectionData SpriteCollection { get; private set; }
	
	public EnemyData(Constants.Enemy.EnemyTypes type, string tag, string name, string spriteID, tk2dSpriteCollectionData spriteCollection)
	{
		Type = type;
		Tag = tag;
		Name = name;
		SpriteID = spriteID;
		SpriteCollection = spriteCollection;
	}
	
}
