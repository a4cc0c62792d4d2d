using UnityEngine;

/// <summary>
/// Class that represents a button that implements IngredientButton view.
/// </summary>
public class IngredientButton : MonoBehaviour
{
  [SerializeField]
  tk2dUIItem mainButton;
  [SerializeField]
  BoxCollider boxCollider;
  [SerializeField]
  tk2dSprite iconSprite;
  [SerializeField]
  tk2dTextMesh countText;
  [SerializeField]
  tk2dSprite selectedFlare;

  private bool isSelected;
  /// <summary>
  /// Gets or sets a value indicating whether this <see cref="IngredientButton"/> is selected.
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
      // The flare's visibility always follows selection, and Update spins the flare only while it
      // is active.
      selectedFlare.gameObject.SetActive(isSelected);
    }
  }

  /// <summary>
  /// Gets the type of the associated.
  /// </summary>
  public Constants.Gameplay.IngredientTypes AssociatedType
  {
    get
    {
      return associatedType;
    }
  }
  [SerializeField]
  Constants.Gameplay.IngredientTypes associatedType;

  /// <summary>
  /// Handler of OnMainButtonClicked event.
  /// </summary>
  public delegate void OnMainButtonClickedHandler(
    Constants.Gameplay.IngredientTypes type, tk2dSprite ingredientIcon, bool isSelected);
  /// <summary>
  /// Occurs when on main button clicked.
  /// </summary>
  public event OnMainButtonClickedHandler OnMainButtonClicked;

  /// <summary>
  /// Dispatchs OnMainButtonClicked event.
  /// </summary>
  void DispatchOnMainButtonClicked()
  {
    OnMainButtonClickedHandler handler = OnMainButtonClicked;
    if (handler != null)
    {
      // Sends the selection state as it was at the click. The button never toggles its own
      // selection.
      handler(associatedType, iconSprite, IsSelected);
    }
  }

  /// <summary>
  /// Inits this instance.
  /// </summary>
  public void Init()
  {
    // Each Init adds another subscription, so repeated Init calls make one click fire several
    // times.
    mainButton.OnClick += HandleMainButtonOnClick;

    iconSprite.SetSprite(Constants.Gameplay.GetIngredientSpriteName(associatedType));
    // Set through the property so the flare is hidden too.
    IsSelected = false;
  }

  /// <summary>
  /// Raises the update event.
  /// </summary>
  void Update()
  {
    if (selectedFlare.isActiveAndEnabled)
    {
      // Unscaled time keeps the flare turning at 30 degrees per second even when Time.timeScale is
      // 0.
      selectedFlare.transform.Rotate(Vector3.forward, -30f * Time.unscaledDeltaTime);
    }
  }

  /// <summary>
  /// Sets the data.
  /// </summary>
  /// <param name="available">If set to <c>true</c> available.</param>
  /// <param name="count">Count.</param>
  public void SetData(bool available, int count = 0)
  {
    countText.text = count.ToString();

    //set the visualization for the available status
    if (available && count > 0)
    {
      iconSprite.color = new Color(
        iconSprite.color.r, iconSprite.color.g, iconSprite.color.b, 1f);
      countText.color = new Color(
        countText.color.r, countText.color.g, countText.color.b, 1f);
      selectedFlare.color = new Color(1, 1, 1);
    }
    else
    {
      iconSprite.color = new Color(
        iconSprite.color.r, iconSprite.color.g, iconSprite.color.b, .5f);
      countText.color = new Color(
        countText.color.r, countText.color.g, countText.color.b, .5f);
      // A red flare marks an unavailable ingredient. The flare keeps alpha 1 in both states.
      selectedFlare.color = new Color(1, 0, 0);
    }
  }

  /// <summary>
  /// Handles the main button on click.
  /// </summary>
  void HandleMainButtonOnClick()
  {
    DispatchOnMainButtonClicked();
  }

  /// <summary>
  /// Gets the bounds.
  /// </summary>
  /// <returns>The bounds.</returns>
  public Bounds GetBounds()
  {
    return boxCollider.bounds;
  }

  /// <summary>
  /// Gets the position of the icon.
  /// </summary>
  /// <returns>The icon position.</returns>
  public Vector3 GetIconPosition()
  {
    return iconSprite.transform.position;
  }
}
