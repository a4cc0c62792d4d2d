/*
 * Describes the entries queued on the top GUI overlay: a common base holds the kind, an optional
 * tag, an activation callback and whether the overlay should fade its backdrop and call its time
 * state, and three sealed subclasses add per-kind data. The overlay reads Type to cast an entry
 * back to its subclass. A block-screen entry also owns transform state: it records each listed
 * transform's z when the entry activates and writes those values back when it is removed, so
 * SetupAvailableTransforms must run before ResetAvailableTransforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public abstract class TopGuiOverlayQueueParamsBase
{
    /// <summary>
    /// Each value picks a branch in the overlay's activate and remove switches, and it must match
    /// the subclass used, since the overlay casts on it.
    /// </summary>
    public enum Types
    {
        BlockScreen = 0,
        Tutorial,
        Window
    }


    public TopGuiOverlayQueueParamsBase(Types type, string tag, Action onActivateCallback, bool useFadeAndStopTime)
    {
        Type = type;
        Tag = tag;
        OnActivateCallback = onActivateCallback;
        UseFadeAndStopTime = useFadeAndStopTime;
    }


    public Types Type { get; private set; }
    public string Tag { get; private set; }
    public Action OnActivateCallback { get; private set; }
    public bool UseFadeAndStopTime { get; private set; }
}


public sealed class TopGuiOverlayQueueParamsBlockScreen : TopGuiOverlayQueueParamsBase
{
    /// <summary>
    /// Maps each transform to its saved z; stays null when no list is given, which makes both
    /// transform methods do nothing. Values start at 0 and hold real positions only after setup has
    /// run.
    /// </summary>
    Dictionary<Transform, float> _availableTransformsZDictionary;


    /// <summary>
    /// Block-screen entries never use the fade; a transform listed twice makes Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    public TopGuiOverlayQueueParamsBlockScreen(float blockScreenDelay, List<Transform> availableTransforms, Action onActivateCallback, Action onDeactivateCallback = null, string tag = null) : base(Types.BlockScreen, tag, onActivateCallback, false)
    {
        BlockScreenDelay = blockScreenDelay;

        if (availableTransforms != null)
        {
            _availableTransformsZDictionary = new Dictionary<Transform, float>();

            foreach (var tr in availableTransforms)
            {
                _availableTransformsZDictionary.Add(tr, 0.0f);
            }
        }

        OnDeactivateCallback = onDeactivateCallback;
    }


    public float BlockScreenDelay { get; private set; }
    public Action OnDeactivateCallback { get; private set; }


    public void SetupAvailableTransforms(float delayedBlockerZ)
    {
        if (_availableTransformsZDictionary != null)
        {
            // Keys are copied first because writing a value while enumerating Keys would
            // invalidate the enumerator. Each transform then keeps x and y and moves to one less
            // than the blocker's z, e.g. a blocker at z 5 puts it at z 4.
            var keysList = new List<Transform>(_availableTransformsZDictionary.Keys);
            foreach (var key in keysList)
            {
                _availableTransformsZDictionary[key] = key.transform.position.z;
                key.transform.position = new Vector3(key.transform.position.x, key.transform.position.y, delayedBlockerZ - 1.0f);
            }
        }
    }


    public void ResetAvailableTransforms()
    {
        if (_availableTransformsZDictionary != null)
        {
            foreach (var kv in _availableTransformsZDictionary)
            {
                kv.Key.transform.position = new Vector3(kv.Key.transform.position.x, kv.Key.transform.position.y, kv.Value);
            }
        }
    }


    public override string ToString()
    {
        return "BlockScreenParams: delay - " + BlockScreenDelay + ", tag: " + ((Tag != null) ? Tag : "NULL");
    }
}


public sealed class TopGuiOverlayQueueParamsTutorial : TopGuiOverlayQueueParamsBase
{
    public TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TutorialTypes tutorialType, Action onActivateCallback, string tag = null) : base(Types.Tutorial, tag, onActivateCallback, true)
    {
        TutorialType = tutorialType;
    }

    public Constants.Gameplay.TutorialTypes TutorialType { get; private set; }

    public override string ToString()
    {
        return "TutorialParams: type - " + TutorialType + ", tag: " + ((Tag != null) ? Tag : "NULL");
    }
}


public sealed class TopGuiOverlayQueueParamsWindow : TopGuiOverlayQueueParamsBase
{
    public TopGuiOverlayQueueParamsWindow(UIWindowBase window, Action onActivateCallback = null, string tag = null, bool usefadeAndStopTime = true) : base(Types.Window, tag, onActivateCallback, usefadeAndStopTime)
    {
        Window = window;
    }

    public UIWindowBase Window { get; private set; }

    public override string ToString()
    {
        return "WindowParams: type - " + Window.name + ", tag: " + ((Tag != null) ? Tag : "NULL");
    }
}
