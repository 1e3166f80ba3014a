using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class TheDraugTests : GameTest {
	bool RoomFlag(string key) => (bool)State.GetRoomState("TheDraug")[key];
	bool InputActive => BurlyEngine.Manager.InputManager.InputActive;

	/// <summary> Drags the window to the right edge of the screen and holds it there while the camera pans. </summary>
	void HoldWindowAtRightEdge(int frames) {
		Player.Drag(new Vector2(100, 900), new Vector2(1900, 900), frames);
		Program.Wait((frames + 2) / 30f);
	}

	[Fact]
	public void TheBrothersFallPaddleDriftMeetTheDraugAndWinTheRaceToTheMaelstrom() {
		StartGame();
		SceneManager.LoadScene("The Draug");
		Assert.True(Program.WaitForRoom("The Draug", 5f));
		RunUntil(() => InputActive && RoomFlag("hasLanded"), 10f, "skyfall did not end");
		HoldWindowAtRightEdge(90);
		RunUntil(() => InputActive && RoomFlag("timeHasPassed"), 60f, "time did not pass");
		HoldWindowAtRightEdge(900);
		RunUntil(() => log.Contains("DX DRAG_0001: [EN DRAG_0001]"), 10f, "the draug was not revealed");
		RunUntil(() => InputActive && RoomFlag("inRace"), 120f, "the race did not start");
		Program.Run("tap steadyBeard");
		Assert.True(Program.WaitForRoom("The Maelstrom", 120f), string.Join("\n", log));
		Assert.True((bool)State.VisitedPaths["wonDraugRace"]);
		NoErrors();
	}

	[Fact]
	public void ARaceLeftUnfinishedResumesAndARepeatWinSaysItsShortLine() {
		StartGame();
		State.GetRoomState("TheDraug")["inRace"] = true;
		State.VisitedPaths["wonDraugRace"] = true;
		SceneManager.LoadScene("The Draug");
		Assert.True(Program.WaitForRoom("The Draug", 5f));
		RunUntil(() => InputActive, 5f, "the race did not resume");
		Program.Run("tap hastyBeard");
		RunUntil(() => log.Contains("DX DWRP_0001: [EN DWRP_0001]"), 60f, "no repeat winners' line");
		Assert.True(Program.WaitForRoom("The Maelstrom", 60f));
		NoErrors();
	}
}
