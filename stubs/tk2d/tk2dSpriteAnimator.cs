// 2D Toolkit sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimation, clips and frames): plain stand-in stepping frames on the sprite beside it.
using System;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }

	public string name;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30f;
	public WrapMode wrapMode;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	private tk2dSpriteAnimationClip currentClip;
	private float clipTime;
	private bool playing;

	public tk2dSpriteAnimation Library;
	public int DefaultClipId;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }
	public float ClipTimeSeconds { get { return currentClip == null ? 0f : currentClip.frames.Length / currentClip.fps; } }

	// With no clip yet, the library's default clip is taken.
	public void SetFrame(int frame)
	{
		if (currentClip == null && Library != null && DefaultClipId < Library.clips.Length)
		{
			currentClip = Library.clips[DefaultClipId];
		}
		clipTime = frame;
		ShowFrame(frame);
	}

	public void PlayFromFrame(int frame)
	{
		SetFrame(frame);
		playing = currentClip != null && currentClip.frames.Length > 0;
	}

	public virtual void LateUpdate()
	{
		UpdateAnimation(Time.deltaTime);
	}

	// A looped clip wraps; a once clip stops on its last frame and raises AnimationCompleted.
	public void UpdateAnimation(float deltaTime)
	{
		if (!playing)
		{
			return;
		}
		clipTime += deltaTime * currentClip.fps;
		int count = currentClip.frames.Length;
		if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
		{
			ShowFrame((int)clipTime % count);
		}
		else if (clipTime < count)
		{
			ShowFrame((int)clipTime);
		}
		else
		{
			playing = false;
			ShowFrame(count - 1);
			if (AnimationCompleted != null)
			{
				AnimationCompleted(this, currentClip);
			}
		}
	}

	private void ShowFrame(int frame)
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && currentClip != null && frame >= 0 && frame < currentClip.frames.Length)
		{
			sprite.SetSprite(currentClip.frames[frame].spriteCollection, currentClip.frames[frame].spriteId);
		}
	}
}
