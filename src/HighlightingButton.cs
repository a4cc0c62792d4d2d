/*
 * Adds a press glow to a tk2d UI button. On press it borrows a pooled sprite, copies the button
 * sprite's frame, transform and color into it with the additive material, and fades it in. On
 * release it fades the copy out and returns it to the pool. While the copy exists it follows the
 * button's sprite changes. On disable, cleanup runs through MainManager's frame-delayed call.
 */
using DG.Tweening;
using UnityEngine;

public class HighlightingButton : MonoBehaviour
{

    private tk2dUIItem button;

    [SerializeField]
    private tk2dSprite buttonSprite;

    private tk2dSprite additionalButtonSprite;

    private Renderer additionalButtonSpriteRenderer;

    void Awake()
    {
        button = GetComponent<tk2dUIItem>();
        // Falls back to the first tk2dSprite found on this object or its children.
        if (buttonSprite == null)
        {
            buttonSprite = transform.GetComponentInChildren<tk2dSprite>();
        }
        button.OnDown += HandleButtonOnDown;
        button.OnUp += HandleButtonOnUp;
        buttonSprite.SpriteChanged += HandleButtonSpriteChanged;
    }

    private void HandleButtonSpriteChanged(tk2dBaseSprite newSprite)
    {
        // The copy is mirrored by id only when the new sprite comes from UIAtlas, the collection
        // the copy was set up with. The additive material is reapplied if it changed.
        if (newSprite.Collection == MainManager.Instance.UIAtlas && additionalButtonSprite != null)
        {
            additionalButtonSprite.SetSprite(newSprite.spriteId);
            if (additionalButtonSpriteRenderer != null && additionalButtonSpriteRenderer.sharedMaterial != MainManager.Instance.UIAdditiveAtlasMaterial)
            {
                additionalButtonSpriteRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
            }
        }
    }
 
    void HandleButtonOnDown()
    {
        // An existing copy is reused, for example when the button is pressed again during the
        // fade-out. The DOKill below then stops that fade, and the fade-in starts from the current
        // alpha.
        if (additionalButtonSprite == null)
        {
            additionalButtonSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
            additionalButtonSprite.SetSprite(MainManager.Instance.UIAtlas, buttonSprite.spriteId);
            additionalButtonSprite.transform.parent = buttonSprite.transform.parent;
            // The copy is offset 0.01 toward negative z so it stays layered just apart from the
            // button sprite in depth.
            additionalButtonSprite.transform.localPosition = buttonSprite.transform.localPosition - Vector3.forward * 0.01f;
            additionalButtonSprite.transform.localRotation = buttonSprite.transform.localRotation;
            additionalButtonSprite.transform.localScale = buttonSprite.transform.localScale;
            additionalButtonSpriteRenderer = additionalButtonSprite.GetComponent<Renderer>();
            if (additionalButtonSpriteRenderer.sharedMaterial != MainManager.Instance.UIAdditiveAtlasMaterial)
            {
                additionalButtonSpriteRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
            }
            additionalButtonSprite.scale = buttonSprite.scale;
            // The copy starts fully transparent with the button's RGB, so the fade-in only changes
            // alpha.
            additionalButtonSprite.color = new Color(buttonSprite.color.r, buttonSprite.color.g, buttonSprite.color.b, 0f);
        }

        additionalButtonSprite.DOKill();
        // Using the sprite as the tween id lets DOKill on it find this tween. Independent update
        // keeps the fade running while Time.timeScale is 0.
        DOTween.ToAlpha(() => additionalButtonSprite.color, (newColor) => additionalButtonSprite.color = newColor, 1f, 0.25f).SetId(additionalButtonSprite).SetUpdate (UpdateType.Normal, true);
    }

    private void HandleButtonOnUp()
    {
        if (additionalButtonSprite != null)
        {
            additionalButtonSprite.DOKill();
            DOTween.ToAlpha(() => additionalButtonSprite.color, (newColor) => additionalButtonSprite.color = newColor, 0f, 0.25f).SetId(additionalButtonSprite).SetUpdate (UpdateType.Normal, true).OnComplete(() =>
            {
                // Checked again because the delayed cleanup from OnDisable may have returned the
                // sprite already.
                if (additionalButtonSprite != null)
                {
                    MainManager.Instance.Pool.FinishUsingSprite(additionalButtonSprite);
                    additionalButtonSprite = null;
                }
            });
        }
    }

    void OnDisable()
    {

        if (MainManager.Instance != null)
        {
            // The key includes this instance's hash code, so delayed cleanups from different
            // buttons stay separate.
            MainManager.Instance.FrameDelayedCall("hb" + GetHashCode().ToString(), () =>
                {
                    if (additionalButtonSprite != null)
                    {
                        additionalButtonSprite.DOKill();
                        MainManager.Instance.Pool.FinishUsingSprite(additionalButtonSprite);
                        additionalButtonSprite = null;
                    }
                }, MainManager.DelayedCallStopMode.Kill);
        }
    }

}
