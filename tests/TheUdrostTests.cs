using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TheUdrostTests : GameTest {
	/// <summary> Loads the room, after an earlier raft ending if returning, and plays its arrival until the player has the waterfall. </summary>
	void EnterTheUdrost(bool returning = false) {
		StartGame();
		if (returning)
			State.VisitedPaths["udrostRaft"] = true;
		SceneManager.LoadScene("The Udrost");
		Assert.True(Program.WaitForRoom("The Udrost", 10f), "The Udrost not loaded");
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 90f, "arrival did not end");
	}

	/// <summary> Drags the left mask half (drawn by the UI camera) outward to part the falls. </summary>
	void OpenTheFalls() {
		Vector2 left = UICamera.Manager.Camera.WorldToScreenPoint(BurlyMask.Manager.MaskLeft.GetComponent<Collider2D>().bounds.center);
		Program.Run($"drag {left.x} {left.y} {left.x - 600} {left.y}");
	}

	/// <summary> Plays the spirit's reveal. </summary>
	void WatchTheReveal(string lastLine) {
		RunUntil(() => log.Contains("DX " + lastLine + ": [EN " + lastLine + "]"), 90f, "reveal did not reach " + lastLine);
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 30f, "reveal did not end");
		Assert.True((bool)State.GetValue("TheUdrost", "raftRevealed"));
	}

	[Fact]
	public void OpeningTheFallsRevealsTheRaftWhichLeadsToSjoormEncounterWhenTakenLate() {
		EnterTheUdrost();
		Assert.Contains("DX UDIN_0005: [EN UDIN_0005]", log);
		OpenTheFalls();
		Program.Wait(115f);
		WatchTheReveal("FGRV_0009");
		Program.Run("tap raft");
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 40f), "Sjoorm Encounter not loaded");
		Assert.True((bool)State.VisitedPaths["udrostRaft"]);
		Assert.True((bool)State.GetValue("SjoormEncounter", "aboveRaft"));

		// Coming back skips the arrival.
		log.Clear();
		SceneManager.LoadScene("The Udrost");
		Assert.True(Program.WaitForRoom("The Udrost", 5f));
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 3f, "the falls were not handed over at once");
		Assert.DoesNotContain(log, line => line.StartsWith("DX UDIN"));
		NoErrors();
	}

	[Fact]
	public void AReturningCrewHearsTheShortLinesAndOpeningTheFallsAgainSinksTheIsland() {
		EnterTheUdrost(returning: true);
		Assert.Contains("DX UDIR_0003: [EN UDIR_0003]", log);
		Assert.DoesNotContain("DX UDIN_0001: [EN UDIN_0001]", log);
		OpenTheFalls();
		WatchTheReveal("FRRP_0004");
		OpenTheFalls();
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 60f), "Sjoorm Encounter not loaded");
		Assert.Contains("DX FGRX_0003: [EN FGRX_0003]", log);
		Assert.True((bool)State.VisitedPaths["udrostSink"]);
		Assert.True((bool)State.GetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids"));
		NoErrors();
	}
}
