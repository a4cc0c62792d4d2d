/*
 * Fits a single sliced wooden panel to a text label, with an optional icon placed left of the
 * text, and reports the panel size in world units.
 */
using UnityEngine;

public class ScrollWithTextWooden : MonoBehaviour
{
    [SerializeField]
    private tk2dSlicedSprite sprite;
    [SerializeField]
    private tk2dSprite icon;
    [SerializeField]
    private tk2dTextMesh scrollText;

    public void SetText(string text)
    {
        scrollText.text = text;
        var bounds = scrollText.GetEstimatedMeshBoundsForString(scrollText.text);
        if (icon == null)
        {
            // Adds 0.25 world units of total padding: text 1.5 wide gives a width of
            // ceil(1.75×100)=175.
            sprite.dimensions = new Vector2(Mathf.CeilToInt((bounds.size.x + 0.25f) * 100), sprite.dimensions.y);
        }
        else
        {
            // The icon goes 0.05 left of the text's left edge, and the panel spans from the icon's
            // left edge to the text's right edge, plus the same padding.
            icon.transform.localPosition = new Vector3(scrollText.transform.localPosition.x - bounds.extents.x - icon.GetBounds().extents.x - 0.05f, icon.transform.localPosition.y, icon.transform.localPosition.z);
            sprite.dimensions = new Vector2(Mathf.CeilToInt((scrollText.transform.localPosition.x + bounds.extents.x - (icon.transform.localPosition.x - icon.GetBounds().extents.x) + 0.25f) * 100), sprite.dimensions.y);
        }
    }

    public void SetAlpha(float alpha)
    {
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
        scrollText.color = new Color(scrollText.color.r, scrollText.color.g, scrollText.color.b, alpha);
        if (icon != null)
            icon.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
    }

    public float GetTotalWidth()
    {
        return sprite.dimensions.x * sprite.scale.x / 100;
    }

    public float GetTotalHeight()
    {
        return sprite.dimensions.y * sprite.scale.y / 100;
    }
}
