// The start: does Unity's part for the boot scene and no more. It builds MainManager's object with the children
// MainManager looks up, steps frames through the loading, an autosave, a minute tick and an app pause, and prints
// what the game loaded.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	/// <summary>
	/// Each simulated frame is 1/30 s of game time, so one second takes 30 steps and the 120 s
	/// loading cap allows about 3600 of them.
	/// </summary>
	const float Frame = 1f / 30f;

	/// <summary>
	/// Returns 0 only when loading finished within 120 s of game time, no error was collected, and
	/// at least one save and one minute tick were seen after loading; every other outcome goes
	/// through Fail and returns 1.
	/// </summary>
	public static int Main()
	{
		GameObject boot = BuildBootScene();
		// The component is added only after BuildBootScene has made the children, so they are
		// already in place for MainManager's lookups.
		MainManager game = boot.AddComponent<MainManager>();

		float elapsed = 0f;
		// Frames are stepped until all three LoadingFinished conditions hold at once, and the test
		// runs before each step.
		while (!LoadingFinished(game))
		{
			Step(ref elapsed);
			if (elapsed > 120f) return Fail("the loading did not finish");
		}
		Console.WriteLine("Loaded in " + elapsed.ToString("0.0") + " s of game time; scene asked for: " + SceneManager.GetActiveScene().buildIndex);

		int saves = 0, minutes = 0;
		// These handlers are attached only after loading, so the counts cover the 61 s window and
		// the two pause frames, not the loading itself.
		game.OnSave += () => saves++;
		game.OnMinuteTick += () => minutes++;
		// About 1830 steps: one second more than a full minute of game time past the end of
		// loading.
		for (float end = elapsed + 61f; elapsed < end;) Step(ref elapsed);
		// Each pause change is followed by one step, so one frame runs while paused and one after
		// resuming.
		FrameLoop.SendApplicationPause(true);
		Step(ref elapsed);
		FrameLoop.SendApplicationPause(false);
		Step(ref elapsed);
		Console.WriteLine("Autosaves: " + saves + ", minute ticks: " + minutes);

		Print(game);
		foreach (Exception error in FrameLoop.Errors) Console.WriteLine("Error: " + error);
		return FrameLoop.Errors.Count == 0 && saves > 0 && minutes > 0 ? 0 : Fail("the game reported errors or its timers did not run");
	}

	// The boot scene: MainManager's object holds the SoundManager and the splash sprite with its two scrolls.
	public static GameObject BuildBootScene()
	{
		GameObject boot = new GameObject("MainManager");
		new GameObject("SoundManager").AddComponent<SoundManager>().transform.SetParent(boot.transform);
		tk2dSprite splash = new GameObject("Splash").AddComponent<tk2dSprite>();
		splash.gameObject.AddComponent<BoxCollider>();
		splash.transform.SetParent(boot.transform);
		// Both scrolls get the same four children, A, B, C and Text, which are written into the
		// scroll's private fields the way the scene loader would.
		foreach (string name in new[] { "LoadingTextScroll", "LoadingInfoScroll" })
		{
			ScrollWithText scroll = new GameObject(name).AddComponent<ScrollWithText>();
			scroll.transform.SetParent(splash.transform);
			Serialize(scroll, "spriteA", Child<tk2dSprite>(scroll, "A"));
			Serialize(scroll, "spriteB", Child<tk2dSlicedSprite>(scroll, "B"));
			Serialize(scroll, "spriteC", Child<tk2dSprite>(scroll, "C"));
			Serialize(scroll, "scrollText", Child<tk2dTextMesh>(scroll, "Text"));
		}
		return boot;
	}

	static T Child<T>(Component parent, string name) where T : Component
	{
		T child = new GameObject(name).AddComponent<T>();
		child.transform.SetParent(parent.transform);
		return child;
	}

	// What Unity's scene loader does for a [SerializeField].
	static void Serialize(object target, string field, object value)
	{
		// Only private instance fields declared on the object's own runtime type are found. If the
		// name matches none, GetField returns null and SetValue throws.
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	// LateInitCoroutine has run to its end once the splash has faded out after the scene request.
	public static bool LoadingFinished(MainManager game)
	{
		// The search includes inactive objects and returns the Splash sprite, the first tk2dSprite
		// under the boot object. A build index above 0 means the game has requested its next
		// scene.
		return game.SaveFile != null && SceneManager.GetActiveScene().buildIndex > 0 && !game.GetComponentInChildren<tk2dSprite>(true).gameObject.activeSelf;
	}

	/// <summary>
	/// The frame loop and the local clock advance by the same Frame, so elapsed stays in game time
	/// and is independent of wall time.
	/// </summary>
	static void Step(ref float elapsed)
	{
		FrameLoop.Step(Frame);
		elapsed += Frame;
	}

	static void Print(MainManager game)
	{
		BalanceData balance = game.DynamicBalanceData;
		SaveContainer save = game.SaveFile;
		Console.WriteLine("Balance: " + balance.KnightDamageList.Count + " knight damage levels, " + balance.MonstersHealthList.Count + " monster health levels, "
			+ game.RingsDataDictionary.Count + " rings, " + game.ArmorDataList.Count + " armors, " + game.PotionsDataList.Count + " potions, "
			+ game.ArtefactsDataDictionary.Count + " artefacts, " + game.EnemyDataDictionary.Count + " enemies");
		Console.WriteLine("Player: " + game.PlayerID + ", session " + game.CurrentSessionID + ", app version " + save.appVersion);
		Console.WriteLine("Currencies: coins " + save.coins + ", diamonds " + save.diamonds + ", skulls " + save.skulls);
		Console.WriteLine("Levels: boss " + save.bossLevel + ", mega boss " + save.megaBossLevel + ", environment " + save.environmentLevel + ", hero " + save.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]);
		Console.WriteLine("Purchases: permanent " + game.PermanentInAppPurchased + ", starter " + game.StarterInAppPurchased + ", remove ads " + game.RemoveAdsPurchased);
		Console.WriteLine("Save in PlayerPrefs: " + (PlayerPrefs.HasKey("sda") ? PlayerPrefs.GetString("sda").Length + " characters, hash " + PlayerPrefs.GetString("sdb") : "none"));
	}

	/// <summary>
	/// Prints the reason and every collected error, then returns 1 as the process exit code.
	/// </summary>
	static int Fail(string reason)
	{
		Console.WriteLine("Failed: " + reason);
		foreach (Exception error in FrameLoop.Errors) Console.WriteLine("Error: " + error);
		return 1;
	}
}
