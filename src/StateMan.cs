using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// Loads and activates rooms and keeps the game state: the settings, each room's values, the
/// visited paths and the visited scenes. The state is saved as JSON in
/// Application.persistentDataPath and read back when the game starts.
/// </summary>
public class StateMan : MonoBehaviour {
	private const    string  saveFileName      = "savedGame.json";
	private const    string  analyticsFileName = "analytics.log";
	private const    string  codeCharacters    = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
	
	private          Dictionary<string, object>                     gameSettings;
	private          Dictionary<string, Dictionary<string, object>> roomStates;
	private          Dictionary<string, bool>                       visitedScenes;
	
	private          GameObject      currentRoom;
	private          string          previousRoom;
	private          AsyncOperation  nextRoom;
	
	private void Awake() {
		RestoreSavedGame();
	}
	
	// Room loading
	//
	
	/// <summary>
	/// Starts loading the room's scene. Without activateWhenLoaded the load is held until one of
	/// the ActivateNextRoom coroutines runs.
	/// </summary>
	public void LoadRoom(string roomName, bool activateWhenLoaded) {
		nextRoom = SceneManager.LoadSceneAsync(roomName);
		nextRoom.allowSceneActivation = false;
		
		if (activateWhenLoaded) {
			StartCoroutine(ActivateNextRoomWhenLoadComplete());
		}
	}
	
	public void LoadAndActivateRoom(string roomName) {
		LoadRoom(roomName, true);
	}
	
	public IEnumerator ActivateNextRoomWhenLoadComplete() {
		return ActivateNextRoom(false);
	}
	
	public IEnumerator ActivateNextRoomAtEndOfFrame() {
		return ActivateNextRoom(true);
	}
	
