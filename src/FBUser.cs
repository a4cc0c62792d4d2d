using System;
using System.Collections;
using UnityEngine;

// A Facebook user shown with an avatar: the player, a friend, or the bot friend that keeps the list
// from being empty. The avatar starts as the given default and changes once the picture loads.
public class FBUser
{
	public string ID { get; private set; }
	public string FirstName { get; private set; }
	public string FullName { get; private set; }
	public Texture2D AvatarTexture { get; private set; }

	public event Action OnAvatarTextureChanged = delegate {};

	// The player while not logged in: no ID and no name.
	public FBUser(Texture2D avatarTexture) : this(string.Empty, string.Empty, string.Empty, avatarTexture)
	{
	}

	// A bot friend, known by its number.
	public FBUser(int botID, Texture2D avatarTexture) : this(botID.ToString(), "Bot", "Bot", avatarTexture)
	{
	}

	public FBUser(string id, string firstName, string fullName, Texture2D avatarTexture)
	{
		ID = id;
		FirstName = firstName;
		FullName = fullName;
		AvatarTexture = avatarTexture;
	}

	// Keeps the current avatar when the picture cannot be loaded.
	public IEnumerator LoadAvatarCoroutine(string url)
	{
		WWW request = new WWW(url);
		yield return request;
		if (string.IsNullOrEmpty(request.error))
		{
			AvatarTexture = request.texture;
			OnAvatarTextureChanged();
		}
		request.Dispose();
	}
}
