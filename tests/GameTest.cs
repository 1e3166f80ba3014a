using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The stand-in engine is one world per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the start program on a fresh save folder, and ends it after the test.
/// </summary>
public abstract class GameTest : IDisposable {
	protected readonly List<string> log = new List<string>();
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest() {
		Directory.CreateDirectory(dataPath);
		Application.persistentDataPath = dataPath;
		PauseMenu.RestoringSavedGame = false;
	}

	/// <summary> Starts the game from the splash screen, with the start's options, and runs to the Main Menu. </summary>
	protected void StartGame(params string[] options) {
		log.Clear();
		Program.Setup(log.Add, options);
		Assert.True(Program.WaitForRoom("Main Menu", 10f), "Main Menu not loaded");
	}

	/// <summary> Waits for input on the Main Menu, drags the mask from the screen's middle to the bottle's stop and taps the bottle there. </summary>
	protected void StartNewGame() {
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 15f, "input not enabled");
		Program.Run("drag 960 540 1620 540");
		Program.Wait(3f);
		Program.Run("tap 960 540");
	}

	protected StateMan State => BurlyEngine.Manager.StateManager;

	/// <summary> Runs until the condition holds, failing after maxSeconds. </summary>
	protected void RunUntil(Func<bool> condition, float maxSeconds, string what) {
		for (float t = 0f; t < maxSeconds && !condition(); t += 1f / 30f)
			Program.Frame();
		Assert.True(condition(), what + "\n" + string.Join("\n", log));
	}

	protected void NoErrors() {
		Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
	}

	public void Dispose() {
		Player.Reset();
		Directory.Delete(dataPath, true);
	}
}
