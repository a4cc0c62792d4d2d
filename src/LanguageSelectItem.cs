/*
 * Relays a press of its tk2d button as OnButtonDown carrying this item, so one listener can tell
 * which language's flag was pressed; IsSelected only changes the flag sprite's alpha.
 */
using System;
using UnityEngine;

// A flag button of the language select scene.
public class LanguageSelectItem : MonoBehaviour
{
	[SerializeField] private LocalizationManager.Languages language;
	[SerializeField] private tk2dUIItem button;
	[SerializeField] private tk2dSprite flagSprite;

	private bool isSelected;

	public event Action<LanguageSelectItem> OnButtonDown;

	private void DispatchOnButtonDown()
	{
		if (OnButtonDown != null)
		{
			OnButtonDown(this);
		}
	}

	public LocalizationManager.Languages Language { get { return language; } }

	// Unselected flags are dimmed.
	public bool IsSelected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			flagSprite.color = new Color(1f, 1f, 1f, isSelected ? 1f : 0.5f);
		}
	}

	public void Init()
	{
		// Init must run before presses reach OnButtonDown; calling it again subscribes a second
		// time and dispatches each press twice.
		button.OnDown += DispatchOnButtonDown;
	}
}
