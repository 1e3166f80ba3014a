/*
 * Plays the adventure scenes through the start program's commands: a new game from the Main Menu,
 * the Fishing Village and its doors, the credits, the map and the shops. Each test starts the
 * game, feeds it taps, drags and waits, then checks which rooms loaded, what the state holds and
 * which dialogue lines reached the log. The save folder belongs to the test, so a second StartGame
 * in the same test starts from whatever the first one saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AdventureTests : GameTest {
	[Fact]
	public void NewGameLoadsFishingVillageAndASecondStartContinuesIt() {
		StartGame();
		StartNewGame();
		Assert.True(Program.WaitForRoom("Fishing Village", 20f));
		// The settings are only checked once the save is logged, so they are read after they have
		// been written.
		RunUntil(() => log.Contains("State saved"), 5f, "state not saved");
		Assert.True((bool)State.GameSettings["gameInProgress"]);
		Assert.Equal(1, State.NumAdventures);
		NoErrors();

		// Same save folder as before, so this start finds the game in progress and returns to the
		// saved room.
		StartGame();
		Assert.True((bool)State.GameSettings["gameInProgress"]);
		Assert.Equal("Fishing Village", State.GameSettings["savedRoom"]);
		Assert.True(Program.WaitForRoom("Fishing Village", 20f));
		NoErrors();
	}

	[Fact]
	public void TheBottleStartsNothingUntilTheMaskIsAtIt() {
		// No StartNewGame here, so the mask is never dragged to the bottle before the tap.
		StartGame();
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 15f, "input not enabled");
		Program.Run("tap bottle");
		Program.Wait(8f);
		// Loading a scene makes a "room_" object named for it, so null means the Fishing Village
		// never loaded.
		Assert.Null(GameObject.Find("room_FishingVillage"));
		Assert.False((bool)State.GameSettings["gameInProgress"]);
	}

	[Fact]
	public void TappedCodSwimToTheirWaypointsOnEitherSide() {
		StartGame();
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 15f, "input not enabled");
		Program.Run("tap cod_0");
		Program.Run("tap cod_1");
		Program.Wait(14f);
		Assert.InRange(GameObject.Find("cod_0").transform.position.x, -2750f, -2500f);
		Assert.InRange(GameObject.Find("cod_1").transform.position.x, 2500f, 2750f);
		NoErrors();
	}

	[Fact]
	public void FishingVillageSaysItsFirstLinesInTheChosenLanguage() {
		// The French line is expected to come out tagged FR, "[FR MAPN_0001]".
		StartGame("--language", "FR");
		StartNewGame();
		Assert.True(Program.WaitForRoom("Fishing Village", 20f));
		RunUntil(() => log.Contains("DX MAPN_0001: [FR MAPN_0001]"), 10f, "first line not shown");
		NoErrors();
	}
}

public class FishingVillageTests : GameTest {
	[Fact]
	public void ItsDoorsLeadIntoBakeryAndBlacksmitheryAndBack() {
		StartGame();
		StartNewGame();
		Assert.True(Program.WaitForRoom("Fishing Village", 20f));
		// Input comes back on once the map narrative ends, and only then are the doors tapped.
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 90f, "map narrative did not end");

		foreach (string room in new[] { "Bakery", "Blacksmithery" }) {
			// The door name is the room in lower case plus "Door", for example "bakeryDoor" and
			// "blacksmitheryDoor".
			Program.Run("tap " + room.ToLower() + "Door");
			Assert.True(Program.WaitForRoom(room, 30f), room + " not loaded");
			RunUntil(() => (string)State.GameSettings["savedRoom"] == room, 1f, room + " not saved");
			Program.Wait(15f);
			Program.Run("tap door");
			Assert.True(Program.WaitForRoom("Fishing Village", 30f), "no way back from " + room);
			// Coming back through the door must leave the room just left as the previous room.
			Assert.Equal(room, State.PreviousRoom);
			Program.Wait(5f);
		}

		// A second door tapped while the first still opens is the one entered, tapped again or not.
		Program.Run("tap bakeryDoor");
		Program.Run("tap blacksmitheryDoor");
		Program.Run("tap blacksmitheryDoor");
		Assert.True(Program.WaitForRoom("Blacksmithery", 30f), "the second door was not entered");
		NoErrors();
	}
}

public class CreditsTests : GameTest {
	[Fact]
	public void CreditsRunToTheNextAdventure() {
		StartGame();
		// LoadScene only queues the scene; it is activated at the start of the next frame, and
		// WaitForRoom waits for that.
		UnityEngine.SceneManagement.SceneManager.LoadScene("Credits");
		Assert.True(Program.WaitForRoom("Credits", 5f));
		Assert.True(Program.WaitForRoom("Fishing Village", 90f), string.Join("\n", log));
		NoErrors();
	}
}

public class DemoCreditsTests : GameTest {
	[Fact]
	public void ButtonsOpenTheirPagesAndRestartResetsToTheMainMenu() {
		StartGame();
		// Marks an adventure as started, so the restart has one in progress to end and the count
		// reads 1 afterwards.
		State.GameStarted();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Demo Credits");
		Assert.True(Program.WaitForRoom("Demo Credits", 5f));
		RunUntil(() => BurlyEngine.Manager.InputManager.InputActive, 10f, "input not enabled");

		Program.Run("tap preorderButton");
		Program.Run("tap newsletterButton");
		// The URLs are compared as a sequence, so they must be opened in the order the buttons
		// were tapped.
		Assert.Equal(new[] { "https://store.example/preorder", "https://newsletter.example/signup" }, Application.OpenedURLs);

		Program.Run("tap restartButton");
		Assert.True(Program.WaitForRoom("Main Menu", 10f));
		Assert.False((bool)State.GameSettings["gameInProgress"]);
		Assert.Equal(1, State.NumAdventures);
		NoErrors();
	}
}

public class MapTests : GameTest {
	/// <summary> The icons on the map that the narrative unrolls. </summary>
	string[] IconsOnTheUnrolledMap() {
		// Waiting for the second map line makes sure the icons are read only after the map has
		// unrolled.
		RunUntil(() => log.Contains("DX MAPN_0002: [EN MAPN_0002]"), 60f, "the map was not unrolled");
		return GameObject.Find("map(Clone)").GetComponentsInChildren<SVGImporter.SVGRenderer>()
			.Where(icon => icon.enabled && icon.name.EndsWith("Icon")).Select(icon => icon.name).ToArray();
	}

	[Fact]
	public void TheFirstAdventureOpensWithTheMapNarrativeOnceOnAMapWithNoIcon() {
		StartGame();
		StartNewGame();
		Assert.True(Program.WaitForRoom("Fishing Village", 20f));
		Assert.Empty(IconsOnTheUnrolledMap());
		RunUntil(() => (bool)State.GetValue("FishingVillage", "didMapNarrative"), 90f, "map narrative did not end");
		Assert.Equal(new[] { "MAPN_0001", "MAPN_0002", "MAPN_0003", "MAPN_0004", "MAPN_0005" },
		             log.FindAll(line => line.StartsWith("DX MAPN")).ConvertAll(line => line.Substring(3, 9)));
		NoErrors();

		// The save is kept and the log cleared, so any MAPN line after this point would mean the
		// narrative played a second time.
		StartGame();
		Assert.True(Program.WaitForRoom("Fishing Village", 20f));
		Program.Wait(20f);
		Assert.DoesNotContain(log, line => line.StartsWith("DX MAPN"));
	}

	[Fact]
	public void TheMapShowsTheIconOfTheDraugWhoseRaceWasWon() {
		StartGame();
		// Both flags are set before the new game starts, so the map reads them when it unrolls.
		State.VisitedScenes["TheDraug"] = true;
		State.VisitedPaths["wonDraugRace"] = true;
		StartNewGame();
		Assert.Equal(new[] { "draugIcon" }, IconsOnTheUnrolledMap());
		NoErrors();
	}
}

public class ShopTests : GameTest {
	void Enter(string room) {
		UnityEngine.SceneManagement.SceneManager.LoadScene(room);
		Assert.True(Program.WaitForRoom(room, 5f));
		Program.Wait(10f);
	}

	[Fact]
	public void TheBakerTellsHisStoryThenItsRepriseAndALaterAdventureItsReplay() {
		StartGame();
		State.GameStarted();
		Enter("Bakery");
		// Before the baker is tapped, all three brothers must be standing at the Door waypoints.
		Assert.True(BurlyMen.Manager.AtPositions(BurlyMask.Manager.BurlyWaypoints["Door"]), "not all three brothers came in");
		Program.Run("tap baker");
		RunUntil(() => (bool)State.GetValue("Bakery", "talkedToBaker"), 60f, "narrative did not end");
		Assert.Contains("DX BAKE_0001: [EN BAKE_0001]", log);
		Program.Wait(3f);
		Program.Run("tap baker");
		RunUntil(() => log.Contains("DX BKRP_0001: [EN BKRP_0001]"), 20f, "no reprise");

		// A second GameStarted counts as a later adventure, and in that one the baker gives the
		// replay instead of the first story.
		State.GameStarted();
		Enter("Bakery");
		Program.Run("tap baker");
		RunUntil(() => (bool)State.GetValue("Bakery", "talkedToBakerReplay"), 60f, "replay did not end");
		Assert.Contains("DX BAKR_0001: [EN BAKR_0001]", log);
		NoErrors();
	}

	[Fact]
	public void TheBlacksmithTellsHisStory() {
		StartGame();
		State.GameStarted();
		Enter("Blacksmithery");
		Program.Run("tap blacksmith");
		RunUntil(() => (bool)State.GetValue("Blacksmithery", "talkedToBlacksmith"), 60f, "narrative did not end");
		Assert.Contains("DX BLAK_0001: [EN BLAK_0001]", log);
		NoErrors();
	}
}

public class TemplateRoomTests : GameTest {
	[Fact]
	public void TestRoomAndRoomTemplateLoad() {
		StartGame();
		foreach (string room in new[] { "Test Room", "Room Template" }) {
			// These rooms are loaded with the start program's "load" command instead of through
			// SceneManager.
			Program.Run("load " + room);
			Assert.True(Program.WaitForRoom(room, 5f));
			Program.Wait(5f);
		}
		NoErrors();
	}
}
