using System;
using System.IO;
using DG.Tweening;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, in a fresh world, with PlayerPrefs in a file of the tests' own.
public static class Boot
{
	static Boot()
	{
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json"));
	}

	// A fresh world with nothing in it: for tests that build their own objects.
	public static void NewWorld()
	{
		FrameLoop.Reset();
		// Facebook's SDK stays initialized for a process, and a second init gives MainManager no callback: start as a new process finds it.
		typeof(Facebook.Unity.FB).GetProperty("IsInitialized").SetValue(null, false);
		DOTween.KillAll();
	}

	// MainManager started in a fresh world and stepped until its loading has finished. newSave deletes the saved game first.
	public static MainManager Game(bool newSave)
	{
		NewWorld();
		if (newSave)
		{
			PlayerPrefs.DeleteAll();
		}
		MainManager game = Program.BuildBootScene().AddComponent<MainManager>();
		for (int frame = 0; !Program.LoadingFinished(game); frame++)
		{
			Assert.True(frame < 3000, "the loading did not finish");
			Step(1f / 30f);
		}
		Assert.Empty(FrameLoop.Errors);
		return game;
	}

	public static void Step(float seconds, int frames = 1)
	{
		for (int i = 0; i < frames; i++)
		{
			FrameLoop.Step(seconds);
		}
	}
}
