/*
 * Sweeps a flash sprite across the span between two masks in an endless loop, drawn with the
 * additive UI material. For round objects, the sprite's height also shrinks toward the ends of the
 * sweep.
 */
using UnityEngine;
using DG.Tweening;

public class FlashingObject : MonoBehaviour
{

    [SerializeField]
    private tk2dSprite _flashSprite;

    [SerializeField]
    private tk2dUIMask _leftMask, _rightMask;

    [SerializeField]
    private bool _roundObject;

    [SerializeField]
    private float _flashInterval;

    private float _xDistance; 

    void Start()
    {
        var renderer = _flashSprite.GetComponent<Renderer>();
        // The material is replaced only when the names differ, which avoids reassigning an already
        // correct shared material.
        if (renderer.sharedMaterial.name != MainManager.Instance.UIAdditiveAtlasMaterial.name)
        {
            renderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
        }
    }

    void OnEnable()
    {
        // The travel span is the gap between the masks plus the sprite's width, so the sprite
        // starts and ends just past them. For example, masks at -2 and 2 with a sprite 1 wide give
        // 5, a sweep from -2.5 to 2.5.
        _xDistance = Mathf.Abs(_rightMask.transform.localPosition.x - _leftMask.transform.localPosition.x) + _flashSprite.GetBounds().size.x;

        _flashSprite.transform.localPosition = new Vector3(-_xDistance * 0.5f, _flashSprite.transform.localPosition.y, _flashSprite.transform.localPosition.z);
        _flashSprite.transform.localScale = new Vector3(1f, 1f, _flashSprite.transform.localPosition.z);

        var seq = DOTween.Sequence ();
        // Each loop waits _flashInterval, then moves over 1.5 s. The default restart loop snaps
        // back to the start x every pass.
        seq.Insert (_flashInterval, _flashSprite.transform.DOLocalMoveX (_xDistance * 0.5f, 1.5f).SetEase (Ease.InOutQuad));
        seq.SetLoops (-1);
        seq.SetId ("flashingObj" + this.GetHashCode ());
    }

    void OnDisable()
    {
        DOTween.Kill ("flashingObj" + this.GetHashCode (), false);
    }

    void Update()
    {

        if (_roundObject)
        {
            // y scale is 1 minus |x| over half the span, clamped to 0–1: 1 at the center and 0 at
            // the ends. For example, x = 1.25 with half-span 2.5 gives 0.5.
            _flashSprite.transform.localScale = new Vector3(_flashSprite.transform.localScale.x, Mathf.Clamp(1.0f - Mathf.Abs(_flashSprite.transform.localPosition.x / (_xDistance * 0.5f)), 0f, 1f), _flashSprite.transform.localScale.z);
        }
    }

}
