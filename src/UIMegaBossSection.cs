/*
 * Shows a horizontally scrolling enemy gallery with the current enemy's name and description.
 * SetData looks the enemy up by tag in MainManager's data and tints one gallery sprite white if
 * encountered, near-black if not. A scroll-bar index change shows or hides the next and previous
 * buttons at the ends and raises OnEnemySelected with the new index. A scroll shrinks each item by
 * its distance from world x = 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMegaBossSection : MonoBehaviour
{
    [SerializeField] private tk2dUIItem closeButton;
    [SerializeField] private tk2dSprite closeButtonSprite;
    [SerializeField] private BoxCollider tapBlocker;
    [SerializeField] private tk2dSprite background;
    [SerializeField] private tk2dSprite galleryBackground;
    [SerializeField] private ScrollWithText galleryTitleScroll;
    [SerializeField] private tk2dTextMesh galleryCurrentNameText;
    [SerializeField] private tk2dTextMesh galleryCurrentDescriptionText;
    [SerializeField] private UIHorizontalScrollBar galleryScrollBar;
    [SerializeField] private tk2dUIItem galleryNextButton;
    [SerializeField] private tk2dUIItem galleryPrevButton;
    [SerializeField] private List<Transform> galleryItems;
    [SerializeField] private List<tk2dSprite> gallerySprites;
    [SerializeField] private tk2dTextMesh killMegaBossText;
    [SerializeField] private ScrollWithText megaBossNameScroll;

    public event System.Action<int> OnEnemySelected;

    private void DispatchOnGalleryItemSelected(int index)
    {
        // The event is null when nothing has subscribed, so invoking without this check would
        // throw.
        if(OnEnemySelected != null)
        {
            OnEnemySelected(index);
        }
    }
    
    public tk2dUIItem CloseButton { get { return closeButton; } }

    public void Init()
    {
    }

    public void PostInit(int megaBossLevel)
    {
    }

    public void SetData(string enemyTag, Dictionary<string, bool> enemiesEncounteredDictionary, int selectedIndex)
    {
        // The indexer throws KeyNotFoundException if the tag is absent; the lookup at the
        // encountered check behaves the same way.
        EnemyData enemyData = MainManager.Instance.EnemyDataDictionary[enemyTag];
        galleryCurrentNameText.text = enemyData.Name;
        galleryCurrentDescriptionText.text = "#desc: sprite is - " + enemyData.SpriteID;
        
        if(enemiesEncounteredDictionary[enemyData.Tag])
        {
            // selectedIndex must be a valid index into gallerySprites.
            gallerySprites[selectedIndex].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        else
        {
            gallerySprites[selectedIndex].color = new Color(0.1f, 0.1f, 0.1f, 1.0f);
        }
    }

    private void HandleGalleryScrollBarOnIndexChanged()
    {
        // With 5 items, next is shown for indices 0 to 3 and hidden at 4; previous is hidden only
        // at 0.
        galleryNextButton.gameObject.SetActive(galleryScrollBar.CurrentIndex < galleryItems.Count - 1);
        galleryPrevButton.gameObject.SetActive(galleryScrollBar.CurrentIndex > 0);
        DispatchOnGalleryItemSelected(galleryScrollBar.CurrentIndex);
    }

    private void HandleGalleryScrollBarOnScroll()
    {
        foreach(var galleryItem in galleryItems)
        {
            if(galleryItem.position.x >= -0.5f && galleryItem.position.x <= 0.5f)
            {
                galleryItem.localScale = new Vector3(1.0f, 1.0f, galleryItem.localScale.z);
            }
            else
            {
                // World x beyond ±0.5 shrinks by 0.125 per unit, so x = 2.5 gives 0.75 and x =
                // -8.5 clamps to 0; z scale is kept.
                var scale = Mathf.Clamp(1.0f - (Mathf.Abs(galleryItem.position.x) - 0.5f) * 0.125f, 0.0f, 1.0f);
                galleryItem.localScale = new Vector3(scale, scale, galleryItem.localScale.z);
            }
        }
    }
    
    public void SetGalleryIndexImmediately(int index)
    {
        galleryScrollBar.SetIndex(index, true);
    }
}
