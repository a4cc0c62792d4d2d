/*
 * Lets the player pick a star rating and then accept or decline, and reports both through OnClose.
 * Init attaches the button and star handlers, and SetData resets the selection to index 4.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class UIRatingWindow : UIWindowBase
{
	[SerializeField]
	private tk2dUIItem yesButton;
	[SerializeField]
	private tk2dUIItem noButton;
	[SerializeField]
	private List<tk2dUIItem> stars;
	[SerializeField]
	private List<tk2dSprite> starSprites;

	private int rating;

	/// <summary>
	/// Starts with an empty handler, so OnClose can be invoked without a null check.
	/// </summary>
	public event Action<bool, int> OnClose = (a, b) => {};

	public void Init()
	{
		base.Init();

		yesButton.OnClick += () => 
		{
			OnClose(true, rating);
		};
		noButton.OnClick += () => 
		{
			OnClose(false, rating);
		};
		for(var a=0; a<stars.Count; a++)
		{
			stars[a].OnDownUIItem += OnStarClicked;
		}
	}

	private void OnStarClicked(tk2dUIItem target)
	{
		// The rating is the star's zero-based index in the stars list, so the first star gives 0.
		SetRating(stars.IndexOf(target));
	}

	public void SetData()
	{
		// Index 4 lights sprites 0 through 4, which is five stars if the list has five.
		SetRating(4);
	}

	private void SetRating(int newRating)
	{
		rating = newRating;
		for(var a=0; a<starSprites.Count; a++)
		{
			// Every sprite at or below the chosen index is white, and the rest are black.
			if(a <= rating)
			{
				starSprites[a].color = new Color(1f, 1f, 1f, 1f);
			}
			else
			{
				starSprites[a].color = new Color(0f, 0f, 0f, 1f);
			}
		}
	}

	public Transform GetContainer()
	{
		return _container;
	}
}
