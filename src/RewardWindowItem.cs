/*
 * Drives one entry of a reward display that shows a currency amount, an unlockable or an
 * ingredient. A caller picks one of the three setters. Each one records the kind in Type, stores
 * its value in the matching data property and nulls the other two. It also sets the sprite and
 * caption and rolls fresh random animation parameters, which Update uses every frame to spin the
 * flare and bob the container.
 */
using UnityEngine;
using Constants;

public class RewardWindowItem : MonoBehaviour
{
    public enum Types
    {
        Currency,
        Unlockable,
        Ingredient,
    }

    public Types Type { get; private set; }
    public Container2<Gameplay.CurrencyTypes, ScottGarland.BigInteger> CurrencyData { get; private set; }
    public Gameplay.UnlockableTypes? UnlockableData { get; private set; }
    public Gameplay.IngredientTypes? IngredientData { get; private set; }
    public Vector3 TargetPosition { get; set; }

    [SerializeField]
    private Transform _container;
    [SerializeField]
    private tk2dSprite _sprite;
    [SerializeField]
    private tk2dTextMesh _text;
    [SerializeField]
    private tk2dSprite _flare;

    /// <summary>
    /// Degrees per second for the flare, rolled between -40 and -20, so it always turns the same
    /// way at a varying speed.
    /// </summary>
    private float _flareRotationSpeed;
    /// <summary>
    /// Phase offset between 0 and 10 seconds added to the clock in Update, so items set up together
    /// don't bob in step.
    /// </summary>
    private float _translationBase;

    public void SetCurrency(Gameplay.CurrencyTypes type, ScottGarland.BigInteger amount)
    {
        Type = Types.Currency;
        CurrencyData = new Container2<Gameplay.CurrencyTypes, ScottGarland.BigInteger>(type, amount);
        // Only the three listed currencies change sprite and colour; any other value keeps both
        // from the previous setup, while the caption and data are still updated.
        switch (type)
        {
            case Gameplay.CurrencyTypes.Coins:
                // The sprite is optional on the currency path only; the other setters use it
                // without a check.
                if (_sprite != null)
                {
                    _sprite.SetSprite(MainManager.Instance.UIAtlas, "coin");
                }
                // Coins get a yellow caption given as 0–255 channel values scaled to 0–1; diamonds
                // and skulls get white.
                _text.color = new Color(248.0f / 255.0f, 226.0f / 255.0f, 68.0f / 255.0f);
                break;

            case Gameplay.CurrencyTypes.Diamonds:
                if (_sprite != null)
                {
                    _sprite.SetSprite(MainManager.Instance.UIAtlas, "diamonds");
                }
                _text.color = new Color(1.0f, 1.0f, 1.0f);
                break;

            case Gameplay.CurrencyTypes.Skulls:
                if (_sprite != null)
                {
                    _sprite.SetSprite(MainManager.Instance.UIAtlas, "skulls");
                }
                _text.color = new Color(1.0f, 1.0f, 1.0f);
                break;
        }
        _text.text = MainManager.Instance.WrapBigInteger(amount);

        UnlockableData = null;
        IngredientData = null;

        _flareRotationSpeed = Random.Range(-40.0f, -20.0f);
        _translationBase = Random.Range(0.0f, 10.0f);
    }

    public void SetIngredient(Gameplay.IngredientTypes? type)
    {
        Type = Types.Ingredient;
        IngredientData = type;
        // With a null ingredient, the sprite and caption keep whatever the item showed before;
        // only Type and the data fields change.
        if (IngredientData.HasValue)
        {
            // One-argument SetSprite, so the name is looked up in the sprite's current collection
            // rather than in a named atlas.
            _sprite.SetSprite(Gameplay.GetIngredientSpriteName(IngredientData.Value));
            // The localization key is the prefix plus the enum's name, since concatenating the
            // nullable enum uses its ToString.
            _text.text = MainManager.Instance.GlobalLocalization.GetStringEntry("Ingredient" + type);
        }

        UnlockableData = null;
        CurrencyData = null;

        _flareRotationSpeed = Random.Range(-40.0f, -20.0f);
        _translationBase = Random.Range(0.0f, 10.0f);
    }

