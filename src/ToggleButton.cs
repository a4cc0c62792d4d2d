/*
 * Wraps a tk2d button as a tab whose look and clickability follow State; Init forwards the
 * button's clicks as OnMainButtonClicked with this tab, so one handler can serve several tabs and
 * read AssociatedData to know which equipment type was chosen.
 */
using System;
using UnityEngine;

// A section tab: the active tab is drawn raised, a locked one shows a lock and takes no clicks.
public class ToggleButton : MonoBehaviour
{
	public enum States
	{
		Active,
		Unactive,
		Locked
	}

	[SerializeField] private tk2dUIItem mainButton;
	[SerializeField] private tk2dSprite backgroundSprite;
	[SerializeField] private tk2dSprite iconSprite;
	[SerializeField] private tk2dSprite lockSprite;

	private States state;

	public event Action<ToggleButton> OnMainButtonClicked;

	private void DispatchOnMainButtonClicked()
	{
		if (OnMainButtonClicked != null)
		{
			OnMainButtonClicked(this);
		}
	}

	public Constants.Gameplay.EquipmentTypes AssociatedData { get; set; }

	public States State
	{
		get { return state; }
		set
		{
			// Only Active gets the raised sprite; Unactive and Locked share the flat one, and the
			// lock icon alone tells them apart.
			state = value;
			mainButton.enabled = state != States.Locked;
			backgroundSprite.SetSprite(state == States.Active ? "tabActive" : "tabUnactive");
			iconSprite.gameObject.SetActive(state != States.Locked);
			lockSprite.gameObject.SetActive(state == States.Locked);
		}
	}

	public void Init()
	{
		mainButton.OnClick += DispatchOnMainButtonClicked;
	}

	public Bounds GetBounds()
	{
		return backgroundSprite.GetBounds();
	}
}
