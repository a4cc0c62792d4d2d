// 2D Toolkit sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimationClip): plain stand-in; no clip library is set here (scenes and prefabs are not written), so there is no clip and nothing plays.
using UnityEngine;

public class tk2dSpriteAnimationClip
{
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip CurrentClip { get { return null; } }
	public float ClipTimeSeconds { get { return 0f; } }

	public void SetFrame(int frame)
	{
	}

	public void PlayFromFrame(int frame)
	{
	}

	public virtual void LateUpdate()
	{
		UpdateAnimation(Time.deltaTime);
	}

	public void UpdateAnimation(float deltaTime)
	{
	}
}
