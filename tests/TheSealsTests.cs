using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class TheSealsTests : GameTest {
	/// <summary> Loads the room and runs its intro until the swim controls are armed. </summary>
	void EnterTheSeals() {
		StartGame();
		UnityEngine.SceneManagement.SceneManager.LoadScene("The Seals");
		Assert.True(Program.WaitForRoom("The Seals", 5f));
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 150f, "intro did not end");
	}

	/// <summary> Drags the right mask half toward the right screen edge over the given seconds. </summary>
	void DragRightHalf(float seconds) {
		Vector2 half = UICamera.Manager.Camera.WorldToScreenPoint(BurlyMask.Manager.MaskRight.transform.position);
		Player.Drag(half, new Vector2(1900f, half.y), (int)(seconds * 30f));
	}

	[Fact]
	public void SwimmingLongEnoughSurfacesIntoSjoormEncounter() {
		EnterTheSeals();
		DragRightHalf(4f);
		Program.Wait(12f);
		DragRightHalf(1f);
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 60f), string.Join("\n", log));
		Assert.True((bool)State.GetValue("SjoormEncounter", "aboveRock"));
		Assert.False((bool)State.VisitedPaths["sealsSpellBreak"]);
		Assert.DoesNotContain(log, line => line.StartsWith("DX BRNA"));

		// Coming back skips the intro.
		UnityEngine.SceneManagement.SceneManager.LoadScene("The Seals");
		Assert.True(Program.WaitForRoom("The Seals", 5f));
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 3f, "the swim controls were not armed at once");
		NoErrors();
	}

	[Fact]
	public void WideningTheViewWhileSwimmingBreaksTheSpell() {
		EnterTheSeals();
		DragRightHalf(13f);
		Assert.True(Program.WaitForRoom("Sjoorm Encounter", 60f), string.Join("\n", log));
		Assert.True((bool)State.GetValue("SjoormEncounter", "belowSeals"));
		Assert.True((bool)State.VisitedPaths["sealsSpellBreak"]);
		Assert.Single(log, line => line == "DX BRNA_0001: [EN BRNA_0001]");
		NoErrors();
	}
}
