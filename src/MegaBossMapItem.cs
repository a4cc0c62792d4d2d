/*
 * Sets up one mega boss marker on the general map from the level and state values passed to
 * SetData. If the kingdom lands are cleared, every part is hidden. Otherwise the boss is drawn as
 * a live ghost or as a ripped marker. Entries with itemIndex below totalIndexes are drawn at
 * reduced scale without a name, while the remaining entry is drawn full size with a scrolling
 * name. In every shown case the marker is pushed back horizontally inside
 * MainManager.Instance.GlobalCameraRect, and live bosses show a skull reward computed from balance
 * data. GetBounds and BossSprite expose the background bounds and the boss sprite to callers.
 */
using UnityEngine;

/// <summary>
/// Class that represents a item on the general map.
/// </summary>
public class MegaBossMapItem : MonoBehaviour
{
  [SerializeField]
  tk2dSprite backgroundSprite;
  [SerializeField]
  tk2dSprite bossSprite;
  [SerializeField]
  ScrollWithText bossNameScroll;
  [SerializeField]
  UIMapProfitItem skullsProfitItem;

  /// <summary>
  /// Gets the boss sprite.
  /// </summary>
  /// <value>The boss sprite.</value>
  public tk2dSprite BossSprite
  {
    get
    {
      return bossSprite;
    }
  }

  /// <summary>
  /// Sets the data.
  /// </summary>
  public void SetData(int megaBossLevel, int itemIndex, int totalIndexes, 
    bool isStillAlive, bool kingdomLandsCleared, int worldLevel, int skullsBonus)
  {
    // The cleared branch at the end hides all four parts, so this branch switches the background,
    // boss sprite and skull item back on each time.
    if(!kingdomLandsCleared)
    {
      backgroundSprite.gameObject.SetActive(true);
      bossSprite.gameObject.SetActive(true);
      skullsProfitItem.gameObject.SetActive(true);

      if(isStillAlive)
      {
        // An index below the total marks a smaller, unnamed marker; any other index takes the
        // full-size variant that shows the boss name.
        if(itemIndex < totalIndexes)
        {
          backgroundSprite.SetSprite("tokillBgr");
          backgroundSprite.scale = new Vector3(0.75f, 0.75f, 1f);
          // The sprite suffix cycles through 01 to 10: level 23 gives (22 % 10) + 1 = 3, so "03",
          // and level 10 gives "10".
          bossSprite.SetSprite(
            MainManager.Instance.MegaBossesGhostsAtlas, "megabossGhost_" + ((megaBossLevel - 1) % 10 + 1).ToString("00"));
          bossSprite.scale = new Vector3(0.375f, 0.375f, 1f);
          bossNameScroll.gameObject.SetActive(false);

          // Clamps using the background half-width. Example: xMax 5, x 4.6 and extent 0.75 give a
          // right edge of 5.35, which is past 5, so x becomes 4.25. Only one side is corrected, so
          // a marker wider than the rect ends up flush with the right edge.
          if(transform.position.x + backgroundSprite.GetBounds().extents.x > 
            MainManager.Instance.GlobalCameraRect.xMax)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMax - backgroundSprite.GetBounds().extents.x,
              transform.position.y,
              transform.position.z
            );
          }
          else if(transform.position.x - backgroundSprite.GetBounds().extents.x <
            MainManager.Instance.GlobalCameraRect.xMin)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMin + backgroundSprite.GetBounds().extents.x,
              transform.position.y,
              transform.position.z
            );
          }

