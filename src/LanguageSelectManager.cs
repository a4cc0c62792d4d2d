/*
 * Drives a language picker screen. Start initializes each item, subscribes to item presses and the
 * OK button, then selects the language already active. SetIndex flags the chosen item, moves the
 * marker sprite next to it, switches the game language and reloads the title and OK texts in that
 * language. OK resets the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguageSelectManager : MonoBehaviour
{
	[SerializeField]
	private List<LanguageSelectItem> _items;

	[SerializeField]
	private tk2dSprite _selectedSprite;

	[SerializeField]
	private ScrollWithText _titleScroll;

	[SerializeField]
	private tk2dTextMesh _okButtonText;

	[SerializeField]
	private tk2dUIItem _okButton;

	private void Start()
	{
		for (int i = 0; i < _items.Count; i++)
		{
			_items[i].Init();
			_items[i].OnButtonDown += ItemOnButtonDownHandler;
		}

		_okButton.OnClick += OKButtonClickHandler;

		// -1 matches no item, so the first SetIndex call always applies.
		_selectedIndex = -1;

		// The enum value is used as a list position, so items must be listed in language enum
		// order.
		SetIndex((int) MainManager.Instance.GlobalLocalization.CurrentLanguage);
	}

	private void ItemOnButtonDownHandler(LanguageSelectItem target)
	{
		SetIndex(_items.IndexOf(target));
	}

	private void OKButtonClickHandler()
	{
		MainManager.Instance.ResetGame(false, false);
	}

	private void SetIndex(int newIndex)
	{
		if (_selectedIndex != newIndex)
		{
			_selectedIndex = newIndex;

			for (int i = 0; i < _items.Count; i++)
			{
				_items[i].IsSelected = i == _selectedIndex;

				if (i == _selectedIndex)
					_selectedSprite.transform.position =
						new Vector3(_items[i].transform.position.x + 0.75f, _items[i].transform.position.y - 0.75f, _selectedSprite.transform.position.z);
			}

			// The language changes before the texts are fetched, so both texts load in the new
			// language.
			MainManager.Instance.ChangeLanguage(_items[_selectedIndex].Language);

			_titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.SelectLanguage));
			_okButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK);
		}
	}

	private int _selectedIndex;
}