    public void SetUnlockable(Gameplay.UnlockableTypes? type)
    {
        Type = Types.Unlockable;
        UnlockableData = type;
        if (UnlockableData.HasValue)
        {
            // Ability unlockables take sprites from the gameplay atlas and the two room sections
            // from the UI atlas; an unmatched value keeps the old sprite.
            switch (UnlockableData)
            {
                case Gameplay.UnlockableTypes.Spear:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_01");
                    break;
                case Gameplay.UnlockableTypes.Lightning:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_02");
                    break;
                case Gameplay.UnlockableTypes.Cannon:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_04");
                    break;
                case Gameplay.UnlockableTypes.EquipmentSection:
                    _sprite.SetSprite(MainManager.Instance.UIAtlas, "wearRoom");
                    break;
                case Gameplay.UnlockableTypes.Snowball:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_03");
                    break;
                case Gameplay.UnlockableTypes.PotionsSection:
                    _sprite.SetSprite(MainManager.Instance.UIAtlas, "potionsRoomBtn");
                    break;
                case Gameplay.UnlockableTypes.RapidSlash:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_09");
                    break;
                case Gameplay.UnlockableTypes.Poison:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_06");
                    break;
                case Gameplay.UnlockableTypes.Bow:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_05");
                    break;
                case Gameplay.UnlockableTypes.Fire:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_07");
                    break;
                case Gameplay.UnlockableTypes.Freeze:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_08");
                    break;
                case Gameplay.UnlockableTypes.Horse:
                    _sprite.SetSprite(MainManager.Instance.GameplayAtlas, "horse_mini");
                    break;
            }
            // Shifts the sprite by the negative of its bounds centre so the image is centred on
            // its parent whatever the frame's pivot; e.g. bounds centred at (0.1, 0.3) move it to
            // (-0.1, -0.3), keeping z.
            _sprite.transform.localPosition = new Vector3(-_sprite.GetBounds().center.x, -_sprite.GetBounds().center.y, _sprite.transform.localPosition.z);
            // Picks the caption template: helper for Horse, room for the two sections, ability for
            // every other value, each filled with the localized unlockable name.
            switch (UnlockableData)
            {
                case Gameplay.UnlockableTypes.Horse:
                    _text.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NewHelperX, new[] { MainManager.Instance.GlobalLocalization.GetStringEntry("Unlockable" + UnlockableData) });
                    break;

                case Gameplay.UnlockableTypes.EquipmentSection:
                case Gameplay.UnlockableTypes.PotionsSection:
                    _text.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NewRoomX, new[] { MainManager.Instance.GlobalLocalization.GetStringEntry("Unlockable" + UnlockableData) });
                    break;

                default:
                    _text.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NewAbilityX, new[] { MainManager.Instance.GlobalLocalization.GetStringEntry("Unlockable" + UnlockableData) });
                    break;
            }
        }

        IngredientData = null;
        CurrencyData = null;

        _flareRotationSpeed = Random.Range(-40.0f, -20.0f);
        _translationBase = Random.Range(0.0f, 10.0f);
    }

    private void Update()
    {
        // Unscaled time keeps the flare spinning and the item bobbing even while Time.timeScale is
        // zero.
        _flare.transform.Rotate(Vector3.forward * _flareRotationSpeed * Time.unscaledDeltaTime);
        // Only y is driven: it swings between -0.2 and 0.2 with a period of 4π (about 12.6)
        // seconds, shifted by the random phase; x and z are kept.
        _container.localPosition = new Vector3(_container.localPosition.x, Mathf.Sin((Time.unscaledTime + _translationBase) * 0.5f) * 0.2f, _container.localPosition.z);
    }
}
