/*
 * Gives a transform idle motion. Serialized flags choose among a random drift, occasional full
 * spins, short scale pulses and horizontal punch wiggles, each run by its own coroutine, plus an
 * endless DOTween spin for constant rotation. OnEnable starts the chosen effects. OnDisable stops
 * them and resets the transform values they touched. Move and wiggle both write localPosition.
 * Scale, wiggle and constant rotation all rely on DOTween tweens on the same transform, so killing
 * them ends every tween on it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Simple script to make attached game object to move around random points and/or rotate randomly
/// </summary>
public class RandomlyMovingRotatingObject : MonoBehaviour
{
    [SerializeField]
    private bool _move;

    [SerializeField]
    private float _moveMaxOffset;

    [SerializeField]
    private bool _rotate;

    [SerializeField]
    private bool _scale;

    [SerializeField]
    private bool _constantRotate;

    [SerializeField]
    private bool _wiggle;

    [SerializeField]
    private Transform _wiggleYTransform;

    /// <summary>
    /// The coroutine handles are non-null only for effects OnEnable actually started, which lets
    /// OnDisable stop and reset just those.
    /// </summary>
    private Coroutine _moveCoroutine;
    private Coroutine _rotateCoroutine;
    private Coroutine _scaleCoroutine;
    private Coroutine _wiggleCoroutine;

    private void OnEnable()
    {
        if (this._move)
        {
            this._moveCoroutine = StartCoroutine(this.MoveCoroutine());
        }

        if (this._rotate)
        {
            this._rotateCoroutine = StartCoroutine(this.RotateCoroutine());
        }

        if (this._scale)
        {
            this._scaleCoroutine = StartCoroutine(this.ScaleCoroutine());
        }

        if (this._wiggle)
        {
            this._wiggleCoroutine = StartCoroutine(this.WiggleCoroutine());
        }

        if (this._constantRotate)
        {
            this.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
            // Spins from 0 to -360 degrees in 2 seconds and repeats forever (-1 loops).
            // FastBeyond360 keeps the full turn from collapsing into no rotation.
            this.transform.DOLocalRotate(Vector3.forward * -360.0f, 2.0f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart).SetEase(Ease.InOutCubic);
        }
    }

    private void OnDisable()
    {
        if (this._moveCoroutine != null)
        {
            StopCoroutine(this._moveCoroutine);
            this._moveCoroutine = null;
            // The position is re-randomized within ±_moveMaxOffset instead of being restored.
            // MoveCoroutine does the same on its next start.
            this.transform.localPosition = new Vector3(Random.Range(-this._moveMaxOffset, this._moveMaxOffset), Random.Range(-this._moveMaxOffset, this._moveMaxOffset), this.transform.localPosition.z);
        }

        if (this._rotateCoroutine != null)
        {
            StopCoroutine(this._rotateCoroutine);
            this._rotateCoroutine = null;
            this.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
        }

        if (this._scaleCoroutine != null)
        {
            // DOKill(false) stops the tweens without completing them, so a half-played pulse is
            // cut and the scale is then forced back to 1.
            this.transform.DOKill(false);
            StopCoroutine(this._scaleCoroutine);
            this._scaleCoroutine = null;
            this.transform.localScale = new Vector3(1.0f, 1.0f, this.transform.localScale.z);
        }

        if (this._wiggleCoroutine != null)
        {
            this.transform.DOKill(false);
            StopCoroutine(this._wiggleCoroutine);
            this._wiggleCoroutine = null;
            // This reset runs after the move reset, so with both flags set the object ends at zero
            // rather than at the random spot.
            this.transform.localPosition = Vector3.zero;
        }

        if (this._constantRotate)
        {
            this.transform.DOKill(false);
        }
    }

    private IEnumerator MoveCoroutine()
    {
        this.transform.localPosition = new Vector3(Random.Range(-this._moveMaxOffset, this._moveMaxOffset), Random.Range(-this._moveMaxOffset, this._moveMaxOffset), this.transform.localPosition.z);

        while (true)
        {
            // Each axis multiplies a cosine or sine of its own random angle by its own random
            // value in ±_moveMaxOffset. The target therefore falls inside a square of that
            // half-size, with z unchanged.
            Vector3 targetLocalPosition = new Vector3(Mathf.Cos(Random.Range(0.0f, Mathf.PI * 2)) * Random.Range(-this._moveMaxOffset, this._moveMaxOffset), -Mathf.Sin(Random.Range(0.0f, Mathf.PI * 2)) * Random.Range(-this._moveMaxOffset, this._moveMaxOffset), this.transform.localPosition.z);

            while (Vector3.Distance(this.transform.localPosition, targetLocalPosition) > 0.1f)
            {
                // Each frame covers about 0.66·dt of the remaining gap, which gives an ease-out
                // glide. At 60 fps that is about 1.1% per frame, and the loop ends within 0.1
                // units. With a zero offset the target equals the position and this loop is
                // skipped.
                this.transform.localPosition = Vector3.Lerp(this.transform.localPosition, targetLocalPosition, Time.smoothDeltaTime * 0.66f);
                yield return null;
            }

            yield return null;
        }
    }

    private IEnumerator RotateCoroutine()
    {
        this.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);

        while (true)
        {
            // The direction is a coin flip. The counter then eases toward ±360 by 3·dt of the gap
            // per frame, which at 60 fps is about 18 degrees on the first frame, and stops within
            // 3 degrees of the target.
            float targetRotation = Random.Range(0.0f, 1.0f) <= 0.5f ? -360 : 360;
            float targetCounter = 0;

            while (Mathf.Abs(targetRotation - targetCounter) > 3.0f)
            {
                targetCounter = Mathf.Lerp(targetCounter, targetRotation, Time.smoothDeltaTime * 3.0f);
                this.transform.localRotation = Quaternion.AngleAxis(targetCounter, Vector3.forward);
                yield return null;
            }

            // This snaps to 0, which looks like 360 apart from the up to 3 degrees left over. The
            // spin then pauses for 1–3 seconds.
            this.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
            yield return new WaitForSeconds(Random.Range(1.0f, 3.0f));
        }
    }

    private IEnumerator ScaleCoroutine()
    {
        this.transform.localScale = new Vector3(1.0f, 1.0f, this.transform.localScale.z);

        while (true)
        {
            yield return new WaitForSeconds(Random.Range(1.5f, 2.5f));
            // The transform scales to 1.1 in 0.1 s, and 4 yoyo loops go up, down, up, down, ending
            // back at its starting scale after 0.4 s. WaitForCompletion holds the coroutine until
            // the pulse finishes.
            yield return this.transform.DOScale(new Vector3(1.10f, 1.10f, this.transform.localScale.z), 0.1f).SetLoops(4, LoopType.Yoyo).WaitForCompletion();
        }
    }

    private IEnumerator WiggleCoroutine()
    {
        this.transform.localScale = new Vector3(1.0f, 1.0f, this.transform.localScale.z);

        while (true)
        {
            yield return new WaitForSeconds(Random.Range(3.0f, 5.0f));
            // A ±0.2 x punch lasting 0.5 s. It is not awaited, but the next 3–5 s wait is longer
            // than the punch, so punches do not overlap.
            this.transform.DOPunchPosition(new Vector3(Random.value <= 0.5f ? -0.20f : 0.20f, 0.0f), 0.5f, 10, 1.0f).SetEase(Ease.OutQuad);

            if (this._wiggleYTransform != null)
            {
                // The optional second transform gets a ±0.1 vertical punch after a 0.01–0.05 s
                // delay, so the two motions start slightly apart.
                yield return new WaitForSeconds(Random.Range(0.01f, 0.05f));
                this._wiggleYTransform.DOPunchPosition(new Vector3(0.0f, Random.value <= 0.5f ? -0.1f : 0.1f), 0.5f, 10, 1.0f).SetEase(Ease.InQuad);
            }
        }
    }
}
