using UnityEngine;

// A boss portrait in the top bar's carousel of coming bosses.
public class BossCarouselItem : MonoBehaviour
{
	[SerializeField] private tk2dSprite frameSprite;
	[SerializeField] private tk2dSprite bossSprite;
	[SerializeField] private tk2dTextMesh livesText;

	// Boss types 1 to 30 are in the first bosses atlas, the rest in the second (as BossController).
	public void SetBoss(int bossType)
	{
		bossSprite.SetSprite(bossType <= 30 ? MainManager.Instance.BossesAtlas : MainManager.Instance.BossesAtlas2, "boss_" + bossType.ToString("00"));
		livesText.gameObject.SetActive(false);
		CenterBossSprite();
	}

	// While the mega boss has more than one life left the next fight is one of its illusions, shown
	// as its ghost; the last life is the mega boss itself.
	public void SetMegaBoss(int megaBossLevel, int megaBossLives)
	{
		int spriteIndex = (megaBossLevel - 1) % 10 + 1;
		if (megaBossLives > 1)
		{
			bossSprite.SetSprite(MainManager.Instance.MegaBossesGhostsAtlas, "megabossGhost_" + spriteIndex.ToString("00"));
		}
		else
		{
			bossSprite.SetSprite(MainManager.Instance.MegaBossesAtlas, "megaboss_" + spriteIndex.ToString("00"));
		}
		livesText.gameObject.SetActive(true);
		livesText.text = megaBossLives.ToString();
		CenterBossSprite();
	}

	// Sprites of any size are fitted into the frame and centred on it.
	private void CenterBossSprite()
	{
		bossSprite.scale = Vector3.one;
		float fit = Mathf.Min(1f, frameSprite.GetBounds().size.y / Mathf.Max(bossSprite.GetBounds().size.y, 0.0001f));
		bossSprite.scale = new Vector3(fit, fit, 1f);
		bossSprite.transform.localPosition = new Vector3(-bossSprite.GetBounds().center.x, -bossSprite.GetBounds().center.y, bossSprite.transform.localPosition.z);
	}
}
