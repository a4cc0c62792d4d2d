/*
 * Base for overlay windows: Init centres the window and collapses its container to zero scale, and
 * ShowContainer and HideContainer tween that scale to 1 or 0 over WINDOW_SHOW_TIME regardless of
 * Time.timeScale. Each first kills a running scale tween, so an interrupted hide never fires its
 * callback.
 */
using System;
using UnityEngine;
using DG.Tweening;


public abstract class UIWindowBase : MonoBehaviour
{
    #region Members

    /// <summary>
    /// Also the duration of the overlay's backdrop fade.
    /// </summary>
    public const float WINDOW_SHOW_TIME = 0.125f;

    [SerializeField]
    protected Transform _container;

    #endregion


    #region Public functions

    public virtual void Init(float containerLocalPositionY = 0f)
    {
        transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);

        _container.localPosition = new Vector3(0.0f, containerLocalPositionY, _container.localPosition.z);

        _container.localScale = new Vector3(0.0f, 0.0f, 1.0f);
    }

    public virtual void ShowContainer()
    {
        _container.DOKill();
        _container.DOScale(new Vector3(1.0f, 1.0f, 1.0f), WINDOW_SHOW_TIME).SetUpdate(true);
    }
    public virtual void HideContainer(Action callback)
    {
        _container.DOKill();
        var tweener = _container.DOScale(new Vector3(0.0f, 0.0f, 1.0f), WINDOW_SHOW_TIME).SetUpdate(true);

        if (callback != null)
        {
            tweener.OnComplete(() => {callback();});
        }
    }
    #endregion
}
