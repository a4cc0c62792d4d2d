using UnityEngine;

// A pooled animated effect (the skull spikes): plays a clip of its Animator from the start.
public class AnimatorWrapper : MonoBehaviour
{
    public void PlayAnimation(string animationName)
    {
        Animator animator = GetComponent<Animator>();
        animator.speed = 1f;
        animator.Play(animationName, 0, 0f);
    }
}
