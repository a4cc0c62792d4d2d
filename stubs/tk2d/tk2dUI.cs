// 2D Toolkit UI (tk2dUIItem, tk2dUIManager, tk2dUIMask, tk2dUIProgressBar, tk2dUIScrollableArea) and tk2dCamera: plain stand-in; no input device, items are pressed by calls.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	private bool isPressed;

	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnDownUIItem;

	public tk2dUITouch Touch { get; private set; }

	// Nothing happens while the item is disabled or its GameObject inactive.
	public bool Press(tk2dUITouch touch)
	{
		if (!isActiveAndEnabled)
		{
			return false;
		}
		isPressed = true;
		Touch = touch;
		if (OnDown != null)
		{
			OnDown();
		}
		if (OnDownUIItem != null)
		{
			OnDownUIItem(this);
		}
		return true;
	}

	public void Release()
	{
		if (!isPressed)
		{
			return;
		}
		isPressed = false;
		if (OnUp != null)
		{
			OnUp();
		}
		if (OnRelease != null)
		{
			OnRelease();
		}
	}

	// A tap at the item's position: down, then up, release and click, unless a down handler already released it.
	public void SimulateClick()
	{
		if (Press(new tk2dUITouch(TouchPhase.Began, tk2dUITouch.MOUSE_POINTER_FINGER_ID, transform.position, Vector2.zero, 0f)) && isPressed)
		{
			Release();
			if (OnClick != null)
			{
				OnClick();
			}
		}
	}
}

public class tk2dUIManager : MonoBehaviour
{
	private static tk2dUIManager instance;

	public static tk2dUIManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			}
			return instance;
		}
	}

	public bool areHoverEventsTracked = true;
	// Unity's MonoBehaviour.useGUILayout, held here while the UnityEngine stand-in lacks it.
	public bool useGUILayout = true;
}

public class tk2dUIMask : MonoBehaviour
{
	public Vector2 size = new Vector2(1f, 1f);

	public void Build()
	{
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	[SerializeField] private float percent;

	public tk2dClippedSprite clippedSpriteBar;

	public float Value { get { return percent; } set { percent = Mathf.Clamp(value, 0f, 1f); } }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	[SerializeField] private float percent;

	public float ContentLength { get; set; }
	public float VisibleAreaLength { get; set; }
	public float Value { get { return percent; } set { percent = Mathf.Clamp(value, 0f, 1f); } }
}

// Native resolution 640x1136 at 100 pixels a unit, fitted to the screen.
public class tk2dCamera : MonoBehaviour
{
	public float ZoomFactor { get; set; } = 1f;
	public Vector2 NativeResolution { get { return new Vector2(640f, 1136f); } }
	public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }

	public Rect ScreenExtents
	{
		get
		{
			Vector2 target = TargetResolution;
			float pixelsPerUnit = 100f * Mathf.Min(target.x / NativeResolution.x, target.y / NativeResolution.y) * ZoomFactor;
			return new Rect(-target.x / pixelsPerUnit / 2f, -target.y / pixelsPerUnit / 2f, target.x / pixelsPerUnit, target.y / pixelsPerUnit);
		}
	}

	public Camera ScreenCamera
	{
		get
		{
			Camera camera = GetComponent<Camera>();
			if (camera == null)
			{
				camera = gameObject.AddComponent<Camera>();
			}
			camera.orthographicSize = ScreenExtents.height / 2f;
			return camera;
		}
	}
}
