/*
 * Raises OnGameObjectStateChanged through overridable hooks before gameObject.SetActive applies
 * the new state.
 */
using UnityEngine;

public class MonoBehaviourExtended : MonoBehaviour
{
    public event System.Action<bool> OnGameObjectStateChanged;

    public void SetGameObjectActive(bool active)
    {
        if (active)
        {
            OnGameObjectActivate();
        }
        else
        {
            OnGameObjectDeactivate();
        }

        // Runs after the hooks, so handlers still see the previous active state.
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Overrides that skip the base call stop the event firing.
    /// </summary>
    protected virtual void OnGameObjectActivate()
    {
        if (OnGameObjectStateChanged != null)
        {
            OnGameObjectStateChanged(true);
        }
    }

    protected virtual void OnGameObjectDeactivate()
    {
        if (OnGameObjectStateChanged != null)
        {
            OnGameObjectStateChanged(false);
        }
    }
}
