using DG.Tweening;
using UnityEngine;

// One layer of the battle's scenery: its tiles (the child sprites, side by side) scroll left as
// the player walks and wrap round to the right end once past the camera's left edge. Farther
// layers scroll at a smaller share of the player's speed. The rage layer shows only in rage mode.
public class Background : MonoBehaviour
{
    [SerializeField] private float speedMultiplier = 1f;
    [SerializeField] private string spriteName = "background";

    private tk2dSprite[] tiles;

    public void Init()
    {
        tiles = GetComponentsInChildren<tk2dSprite>(true);
    }

    // Environment 0 is the mega boss scenery, 1 and up the kingdoms'. The three layers share one
    // loaded atlas, kept on MainManager, so only the first layer to ask for a new one loads it.
    public void SetEnvironment(int environment)
    {
        tk2dSpriteCollectionData atlas;
        if (environment == 0)
        {
            if (MainManager.Instance.CurrentMegabossBackgroundAtlasID != 0)
            {
                MainManager.Instance.CurrentMegabossBackgroundAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("MegabossBackgroundAtlas");
                MainManager.Instance.CurrentMegabossBackgroundAtlasID = 0;
            }
            atlas = MainManager.Instance.CurrentMegabossBackgroundAtlas;
        }
        else
        {
            if (MainManager.Instance.CurrentBackgroundAtlasID != environment)
            {
                MainManager.Instance.CurrentBackgroundAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BackgroundAtlas" + environment.ToString("00"));
                MainManager.Instance.CurrentBackgroundAtlasID = environment;
            }
            atlas = MainManager.Instance.CurrentBackgroundAtlas;
        }

        foreach (tk2dSprite tile in tiles)
        {
            tile.SetSprite(atlas, spriteName);
        }
    }

    // Speed is in hundredths of a unit per 60 fps frame, as for the player and monsters.
    public void PlayerTranslate(float playerSpeedX)
    {
        float deltaX = -playerSpeedX / 100f * Time.smoothDeltaTime * 60f * speedMultiplier;
        float totalWidth = 0f;
        foreach (tk2dSprite tile in tiles)
        {
            totalWidth += tile.GetBounds().size.x;
        }

        foreach (tk2dSprite tile in tiles)
        {
            tile.transform.Translate(deltaX, 0f, 0f);
            if (tile.transform.position.x + tile.GetBounds().extents.x < MainManager.Instance.GlobalCameraRect.xMin)
            {
                tile.transform.Translate(totalWidth, 0f, 0f);
            }
        }
    }

    // Shows or hides the rage layer at once, as the saved state has it.
    public void RagePostInit(bool rageModeIsActive)
    {
        foreach (tk2dSprite tile in tiles)
        {
            tile.color = new Color(tile.color.r, tile.color.g, tile.color.b, rageModeIsActive ? 1f : 0f);
        }
        gameObject.SetActive(rageModeIsActive);
    }

    // Fades the rage layer in or out over 0.5 s.
    public void SetRageMode(bool rageModeIsActive)
    {
        DOTween.Kill(this);
        gameObject.SetActive(true);
        foreach (tk2dSprite tile in tiles)
        {
            DOTween.ToAlpha(() => tile.color, newColor => tile.color = newColor, rageModeIsActive ? 1f : 0f, 0.5f).SetId(this);
        }
        if (!rageModeIsActive)
        {
            DOVirtual.DelayedCall(0.5f, () => gameObject.SetActive(false), false).SetId(this);
        }
    }
}
