/*
 * Lays out a scroll banner around a text label from a left cap, a stretchable sliced middle and a
 * right cap, with an optional icon to the left of the text. SetText measures the text, moves the
 * caps and resizes the middle to fit. SetAlpha and SetChapterBackground restyle the pieces
 * together, and the Get methods report sizes in world units. Sliced-middle dimensions are in
 * hundredths of a world unit, hence the ×100 and /100 conversions.
 */
using UnityEngine;

public class ScrollWithText : MonoBehaviour
{
    [SerializeField]
    private tk2dSprite spriteA;
    [SerializeField]
    private tk2dSprite spriteC;
    [SerializeField]
    private tk2dSlicedSprite spriteB;
    [SerializeField]
    private tk2dSprite icon;
    [SerializeField]
    private tk2dTextMesh scrollText;
    /// <summary>
    /// When set, Start moves the pieces to fixed y offsets for the larger layout; x is left for
    /// SetText to place.
    /// </summary>
    [SerializeField]
    private bool isBig;

    void Start()
    {
        if (isBig)
        {
            spriteA.transform.localPosition = new Vector3(spriteA.transform.localPosition.x, 0.0f, spriteA.transform.localPosition.z);
            spriteB.transform.localPosition = new Vector3(spriteB.transform.localPosition.x, -0.0325f, spriteB.transform.localPosition.z);
            spriteC.transform.localPosition = new Vector3(spriteC.transform.localPosition.x, 0.0f, spriteC.transform.localPosition.z);
            scrollText.transform.localPosition = new Vector3(scrollText.transform.localPosition.x, -0.015f, scrollText.transform.localPosition.z);
        }
    }

    public void SetText(string text)
    {
        scrollText.text = text;
        var bounds = scrollText.GetEstimatedMeshBoundsForString(scrollText.text);
        if (icon == null)
        {
            // Without an icon the text is taken as centred on the origin: e.g. text 1.5 wide puts
            // the left cap and middle at x -0.75, the middle width at 150 and the right cap at
            // 0.75.
            spriteA.transform.localPosition = new Vector3(-bounds.extents.x, spriteA.transform.localPosition.y, spriteA.transform.localPosition.z);
            spriteB.transform.localPosition = new Vector3(-bounds.extents.x, spriteB.transform.localPosition.y, spriteB.transform.localPosition.z);
            spriteB.dimensions = new Vector2(Mathf.CeilToInt(bounds.size.x * 100), spriteB.dimensions.y);
            spriteC.transform.localPosition = new Vector3(bounds.extents.x, spriteC.transform.localPosition.y, spriteC.transform.localPosition.z);
        }
        else
        {
            // The icon sits left of the text with a 0.05 gap; e.g. text at x 0 with extents 0.75
            // and icon extents 0.1 gives icon x -0.9, left edge -1.0, middle width
            // ceil(1.75×100)=175 and right cap at 0.75.
            icon.transform.localPosition = new Vector3(scrollText.transform.localPosition.x - bounds.extents.x - icon.GetBounds().extents.x - 0.05f, icon.transform.localPosition.y, icon.transform.localPosition.z);
            spriteA.transform.localPosition = new Vector3(icon.transform.localPosition.x - icon.GetBounds().extents.x, spriteA.transform.localPosition.y, spriteA.transform.localPosition.z);
            spriteB.transform.localPosition = new Vector3(icon.transform.localPosition.x - icon.GetBounds().extents.x, spriteB.transform.localPosition.y, spriteB.transform.localPosition.z);
            spriteB.dimensions = new Vector2(Mathf.CeilToInt((scrollText.transform.localPosition.x + bounds.extents.x - (icon.transform.localPosition.x - icon.GetBounds().extents.x)) * 100), spriteB.dimensions.y);
            spriteC.transform.localPosition = new Vector3(scrollText.transform.localPosition.x + bounds.extents.x, spriteC.transform.localPosition.y, spriteC.transform.localPosition.z);
        }
    }

    public void SetAlpha(float alpha)
    {
        spriteA.color = new Color(spriteA.color.r, spriteA.color.g, spriteA.color.b, alpha);
        spriteC.color = new Color(spriteC.color.r, spriteC.color.g, spriteC.color.b, alpha);
        spriteB.color = new Color(spriteB.color.r, spriteB.color.g, spriteB.color.b, alpha);
        scrollText.color = new Color(scrollText.color.r, scrollText.color.g, scrollText.color.b, alpha);
        // Uses Unity's object truth test, so a destroyed icon is skipped as well as an unassigned
        // one.
        if (icon)
            icon.color = new Color(spriteB.color.r, spriteB.color.g, spriteB.color.b, alpha);
    }

    public void SetChapterBackground(bool special)
    {
        if (special)
        {
            spriteA.SetSprite("chapterRed_a");
            spriteB.SetSprite("chapterRed_b");
            // Both ends use the same _a frame in either style.
            spriteC.SetSprite("chapterRed_a");
        }
        else
        {
            spriteA.SetSprite("chapter_a");
            spriteB.SetSprite("chapter_b");
            spriteC.SetSprite("chapter_a");
        }
    }

    public float GetMainScrollHeight()
    {
        return spriteB.dimensions.y * spriteB.scale.y / 100;
    }

    public float GetTotalHeight()
    {
        return spriteA.GetBounds().size.y;
    }

    public float GetTotalWidth()
    {
        // Two cap widths plus the middle's width in world units; e.g. caps 0.2 wide and a middle
        // of 150 give 1.9.
        return spriteA.GetBounds().size.x * 2.0f + spriteB.dimensions.x / 100.0f;
    }
}
