/*
 * While enabled, an endless DOTween sequence replays the animator's clip from frame 0 at
 * _flashInterval, padded by the clip's length.
 */
using UnityEngine;
using DG.Tweening;

public class FlashingAnimationObject : MonoBehaviour
{

    [SerializeField]
    private tk2dSpriteAnimator _flashAnimator;

    [SerializeField]
    private float _flashInterval;

    void OnEnable()
    {

        // With no current clip, frame 0 is set so the animator shows a defined frame before the
        // first replay.
        if (_flashAnimator.CurrentClip == null)
        {
            _flashAnimator.SetFrame(0);
        }

        var seq = DOTween.Sequence ();
        seq.InsertCallback (_flashInterval, () => {
            _flashAnimator.PlayFromFrame(0);
        });
        seq.AppendInterval (_flashAnimator.ClipTimeSeconds);
        seq.SetLoops (-1);
        // An id built from the hash code lets OnDisable kill only this instance's sequence.
        seq.SetId ("flashingObj" + this.GetHashCode ());
    }

    void OnDisable()
    {
        DOTween.Kill ("flashingObj" + this.GetHashCode (), false);
    }
}
