/*
 * Horizontal bar built from two sliced sprites. SetDimensions sizes the background, pins the
 * fill's x to the left half-width and re-applies the value. The fill width is then the full width
 * times the value, and the fill is hidden when too narrow to fit its borders. SetMode only tints
 * the fill.
 */
using UnityEngine;

public class CustomProgressBar : MonoBehaviour
{
    public enum Modes
    {
        Null,
        Default,
        Reverse
    }
    
    [SerializeField]
    private tk2dSlicedSprite _backgroundSprite;

    [SerializeField]
    private tk2dSlicedSprite _fillSprite;

    private float _value;

    private Vector2 _dimensions;

    /// <summary>
    /// Starts as Null, the enum's default, so the first SetMode with Default or Reverse always
    /// applies a tint; Null itself changes no color.
    /// </summary>
    private Modes _mode;

    public void SetMode(Modes newMode)
    {
        if (_mode != newMode)
        {
            _mode = newMode;

            switch (_mode)
            {
                case Modes.Default:
                    _fillSprite.color = new Color(1f, 1f, 1f, 1f);
                    break;

                case Modes.Reverse:
                    _fillSprite.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    break;
            }
        }
    }

    public void SetDimensions(Vector2 newDimensions)
    {
        _dimensions = newDimensions;
        _backgroundSprite.dimensions = _dimensions;

        // Places the fill at minus half the width divided by 100; for example a width of 200 gives
        // x = -1.
        _fillSprite.transform.localPosition = new Vector3(- _dimensions.x * 0.5f / 100f, _fillSprite.transform.localPosition.y, _fillSprite.transform.localPosition.z);

        //update fill value to account for new dimensions
        SetValue(_value, true);
    }

    public void SetValue(float newValue)
    {
        SetValue(newValue, false);
    }

    private void SetValue(float newValue, bool forceSet)
    {
        float safeNewValue = Mathf.Clamp(newValue, 0f, 1f);

        // Changes smaller than 0.001, as judged by Utils.CompareFloatApprox, are ignored unless
        // forced; SetDimensions forces the update because the fill width depends on the dimensions
        // as well.
        if(forceSet || (Utils.CompareFloatApprox(_value, safeNewValue, 0.001f) != 0))
        {
            _value = safeNewValue;

            // The fill is visible only when its width would cover its left and right borders,
            // scaled by the sprite's bound width times 100.
            bool isVisible = _dimensions.x * _value >= (_fillSprite.borderLeft + _fillSprite.borderRight) * _fillSprite.GetBounds().size.x  * 100;

            if (! _fillSprite.gameObject.activeSelf && isVisible)
            {
                _fillSprite.gameObject.SetActive(true);
            }
            else if(_fillSprite.gameObject.activeSelf && !isVisible)
            {
                _fillSprite.gameObject.SetActive(false);
            }

            if (isVisible)
            {
                // Resized only while visible; a hidden fill keeps its last size until it shows
                // again.
                _fillSprite.dimensions = new Vector2(_dimensions.x * _value, _dimensions.y);
            }   
        }
    }

    public float GetWidth()
    {
        // Width scaled by the background's x scale and divided by 100; for example 200 at scale 1
        // gives 2.
        return _dimensions.x * _backgroundSprite.scale.x / 100f;
    }

    public float GetHeight()
    {
        return _dimensions.y * _backgroundSprite.scale.y / 100f;
    }
}