	/// <summary>
	/// A held load stops at 0.9 progress. The current room exits before activation is allowed; its
	/// OnExit stops the room's coroutines, so a caller running on the room ends there.
	/// </summary>
	private IEnumerator ActivateNextRoom(bool atEndOfFrame) {
		AsyncOperation loading = nextRoom;
		
		while (loading.progress < 0.9f) {
			yield return null;
		}
		
		if (atEndOfFrame) {
			yield return new WaitForEndOfFrame();
		}
		
		if (currentRoom != null) {
			currentRoom.SendMessage("OnExit");
		}
		loading.allowSceneActivation = true;
		
		while (!loading.isDone) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Runs from the room's Awake. After one frame the room's Start has run, so the room is
	/// entered then. A game in progress saves each room it enters, except the main menu; a room
	/// entered after the credits begins a new adventure.
	/// </summary>
	public IEnumerator SetCurrentRoom(GameObject room) {
		currentRoom = room;
		bool isMainMenu = room.GetComponent<MainMenu>() != null;
		
		if (previousRoom == "Credits" && !isMainMenu) {
			gameSettings["numAdventures"] = NumAdventures + 1;
		}
		
		yield return null;
		
		if ((bool)gameSettings["gameInProgress"] && !isMainMenu) {
			gameSettings["savedRoom"] = room.scene.name;
			SaveState();
		}
		
		room.SendMessage("OnEnter");
	}
	
	public void SetPreviousRoom(string roomName) {
		previousRoom = RoomKey(roomName);
	}
	
	// Room state
	//
	
	/// <summary>
	/// Takes a room object name ("room_FishingVillage") or a bare room name. The same dictionary
	/// is returned on every call, so a room writes its values straight into it.
	/// </summary>
	public Dictionary<string, object> GetRoomState(string roomName) {
		string key = RoomKey(roomName);
		Dictionary<string, object> roomState;
		
		if (!roomStates.TryGetValue(key, out roomState)) {
			roomState        = new Dictionary<string, object>();
			roomStates[key]  = roomState;
		}
		return roomState;
	}
	
	public object GetValue(string roomName, string key) {
		return GetRoomState(roomName)[key];
	}
	
	public void SetValue(string roomName, string key, object value) {
		GetRoomState(roomName)[key] = value;
	}
	
	// Game progress
	//
	
	/// <summary>
	/// Each start from the main menu is a new adventure. The adventure code is made once and kept
	/// until a full reset.
	/// </summary>
	public void GameStarted() {
		gameSettings["gameInProgress"] = true;
		gameSettings["numAdventures"]  = NumAdventures + 1;
		
		if ((string)gameSettings["adventureCode"] == string.Empty) {
			char[] code = new char[6];
			for (int i = 0; i < code.Length; i++) {
				code[i] = codeCharacters[UnityEngine.Random.Range(0, codeCharacters.Length)];
			}
			gameSettings["adventureCode"] = new string(code);
		}
	}
	
	/// <summary>
	/// Ends the game in progress and saves. A full reset also forgets the adventures, paths,
	/// scenes, tutorials and adventure code; otherwise those carry over to the next game.
	/// </summary>
	public void ResetGame(bool fullReset) {
		ResetState(fullReset);
		SaveState();
	}
	
	public void SaveState() {
		Dictionary<string, object> saveData = new Dictionary<string, object> {
			{ "GameSettings",  gameSettings },
			{ "RoomStates",    roomStates },
			{ "VisitedScenes", visitedScenes }
		};
		File.WriteAllText(SavePath, JsonSerializer.Serialize(saveData, new JsonSerializerOptions { WriteIndented = true }));
	}
	
	/// <summary>
	/// Replaces the state with the saved game. The save overwrites the defaults key by key, so
	/// keys it lacks keep their defaults; with no save the state is the default one.
	/// </summary>
	public void RestoreSavedGame() {
		ResetState(true);
		
		if (File.Exists(SavePath)) {
			LoadState();
		}
	}
	
	private void LoadState() {
		using (JsonDocument saveData = JsonDocument.Parse(File.ReadAllText(SavePath))) {
			JsonElement root = saveData.RootElement;
			
			foreach (JsonProperty setting in root.GetProperty("GameSettings").EnumerateObject()) {
				gameSettings[setting.Name] = FromJson(setting.Value);
			}
			foreach (JsonProperty room in root.GetProperty("RoomStates").EnumerateObject()) {
				Dictionary<string, object> roomState = GetRoomState(room.Name);
				foreach (JsonProperty value in room.Value.EnumerateObject()) {
					roomState[value.Name] = FromJson(value.Value);
				}
			}
			foreach (JsonProperty scene in root.GetProperty("VisitedScenes").EnumerateObject()) {
				visitedScenes[scene.Name] = scene.Value.GetBoolean();
			}
		}
	}
	
	/// <summary>
	/// Records the event locally, one JSON line per event; there is no analytics service.
	/// </summary>
	public void AnalyticsEvent(string eventName, Dictionary<string, object> eventData) {
		Dictionary<string, object> record = new Dictionary<string, object> {
			{ "event", eventName },
			{ "time",  DateTime.UtcNow.ToString("o") },
			{ "data",  eventData }
		};
		File.AppendAllText(Path.Combine(Application.persistentDataPath, analyticsFileName), JsonSerializer.Serialize(record) + "\n");
	}
	
	// Helpers
	//
	
	/// <summary>
	/// Every value the game reads is filled in here, so the casts in the rooms always find a
	/// value. Without fullReset the adventure history and settings are kept.
	/// </summary>
	private void ResetState(bool fullReset) {
		Dictionary<string, object> visitedPaths;
		
		if (fullReset || gameSettings == null) {
			gameSettings  = new Dictionary<string, object> {
				{ "gameInProgress",        false },
				{ "savedRoom",             string.Empty },
				{ "adventureCode",         string.Empty },
				{ "numAdventures",         0 },
				{ "playerHasDragged",      false },
				{ "playerHasDraggedRorbu", false }
			};
			visitedPaths  = Flags("lostDraugRace", "wonDraugRace", "mermaidsBoatSink", "mermaidsDive",
			                      "outwittedTroll", "tossedByTroll", "sealsSpellBreak", "sealsSurface",
			                      "talkedToCow", "udrostRaft", "udrostSink");
			visitedPaths["numEggs"]   = 0;
			visitedPaths["numChicks"] = 0;
			visitedScenes = new Dictionary<string, bool>();
			foreach (string scene in new string[] { "Whale", "TheDraug", "TheKraken", "TrollIsland", "TheUdrost",
			                                        "LeviathanEncounter", "TheMaelstrom", "TheMermaids", "TheSeals",
			                                        "WispsCave", "SjoormAbove", "SjoormBelow" }) {
				visitedScenes[scene] = false;
			}
		} else {
			gameSettings["gameInProgress"] = false;
			gameSettings["savedRoom"]      = string.Empty;
			visitedPaths  = VisitedPaths;
		}
		
		roomStates = new Dictionary<string, Dictionary<string, object>> {
			{ "Bakery",          Flags("talkedToBaker", "talkedToBakerReplay") },
			{ "Blacksmithery",   Flags("talkedToBlacksmith", "talkedToBlacksmithReplay") },
			{ "CoffeeShop",      Flags("talkedToOldBeard", "bookOneLeaningLeft", "bookTwoLeaningLeft", "bookThreeLeaningLeft") },
			{ "FishingVillage",  Flags("didMapNarrative", "talkedToMusician") },
			{ "SjoormEncounter", Flags("aboveBarrels", "aboveRaft", "aboveRock", "belowSeals", "belowWispsUdrostLeviathanMermaids") },
			{ "TheDraug",        Flags("hasLanded", "inRace", "timeHasPassed") },
			{ "TheMermaids",     Flags("introComplete") },
			{ "TheSeals",        Flags("introComplete") },
			{ "TheUdrost",       Flags("introComplete", "raftRevealed") },
			{ "VisitedPaths",    visitedPaths }
		};
	}
	
	private static Dictionary<string, object> Flags(params string[] keys) {
		Dictionary<string, object> flags = new Dictionary<string, object>();
		foreach (string key in keys) {
			flags[key] = false;
		}
		return flags;
	}
	
	private static object FromJson(JsonElement value) {
		switch (value.ValueKind) {
			case JsonValueKind.True:   return true;
			case JsonValueKind.False:  return false;
			case JsonValueKind.Number: return value.TryGetInt32(out int number) ? (object)number : (object)(float)value.GetDouble();
			default:                   return value.GetString();
		}
	}
	
	private static string RoomKey(string roomName) {
		return roomName.StartsWith("room_") ? roomName.Remove(0, 5) : roomName;
	}
	
	private static string SavePath {
		get { return Path.Combine(Application.persistentDataPath, saveFileName); }
	}
	
	// getters and setters
	
	public Dictionary<string, object> GameSettings {
		get { return gameSettings; }
	}
	
	public Dictionary<string, object> VisitedPaths {
		get { return roomStates["VisitedPaths"]; }
	}
	
	public Dictionary<string, bool> VisitedScenes {
		get { return visitedScenes; }
	}
	
	public bool FirstAdventure {
		get { return NumAdventures <= 1; }
	}
	
	public int NumAdventures {
		get { return (int)gameSettings["numAdventures"]; }
	}
	
	public string PreviousRoom {
		get { return previousRoom; }
	}
}
