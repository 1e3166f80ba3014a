/*
 * Covers engine rules with small checks: mask and camera waypoints, saving and resetting state,
 * the pause menu, and the manuscript title's language. Most tests set state directly through the
 * state manager or by reflection instead of playing up to it.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MaskAndCameraTests : GameTest {
	[Fact]
	public void ALongDragMovesTheMaskAndCameraToTheNextWaypointAndAShortOneStays() {
		StartGame();
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 15f, "input not enabled");

		// A 40-pixel drag must leave the mask at Title; the 660-pixel drag below moves the mask
		// and the camera on to Bottle.
		Program.Run("drag 960 900 1000 900");
		Program.Wait(3f);
		Assert.True(BurlyMask.Manager.AtWaypoint("Title"));
		Assert.Equal(0f, BurlyCamera.Manager.X, 1);

		Program.Run("drag 960 900 1620 900");
		Program.Wait(3f);
		Assert.True(BurlyMask.Manager.AtWaypoint("Bottle"));
		Assert.Equal(1536f, BurlyCamera.Manager.X, 1);
		NoErrors();
	}
}

public class StateTests : GameTest {
	[Fact]
	public void RoomValuesAreSavedAndRestoredOnTheNextStart() {
		StartGame();
		State.GameStarted();
		string code = (string)State.GameSettings["adventureCode"];
		State.SetValue("Bakery", "talkedToBaker", true);
		State.VisitedPaths["numEggs"] = 2;
		// StartGame reuses the test's save folder, so the next start reloads exactly what this
		// call wrote.
		State.SaveState();

		StartGame();
		Assert.True((bool)State.GetValue("Bakery", "talkedToBaker"));
		Assert.Equal(2, State.VisitedPaths["numEggs"]);
		Assert.Equal(code, State.GameSettings["adventureCode"]);
	}

	[Fact]
	public void AResetKeepsTheAdventureHistoryAndAFullResetForgetsIt() {
		StartGame();
		State.GameStarted();
		State.SetValue("Bakery", "talkedToBaker", true);
		// A plain reset clears the room values and ends the game, but keeps the adventure count
		// and code; a full reset sets the count to 0 and empties the code.
		State.ResetGame(false);
		Assert.False((bool)State.GameSettings["gameInProgress"]);
		Assert.False((bool)State.GetValue("Bakery", "talkedToBaker"));
		Assert.Equal(1, State.NumAdventures);
		Assert.NotEqual(string.Empty, State.GameSettings["adventureCode"]);

		State.ResetGame(true);
		Assert.Equal(0, State.NumAdventures);
		Assert.Equal(string.Empty, State.GameSettings["adventureCode"]);
	}
}

public class PauseMenuTests : GameTest {
	[Fact]
	public void EscapeStopsTimeAndInputAndEscapeAgainResumes() {
		StartGame();
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 15f, "input not enabled");
		// Escape toggles pause, and time scale and input are checked each way.
		Program.Run("key Escape");
		Assert.True(PauseMenu.Active);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(BurlyEngine.Manager.InputManager.InputActive);

		Program.Run("key Escape");
		Assert.False(PauseMenu.Active);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(BurlyEngine.Manager.InputManager.InputActive);
	}
}

public class ManuscriptTests : GameTest {
	[Fact]
	public void TheTitleFollowsTheLanguageAndFallsBackToEnglish() {
		StartGame();
		// Additive keeps the Main Menu loaded and adds the Manuscript next to it.
		SceneManager.LoadScene("Manuscript", LoadSceneMode.Additive);
		Assert.True(Program.WaitForRoom("Manuscript", 1f));
		Manuscript manuscript = GameObject.Find("room_Manuscript").GetComponent<Manuscript>();
		// Writes the private title fields by reflection; GetField returns null for a name that
		// does not exist, and SetValue on that null throws.
		foreach (string language in new[] { "english", "french" })
			typeof(Manuscript).GetField(language, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manuscript, "title " + language);
		TMPro.TextMeshPro title = (TMPro.TextMeshPro)typeof(Manuscript).GetField("txtTitle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manuscript);

		// No frame runs between this assignment and the check, so setting the language code must
		// update the title straight away. JP has no text of its own and falls back to English.
		BurlyEngine.Manager.LanguageCode = "FR";
		Assert.Equal("title french", title.text);
		BurlyEngine.Manager.LanguageCode = "JP";
		Assert.Equal("title english", title.text);
		NoErrors();
	}
}
