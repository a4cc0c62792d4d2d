/*
 * Shows a user's avatar picture and name inside a framed slot. AssignUser moves the avatar-changed
 * subscription to the new user and refreshes both name and picture, while CleanUp detaches it.
 */
using UnityEngine;

public class AvatarHolderItem : MonoBehaviour {
	private const float AVATAR_DIMENSION = 128f;

	[SerializeField]
	private tk2dSlicedSprite _background;
	[SerializeField]
	private SpriteRenderer _spriteHolder;
	[SerializeField]
	private ScrollWithText _nameScroll;
	[SerializeField]
	private bool _showFullName;

	[SerializeField]
	private float _scale = 1f;

	private FBUser _user;
	public FBUser User{
		get{ return _user; }
	}

	public void AssignUser( FBUser newUser ){
		// Reassigning the same user does nothing, so the handler is never added twice.
		if (_user != newUser) {
			CleanUp();
			_user = newUser;
			_user.OnAvatarTextureChanged += UpdateTexture;
			UpdateName(_showFullName);
			UpdateTexture();
		}
	}

	public void CleanUp(){
		if (_user != null) {
			_user.OnAvatarTextureChanged -= UpdateTexture;
			_user = null;
		}
	}

	private void UpdateName( bool useFullName ){
		_nameScroll.SetText(useFullName ? _user.FullName : _user.FirstName);
	}

	private void UpdateTexture(){
		// The sprite is rebuilt only when none exists or the user's texture has changed.
		if (_spriteHolder.sprite == null || _spriteHolder.sprite.texture != _user.AvatarTexture) {
			if( _spriteHolder.sprite != null ){
				Object.Destroy( _spriteHolder.sprite );
				_spriteHolder.sprite = null;
			}

			// Cuts the bottom-left 128 by 128 region, centred pivot, 100 pixels per unit.
			_spriteHolder.sprite = Sprite.Create( 	_user.AvatarTexture, 
				new Rect(0f, 0f, AVATAR_DIMENSION, AVATAR_DIMENSION), 
				new Vector2(.5f, .5f), 
				100f,
				0u,
				SpriteMeshType.FullRect);
			_spriteHolder.transform.localScale = new Vector3(_scale, _scale, _spriteHolder.transform.localScale.z);
			// Adds a 25-unit margin; at scale 1 the frame is 153 by 153.
			_background.dimensions = new Vector2(AVATAR_DIMENSION * _scale + 25f, AVATAR_DIMENSION * _scale + 25f);
		}
	}
}
