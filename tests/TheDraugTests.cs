using UnityEngine.SceneManagement;
using Xunit;

public class TheDraugTests : GameTest {
	bool RoomFlag(string key) => (bool)State.GetRoomState("TheDraug")[key];
	bool InputActive => BurlyEngine.Manager.InputManager.InputActive;

	/// <summary> Loads the room in the middle of a race left unfinished, after an earlier win if wonBefore, and waits for the player's turn. </summary>
	void ResumeTheRace(bool wonBefore = false) {
		StartGame();
		State.GetRoomState("TheDraug")["inRace"] = true;
		State.VisitedPaths["wonDraugRace"] = wonBefore;
		SceneManager.LoadScene("The Draug");
		Assert.True(Program.WaitForRoom("The Draug", 5f));
		RunUntil(() => InputActive, 5f, "the race did not resume");
	}

	[Fact]
	public void TheBrothersFallPaddleDriftMeetTheDraugAndWinTheRaceToTheMaelstrom() {
		StartGame();
		SceneManager.LoadScene("The Draug");
		Assert.True(Program.WaitForRoom("The Draug", 5f));
		RunUntil(() => InputActive && RoomFlag("hasLanded"), 10f, "skyfall did not end");
		Program.Run("drag 100 900 1900 900 3");
		RunUntil(() => InputActive && RoomFlag("timeHasPassed"), 60f, "time did not pass");
		Program.Run("drag 100 900 1900 900 30");
		RunUntil(() => log.Contains("DX DRAG_0001: [EN DRAG_0001]"), 10f, "the draug was not revealed");
		RunUntil(() => InputActive && RoomFlag("inRace"), 120f, "the race did not start");
		// Held back, the Draug drifts behind all three brothers.
		Program.Run("drag draug draug 8");
		Assert.True(Program.WaitForRoom("The Maelstrom", 120f), string.Join("\n", log));
		Assert.True((bool)State.VisitedPaths["wonDraugRace"]);
		NoErrors();
	}

	[Fact]
	public void ARaceLeftUnfinishedResumesAndARepeatWinSaysItsShortLine() {
		ResumeTheRace(wonBefore: true);
		Program.Run("drag draug draug 8");
		RunUntil(() => log.Contains("DX DWRP_0001: [EN DWRP_0001]"), 60f, "no repeat winners' line");
		Assert.True(Program.WaitForRoom("The Maelstrom", 60f));
		NoErrors();
	}

	[Fact]
	public void HoldingBackTheBrotherInTheLeadLosesTheRaceToTheWispsCave() {
		ResumeTheRace();
		// Hasty leads from the right of the screen, clear of the Draug.
		Program.Run("drag 1800 500 1800 500 8");
		Assert.True(Program.WaitForRoom("Wisps Cave", 60f), string.Join("\n", log));
		Assert.Contains("DX DRLO_0001: [EN DRLO_0001]", log);
		Assert.True((bool)State.VisitedPaths["lostDraugRace"]);
		Assert.False((bool)State.VisitedPaths["wonDraugRace"]);
		NoErrors();
	}
}
