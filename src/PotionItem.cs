using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Class that represents a item of a potion selection list.
/// </summary>
public class PotionItem : MonoBehaviour
{
  #region Events
  [SerializeField]
  tk2dSprite backgroundSprite;
  [SerializeField]
  tk2dSprite iconSprite;
  [SerializeField]
  tk2dTextMesh nameText;
  [SerializeField]
  tk2dTextMesh descriptionText;
  [SerializeField]
  List<tk2dSprite> ingredientSpritesList;
  [SerializeField]
  tk2dUIItem recipeButton;

  /// <summary>
  /// Gets the type of the associated.
  /// </summary>
  public Constants.Gameplay.PotionTypes AssociatedType { get; private set; }

  /// <summary>
  /// Occurs when the potion recipe is selected.
  /// </summary>
  public event Action<PotionItem> OnPotionRecipeSelected;

  /// <summary>
  /// Dispatchs the event.
  /// </summary>
  void DispatchOnPotionRecipeSelected()
  {
    Action<PotionItem> handler = OnPotionRecipeSelected;
    if (handler != null)
    {
      // Passes itself so the listener can read AssociatedType and set IsSelected.
      handler(this);
    }
  }
  #endregion

  private bool isSelected;
  /// <summary>
  /// Gets or sets a value indicating whether this <see cref="PotionItem"/> is selected.
  /// </summary>
  public bool IsSelected
  {
    get
    {
      return isSelected;
    }
    set
    {
      isSelected = value;

      // Changing selection only swaps the background; it never raises OnPotionRecipeSelected.
      backgroundSprite.SetSprite(isSelected ? "potionSlotSelectedBgr" : "potionSlotBgr");
    }
  }

  /// <summary>
  /// Inits this instance.
  /// </summary>
  public void Init(Constants.Gameplay.PotionTypes type)
  {
    AssociatedType = type;
    IsSelected = false;
    // The icon name comes from the enum's integer value padded to two digits, for example 3 →
    // "potion_03".
    iconSprite.SetSprite(MainManager.Instance.UIAtlas, "potion_" + ((int)type).ToString("00"));
    nameText.text = MainManager.Instance.PotionsDataDictionary[type].NameData.GetName();
    descriptionText.text = MainManager.Instance.PotionsDataDictionary[type].NameData.GetDescription();
    int iterator = 0;

    // ingredientSpritesList must have at least as many entries as the recipe, or indexing throws
    // ArgumentOutOfRangeException. Extra sprites keep whatever sprite they had.
    foreach(Constants.Gameplay.IngredientTypes ingredientType in
      MainManager.Instance.PotionsDataDictionary[type].NeededIngredientsList)
    {
      ingredientSpritesList[iterator].SetSprite(Constants.Gameplay.GetIngredientSpriteName(ingredientType));

      iterator++;
    }

    // Each Init adds another handler, so repeated Init calls raise the event several times per
    // click.
    recipeButton.OnClick += DispatchOnPotionRecipeSelected;
  }

  /// <summary>
  /// Gets the bounds.
  /// </summary>
  /// <returns>The bounds.</returns>
  public Bounds GetBounds()
  {
    return backgroundSprite.GetBounds();
  }

  /// <summary>
  /// Gets the icon.
  /// </summary>
  /// <returns>The icon.</returns>
  public tk2dSprite GetIcon()
  {
    return iconSprite;
  }

  [SerializeField]
  tk2dSprite newIcon;

  private bool wasUsed;
  /// <summary>
  /// Gets or sets a value indicating whether this <see cref="PotionItem"/> was used.
  /// </summary>
  public bool WasUsed
  {
    get
    {
      return wasUsed;
    }
    set
    {
      wasUsed = value;

      // The "new" marker stays until the potion is used. Init leaves it alone, so only this setter
      // changes it.
      newIcon.gameObject.SetActive(!wasUsed);
    }
  }
}
