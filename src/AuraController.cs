using DG.Tweening;
using UnityEngine;

// A glow behind a button: while the object is active its sprite pulses in size and alpha.
public class AuraController : MonoBehaviour
{
    private void OnEnable()
    {
        tk2dSprite sprite = GetComponent<tk2dSprite>();
        transform.localScale = new Vector3(0.9f, 0.9f, transform.localScale.z);
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
        // Yoyo loops grow and fade the glow, then bring it back, until OnDisable kills them.
        transform.DOScale(new Vector3(1.1f, 1.1f, transform.localScale.z), 0.75f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetId(this);
        DOTween.ToAlpha(() => sprite.color, newColor => sprite.color = newColor, 0.5f, 0.75f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetId(this);
    }

    private void OnDisable()
    {
        DOTween.Kill(this);
    }
}
