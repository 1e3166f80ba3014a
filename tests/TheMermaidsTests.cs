using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TheMermaidsTests : GameTest {
	/// <summary> Enters the storm and waits out the intro until the shield is up and input is on. </summary>
	void EnterStorm() {
		StartGame();
		SceneManager.LoadScene("The Mermaids");
		Assert.True(Program.WaitForRoom("The Mermaids", 5f));
		RunUntil(() => (bool)State.GetRoomState("TheMermaids")["introComplete"] && BurlyEngine.Manager.InputManager.InputActive, 80f, "intro did not end");
	}

	[Fact]
	public void PullingTheShieldOpenPastTheMermaidsEndsInTheDive() {
		EnterStorm();
		// The right mask half sits right of the middle; pulling it outward spreads the shield and then carries the view on.
		for (int i = 0; i < 4 && BurlyEngine.Manager.InputManager.InputActive; i++)
			Program.Run("drag 1070 540 1400 540");
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 60f), string.Join("\n", log));
		Assert.Contains("DX MRDV_0004: [EN MRDV_0004]", log);
		Assert.True((bool)State.VisitedPaths["mermaidsDive"]);
		Assert.False((bool)State.VisitedPaths["mermaidsBoatSink"]);
		NoErrors();
	}

	[Fact]
	public void PushingTheShieldShutSinksTheBoatAndARepeatVisitSkipsTheIntro() {
		EnterStorm();
		Program.Run("drag 1070 540 700 540");
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 60f), string.Join("\n", log));
		Assert.Contains("DX SINK_0004: [EN SINK_0004]", log);
		Assert.True((bool)State.VisitedPaths["mermaidsBoatSink"]);
		Assert.False((bool)State.VisitedPaths["mermaidsDive"]);

		log.Clear();
		SceneManager.LoadScene("The Mermaids");
		Assert.True(Program.WaitForRoom("The Mermaids", 5f));
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 3f, "shield control did not start at once");
		Program.Run("drag 1070 540 700 540");
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 60f), string.Join("\n", log));
		Assert.DoesNotContain(log, line => line.StartsWith("DX ST"));
		Assert.Contains("DX SNKR_0002: [EN SNKR_0002]", log);
		Assert.DoesNotContain("DX SINK_0004: [EN SINK_0004]", log);
		NoErrors();
	}
}
