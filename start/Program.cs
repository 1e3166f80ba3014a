// Example host for the game on the Unity stand-in (stubs/): it makes the first scene, pumps
// frames, feeds the touches given on the command line or in an input file, and prints each room
// loaded, each dialogue line shown and each time the state is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Program {
	const float FrameTime = 1f / 30f;

	/// <summary> Arrays whose scenes hold more than the stand-in's three entries. </summary>
	static readonly Dictionary<string, int> SceneArrays = new Dictionary<string, int> {
		{ "rainLines", 38 }, { "mermaids", 6 }, { "slides", 8 },
	};

	/// <summary> Numbers that scenes set and that the stand-in would leave at zero, by field name. </summary>
	static readonly Dictionary<string, float> SceneNumbers = new Dictionary<string, float> {
		{ "numSeabirds", 5 }, { "seabirdScale", 1 },
	};

	/// <summary>
	/// Where scenes place objects, by name, or by room and name: the storm's row of mermaids and its shield, the brothers in
	/// their group (the first walker on the right), the Main Menu's bottle at its stop, the Draug at the brothers' height and
	/// in front of them, and The Draug's race zones, rear to front.
	/// </summary>
	static readonly Dictionary<string, Vector3> ScenePositions = new Dictionary<string, Vector3> {
		{ "mermaids_0", new Vector2(-364.5f, 0f) }, { "mermaids_1", new Vector2(0f, 0f) }, { "mermaids_2", new Vector2(365.5f, 0f) },
		{ "mermaids_3", new Vector2(730.5f, 0f) }, { "mermaids_4", new Vector2(1095.5f, 0f) }, { "mermaids_5", new Vector2(1460.5f, 0f) },
		{ "shield", Vector2.zero },
		{ "hastyBeard", new Vector2(-60f, 0f) }, { "braveBeard", Vector2.zero }, { "steadyBeard", new Vector2(60f, 0f) },
		{ "room_MainMenu/bottle", new Vector2(1536f, 0f) }, { "draug", new Vector3(0f, -259f, -1f) },
		{ "raceZones_0", new Vector2(0f, -259f) }, { "raceZones_1", new Vector2(230f, -259f) }, { "raceZones_2", new Vector2(460f, -259f) },
	};

	/// <summary> The colliders that scenes fit to their art, by name or by room and name. </summary>
	static readonly Dictionary<string, Vector2> SceneSizes = new Dictionary<string, Vector2> {
		{ "room_MainMenu/bottle", new Vector2(200f, 400f) }, { "draug", new Vector2(500f, 450f) },
		{ "raceZones_0", new Vector2(230f, 1536f) }, { "raceZones_1", new Vector2(230f, 1536f) }, { "raceZones_2", new Vector2(230f, 1536f) },
	};

	/// <summary> Objects that scenes flip to face right (a negative x scale, as a flipped sprite has), by room and name. </summary>
	static readonly HashSet<string> SceneFlipped = new HashSet<string> { "room_MainMenu/cod_1" };

	/// <summary> Where each door leads, by the door's name in its room. </summary>
	static readonly Dictionary<string, string> DoorDestinations = new Dictionary<string, string> {
		{ "bakeryDoor", "Bakery" }, { "blacksmitheryDoor", "Blacksmithery" }, { "chickenShedDoor", "Chicken Shed" },
		{ "coffeeShopDoor", "Coffee Shop" }, { "door", "Fishing Village" },
	};

	/// <summary> Objects whose touches their room hears, by name in the room; cod, seabirds, fire and loaves hear their own. The mask and The Draug's racers add theirs. </summary>
	static readonly HashSet<string> TouchListeners = new HashSet<string> {
		"cod_0", "cod_1", "room_MainMenu/bottle", "boat", "bakeryDoor", "blacksmitheryDoor", "chickenShedDoor", "coffeeShopDoor", "codRack", "musician",
		"baker", "door", "tongs", "hammer", "blacksmith", "preorderButton", "restartButton", "newsletterButton", "draug", "raft",
	};

	/// <summary> The world size of a room, which its collider spans. </summary>
	static readonly Vector2 RoomSize = new Vector2(6144f, 1536f);

	/// <summary> The start's options for what the BurlyEngine prefab sets, and its fields they set. </summary>
	static readonly Dictionary<string, string> EngineOptions = new Dictionary<string, string> {
		{ "--language", "languageCode" }, { "--test-build", "testBuild" }, { "--festival-build", "festivalBuild" }, { "--festival-submission", "festivalSubmission" },
	};

	static readonly Dictionary<string, object> engineSettings = new Dictionary<string, object>();

	static string savePath;
	static DateTime lastSave;

	/// <summary>
	/// Starts the engine afresh, adds what the scenes would hold to each object the stand-in
	/// makes, and loads the first scene (the splash screen). The options set the BurlyEngine
	/// prefab: --language CODE, --test-build, --festival-build, --festival-submission.
	/// </summary>
	public static void Setup(Action<string> output, params string[] options) {
		engineSettings.Clear();
		for (int i = 0; i < options.Length; i++) {
			if (!EngineOptions.TryGetValue(options[i], out string field))
				throw new ArgumentException("unknown option: " + options[i]);
			engineSettings[field] = options[i] == "--language" ? options[++i] : (object)true;
		}
		// The player loads the game's scripts before the first scene.
		AppDomain.CurrentDomain.Load(typeof(SplashScreen).Assembly.GetName());
		Player.Reset();
		Player.Output = output;
		Player.Dressing = Dress;
		Player.AnimationEvents["RaiseArms"] = "FiddleAppears";
		Player.ArrayLength = (owner, field) => SceneArrays.TryGetValue(field, out int length) ? length : 3;
		savePath = Path.Combine(Application.persistentDataPath, "savedGame.json");
		lastSave = File.Exists(savePath) ? File.GetLastWriteTimeUtc(savePath) : DateTime.MinValue;
		SceneManager.LoadScene(0);
	}

	/// <summary> The scene data: touch listeners and colliders where rooms are touched, vector art, animation and sound on every object, cameras where the game needs them. </summary>
	static void Dress(GameObject g) {
		string inRoom = g.transform.parent?.name + "/" + g.name;
		bool hearsOwnTouches = g.GetComponent<Cod>() != null || g.GetComponent<Seabird>() != null || g.GetComponent<Fire>() != null || g.GetComponent<Loaf>() != null;
		if (g.GetComponent<TouchListener>() == null && (TouchListeners.Contains(g.name) || TouchListeners.Contains(inRoom) || hearsOwnTouches)) g.AddComponent<TouchListener>();
		// Outside the rooms and the mask, only the brothers and what hears touches hold a collider a touch can meet: the engine's
		// managers, cameras and dialogue hold none.
		if (g.transform.root.GetComponent<Room>() == null && g.transform.root.GetComponent<BurlyMask>() == null && g.GetComponent<Actor>() == null && g.GetComponent<TouchListener>() == null)
			g.GetComponent<Collider2D>().enabled = false;
		if (g.GetComponent<Animation>() == null) g.AddComponent<Animation>();
		if (g.GetComponent<SVGImporter.SVGRenderer>() == null) g.AddComponent<SVGImporter.SVGRenderer>();
		if (g.GetComponent<AudioSource>() == null && !PartOfEngine(g.transform))
			g.AddComponent<AudioSource>();
		if (g.GetComponent<AudioSource>() != null && g.GetComponent<AudioSource>().clip == null)
			g.GetComponent<AudioSource>().clip = new AudioClip { name = g.name };
		if (g.GetComponent<Actor>() != null && g.GetComponent<Animator>() == null) g.AddComponent<Animator>();
		foreach (MonoBehaviour behaviour in g.GetComponents<MonoBehaviour>())
			foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
				if ((field.FieldType == typeof(int) || field.FieldType == typeof(float)) && SceneNumbers.TryGetValue(field.Name, out float number))
					field.SetValue(behaviour, Convert.ChangeType(number, field.FieldType));
				// Curves set in a scene run from 0 to 1, easing in and out.
				else if (field.FieldType == typeof(AnimationCurve) && ((AnimationCurve)field.GetValue(behaviour))?.length == 0)
					field.SetValue(behaviour, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
		if (g.GetComponent<BurlyEngine>() != null)
			foreach (var setting in engineSettings)
				typeof(BurlyEngine).GetField(setting.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.GetComponent<BurlyEngine>(), setting.Value);
		if (g.GetComponent<Door>() != null && DoorDestinations.TryGetValue(g.name, out string destination))
			typeof(Door).GetField("destination", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.GetComponent<Door>(), destination);
		if (g.GetComponent<Room>() != null)
			g.GetComponent<BoxCollider2D>().size = RoomSize;
		if (ScenePositions.TryGetValue(inRoom, out Vector3 position) || ScenePositions.TryGetValue(g.name, out position))
			g.transform.position = position;
		if (SceneFlipped.Contains(inRoom))
			g.transform.localScale = new Vector3(-1f, 1f, 1f);
		if (SceneSizes.TryGetValue(inRoom, out Vector2 size) || SceneSizes.TryGetValue(g.name, out size))
			g.GetComponent<BoxCollider2D>().size = size;
		// The map's icons start hidden; the map shows those of the scenes visited.
		if (g.name.EndsWith("Icon") && g.transform.parent?.GetComponent<Map>() != null)
			g.GetComponent<SVGImporter.SVGRenderer>().enabled = g.GetComponent<SpriteRenderer>().enabled = false;
		MaskShape shape = g.GetComponent<MaskShape>();
		if (shape != null && shape.MaskLeft != null)
			typeof(MaskHalf).GetField("isLeftHalf", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shape.MaskLeft, true);
		// The halves hold the window's edges, 150 units either side of its middle; each is touched on a strip
		// 100 units wide, as high as the screen.
		if (shape != null && shape.MaskLeft != null && shape.MaskRight != null)
			foreach (MaskHalf half in new[] { shape.MaskLeft, shape.MaskRight }) {
				half.transform.localPosition = new Vector3(half == shape.MaskLeft ? -150f : 150f, 0f, 0f);
				half.GetComponent<BoxCollider2D>().size = new Vector2(100f, 1536f);
			}
		// Between the halves stands the gap filler, a blank sprite one unit wide that stretches over the gap.
		if (shape != null && shape.MaskLeft != null && shape.MaskRight != null) {
			GameObject filler = new GameObject("gapFiller", typeof(SpriteRenderer));
			filler.transform.SetParent(g.transform, false);
			filler.GetComponent<SpriteRenderer>().sprite = new Sprite { rect = new Rect(0f, 0f, 100f, 100f) };
			ExpandToFillGap gap = filler.AddComponent<ExpandToFillGap>();
			foreach (string side in new[] { "leftHalf", "rightHalf" }) {
				FieldInfo field = typeof(ExpandToFillGap).GetField(side, BindingFlags.NonPublic | BindingFlags.Instance);
				UnityEngine.Object.DestroyImmediate(((Component)field.GetValue(gap)).gameObject);
				field.SetValue(gap, side == "leftHalf" ? shape.MaskLeft : shape.MaskRight);
			}
		}
		// The storm's rain splashes over the room's own shield.
		TheMermaids mermaidsRoom = g.transform.parent != null ? g.transform.parent.GetComponent<TheMermaids>() : null;
		if (g.GetComponent<RainStorm>() != null && mermaidsRoom != null)
			typeof(RainStorm).GetField("shield", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.GetComponent<RainStorm>(),
				typeof(TheMermaids).GetField("shield", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mermaidsRoom));
		if (g.GetComponent<BurlyCamera>() != null) {
			if (g.GetComponent<Camera>() == null) g.AddComponent<Camera>();
			g.tag = "MainCamera";
			// The pillarbox camera starts off; the camera turns it on for a screen wider than its view.
			((Camera)typeof(BurlyCamera).GetField("pillarboxCamera", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g.GetComponent<BurlyCamera>())).gameObject.SetActive(false);
		}
	}

	/// <summary> The engine's own objects (the mask, the dialogue and the camera) carry no sound. </summary>
	static bool PartOfEngine(Transform t) {
		for (; t != null; t = t.parent)
			if (t.GetComponent<BurlyMask>() != null || t.GetComponent<DXMan>() != null || t.GetComponent<BurlyCamera>() != null || t.GetComponent<BurlyEngine>() != null)
				return true;
		return false;
	}

	/// <summary> Runs one frame and prints a save when the save file changed. </summary>
	public static void Frame() {
		Player.Frame(FrameTime);
		if (File.Exists(savePath) && File.GetLastWriteTimeUtc(savePath) != lastSave) {
			lastSave = File.GetLastWriteTimeUtc(savePath);
			Player.Log("State saved");
		}
	}

	public static void Wait(float seconds) {
		for (float t = 0f; t < seconds; t += FrameTime)
			Frame();
	}

	/// <summary> Runs until the room's object exists, for at most maxSeconds. </summary>
	public static bool WaitForRoom(string room, float maxSeconds = 120f) {
		for (float t = 0f; t < maxSeconds; t += FrameTime) {
			if (GameObject.Find("room_" + room.Replace(" ", "")) != null)
				return true;
			Frame();
		}
		return false;
	}

	/// <summary> A screen point: "x y", or the name of an object to touch in its middle. </summary>
	static Vector2 Point(string[] words, int at, out int next) {
		if (at + 1 < words.Length && float.TryParse(words[at], out float x) && float.TryParse(words[at + 1], out float y)) {
			next = at + 2;
			return new Vector2(x, y);
		}
		next = at + 1;
		GameObject target = GameObject.Find(words[at]);
		if (target == null)
			throw new ArgumentException("no object named " + words[at]);
		return Player.ScreenPointOf(target);
	}

	/// <summary>
	/// One command: "tap x y" or "tap name"; "drag from to [seconds]" with points as in tap, held
	/// at the end for the seconds; "key name" presses a key; "wait seconds"; "load name" leaves
	/// the room for the named scene; "room name" waits for the room to load.
	/// </summary>
	public static void Run(string command) {
		string[] words = command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return;
		Player.Log("> " + command);
		switch (words[0]) {
			case "tap":
				Player.Tap(Point(words, 1, out _));
				Wait(0.2f);
				break;
			case "drag":
				Vector2 from = Point(words, 1, out int next);
				Vector2 to = Point(words, next, out next);
				float hold = next < words.Length ? float.Parse(words[next]) : 0f;
				Player.Drag(from, to, 15, (int)(hold / FrameTime));
				Wait(0.7f + hold);
				break;
			case "key":
				Player.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				Wait(0.2f);
				break;
			case "wait":
				Wait(float.Parse(words[1]));
				break;
			case "load":
				BurlyEngine.Manager.StateManager.LoadAndActivateRoom(string.Join(" ", words.Skip(1)));
				Wait(0.1f);
				break;
			case "room":
				if (!WaitForRoom(string.Join(" ", words.Skip(1))))
					Player.Log("room not loaded: " + string.Join(" ", words.Skip(1)));
				break;
			default:
				throw new ArgumentException("unknown command: " + command);
		}
	}

	/// <summary> Arguments: the options, then an input file of commands or the commands themselves separated by ";". </summary>
	public static int Main(string[] args) {
		int options = 0;
		while (options < args.Length && EngineOptions.ContainsKey(args[options]))
			options += args[options] == "--language" ? 2 : 1;
		Setup(Console.WriteLine, args.Take(options).ToArray());
		string input = string.Join(" ", args.Skip(options));
		string[] commands = File.Exists(input) ? File.ReadAllLines(input) : input.Split(';');
		Wait(1f);
		foreach (string command in commands)
			Run(command.Trim());
		return Player.Errors.Count == 0 ? 0 : 1;
	}
}
