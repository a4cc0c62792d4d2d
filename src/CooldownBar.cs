using UnityEngine;

// A horizontal progress bar (objective, mission, mana, research...) filled from 0 to 1.
public class CooldownBar : MonoBehaviour
{
	[SerializeField] private tk2dSprite staticSprite;
	[SerializeField] private tk2dUIProgressBar progressBar;

	public float CooldownValue
	{
		get { return progressBar.Value; }
		set { progressBar.Value = Mathf.Clamp(value, 0f, 1f); }
	}

	public void SetStaticSpriteEnabled(bool isEnabled)
	{
		staticSprite.gameObject.SetActive(isEnabled);
	}

	public Bounds GetBounds()
	{
		return staticSprite.GetBounds();
	}
}
