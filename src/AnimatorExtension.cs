using System;
using UnityEngine;

// Sits beside an Animator; the last frame of a clip calls AnimationFinished through an animation
// event, which is raised here with the clip's name.
public class AnimatorExtension : MonoBehaviour
{
    public event Action<Animator, string> OnAnimationFinished;

    public void AnimationFinished(string animationName)
    {
        if (OnAnimationFinished != null)
        {
            OnAnimationFinished(GetComponent<Animator>(), animationName);
        }
    }
}