          // Reward = base + (worldLevel - 1) × increment + bonus; with base 20, increment 5,
          // worldLevel 3 and bonus 2 this gives 20 + 10 + 2 = 32. The position is then set from
          // the background bounds.
          skullsProfitItem.SetData(
            MainManager.Instance.DynamicBalanceData.SkullsForIllusion + 
            (worldLevel - 1) * MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement + skullsBonus
          );
          skullsProfitItem.SetPosition(backgroundSprite.GetBounds());
        }
        else
        {
          backgroundSprite.SetSprite("tokillBgr");
          backgroundSprite.scale = new Vector3(1f, 1f, 1f);
          bossSprite.SetSprite(
            MainManager.Instance.MegaBossesAtlas, "megaboss_" + ((megaBossLevel - 1) % 10 + 1).ToString("00"));
          bossSprite.scale = new Vector3(0.5f, 0.5f, 1f);
          bossNameScroll.gameObject.SetActive(true);
          
          bossNameScroll.SetText(MainManager.Instance.GlobalLocalization.GetIndexedEntry(
            LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel)
          );

          // For the named variant, the clamp width is half the scroll's total width instead of the
          // background extent, because the name can be wider than the background.
          if(transform.position.x + bossNameScroll.GetTotalWidth() * 0.5f > 
            MainManager.Instance.GlobalCameraRect.xMax)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMax - bossNameScroll.GetTotalWidth() * 0.5f,
              transform.position.y,
              transform.position.z
            );
          }
          else if(transform.position.x - bossNameScroll.GetTotalWidth() * 0.5f <
            MainManager.Instance.GlobalCameraRect.xMin)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMin + bossNameScroll.GetTotalWidth() * 0.5f,
              transform.position.y,
              transform.position.z
            );
          }
          
          // The boss whose level equals ResetAvailableAfterMegabosses uses the reborn base amount;
          // any other boss uses the mega boss base. Both use the same world-level increment and
          // bonus.
          if(megaBossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses)
          {
            skullsProfitItem.SetData(
              MainManager.Instance.DynamicBalanceData.SkullsForReborn + (worldLevel - 1) * 
              MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement + skullsBonus
            );
            skullsProfitItem.SetPosition(backgroundSprite.GetBounds());
          }
          else
          {
            skullsProfitItem.SetData(
              MainManager.Instance.DynamicBalanceData.SkullsForMegaboss + (worldLevel - 1) * 
              MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement + skullsBonus
            );
            skullsProfitItem.SetPosition(backgroundSprite.GetBounds());
          }
        }
      }
      else
      {
        // A defeated boss gets the ripped background and the "rip" sprite from the UI atlas, with
        // the same scale split and edge clamping as a live boss.
        if(itemIndex < totalIndexes)
        {
          backgroundSprite.SetSprite("rippedBgr");
          backgroundSprite.scale = new Vector3(0.75f, 0.75f, 1f);
          bossSprite.SetSprite(MainManager.Instance.UIAtlas, "rip");
          bossSprite.scale = new Vector3(0.75f, 0.75f, 1f);
          bossNameScroll.gameObject.SetActive(false);

          if(transform.position.x + backgroundSprite.GetBounds().extents.x > 
            MainManager.Instance.GlobalCameraRect.xMax)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMax - backgroundSprite.GetBounds().extents.x,
              transform.position.y,
              transform.position.z
            );
          }
          else if(transform.position.x - backgroundSprite.GetBounds().extents.x <
            MainManager.Instance.GlobalCameraRect.xMin)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMin + backgroundSprite.GetBounds().extents.x,
              transform.position.y,
              transform.position.z
            );
          }
        }
        else
        {
          backgroundSprite.SetSprite("rippedBgr");
          backgroundSprite.scale = new Vector3(1f, 1f, 1f);
          bossSprite.SetSprite(MainManager.Instance.UIAtlas, "rip");
          bossSprite.scale = new Vector3(1f, 1f, 1f);
          bossNameScroll.gameObject.SetActive(true);
          
          bossNameScroll.SetText(MainManager.Instance.GlobalLocalization.GetIndexedEntry(
            LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel)
          );

          if(transform.position.x + bossNameScroll.GetTotalWidth() * 0.5f > 
            MainManager.Instance.GlobalCameraRect.xMax)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMax - bossNameScroll.GetTotalWidth() * 0.5f,
              transform.position.y,
              transform.position.z
            );
          }
          else if(transform.position.x - bossNameScroll.GetTotalWidth() * 0.5f <
            MainManager.Instance.GlobalCameraRect.xMin)
          {
            transform.position = new Vector3(
              MainManager.Instance.GlobalCameraRect.xMin + bossNameScroll.GetTotalWidth() * 0.5f,
              transform.position.y,
              transform.position.z
            );
          }
        }

        // Defeated bosses give no skull reward, so the skull item is hidden in both defeated
        // variants.
        skullsProfitItem.gameObject.SetActive(false);
      }

      // Moves the sprite by the negative of the centre that GetBounds reports, so that the newly
      // set sprite is recentred on the item whatever its scale or frame.
      bossSprite.transform.localPosition = new Vector3(
        -bossSprite.GetBounds().center.x, -bossSprite.GetBounds().center.y, bossSprite.transform.localPosition.z);
    }
    else
    {
      // Unlike the other branches, this one also hides the name scroll and leaves the position
      // unchanged.
      backgroundSprite.gameObject.SetActive(false);
      bossSprite.gameObject.SetActive(false);
      bossNameScroll.gameObject.SetActive(false);
      skullsProfitItem.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Sets if the boss sprite is available.
  /// </summary>
  /// <param name="available">If set to <c>true</c> available.</param>
  public void SetBossSpriteAvailable(bool available)
  {
    // Only switches the boss sprite's visibility; a later SetData call can turn the sprite back
    // on.
    bossSprite.gameObject.SetActive(available);
  }

  /// <summary>
  /// Gets the bounds.
  /// </summary>
  /// <returns>The bounds.</returns>
  public Bounds GetBounds()
  {
    // Returns the background's bounds, so the size follows the scale that SetData last chose, 0.75
    // or 1.
    return backgroundSprite.GetBounds();
  }
}
