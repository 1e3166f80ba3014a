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
	static readonly Dictionary<string, int> SceneNumbers = new Dictionary<string, int> {
		{ "numSeabirds", 5 },
	};

	/// <summary> Where scenes place objects, by name: the storm's row of mermaids and its shield, and the brothers in their group, the first walker on the right. </summary>
	static readonly Dictionary<string, Vector2> ScenePositions = new Dictionary<string, Vector2> {
		{ "mermaids_0", new Vector2(-364.5f, 0f) }, { "mermaids_1", new Vector2(0f, 0f) }, { "mermaids_2", new Vector2(365.5f, 0f) },
		{ "mermaids_3", new Vector2(730.5f, 0f) }, { "mermaids_4", new Vector2(1095.5f, 0f) }, { "mermaids_5", new Vector2(1460.5f, 0f) },
		{ "shield", Vector2.zero },
		{ "hastyBeard", new Vector2(-60f, 0f) }, { "braveBeard", Vector2.zero }, { "steadyBeard", new Vector2(60f, 0f) },
	};

	/// <summary> Where each door leads, by the door's name in its room. </summary>
	static readonly Dictionary<string, string> DoorDestinations = new Dictionary<string, string> {
		{ "bakeryDoor", "Bakery" }, { "blacksmitheryDoor", "Blacksmithery" }, { "door", "Fishing Village" },
	};

	/// <summary> Objects a scene gives no touch listener (the brothers get theirs from The Draug's race; the storm's screen-wide quads let touches through). </summary>
	static readonly HashSet<string> NoTouchListener = new HashSet<string> {
		"steadyBeard", "braveBeard", "hastyBeard", "stormQuad", "stormMask",
	};

	/// <summary> The world size of a room, which its collider spans. </summary>
	static readonly Vector2 RoomSize = new Vector2(6144f, 1536f);

	static string savePath;
	static DateTime lastSave;

	/// <summary>
	/// Starts the engine afresh, adds what the scenes would hold to each object the stand-in
	/// makes, and loads the first scene (the splash screen).
	/// </summary>
	public static void Setup(Action<string> output) {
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

	/// <summary> The scene data: touch listeners, vector art, animation and sound on every object, cameras where the game needs them. </summary>
	static void Dress(GameObject g) {
		// A mask half is touched through the mask's own listener, so it holds none itself.
		if (g.GetComponent<TouchListener>() == null && g.GetComponent<MaskHalf>() == null && !NoTouchListener.Contains(g.name)) g.AddComponent<TouchListener>();
		if (g.GetComponent<Animation>() == null) g.AddComponent<Animation>();
		if (g.GetComponent<SVGImporter.SVGRenderer>() == null) g.AddComponent<SVGImporter.SVGRenderer>();
		if (g.GetComponent<AudioSource>() == null && !PartOfEngine(g.transform))
			g.AddComponent<AudioSource>();
		if (g.GetComponent<AudioSource>() != null && g.GetComponent<AudioSource>().clip == null)
			g.GetComponent<AudioSource>().clip = new AudioClip { name = g.name };
		if (g.GetComponent<Actor>() != null && g.GetComponent<Animator>() == null) g.AddComponent<Animator>();
		foreach (MonoBehaviour behaviour in g.GetComponents<MonoBehaviour>())
			foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
				if (field.FieldType == typeof(int) && SceneNumbers.TryGetValue(field.Name, out int number))
					field.SetValue(behaviour, number);
		if (g.GetComponent<Door>() != null && DoorDestinations.TryGetValue(g.name, out string destination))
			typeof(Door).GetField("destination", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.GetComponent<Door>(), destination);
		if (g.GetComponent<Room>() != null)
			g.GetComponent<BoxCollider2D>().size = RoomSize;
		if (ScenePositions.TryGetValue(g.name, out Vector2 position))
			g.transform.position = position;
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
		// The storm's rain splashes over the room's own shield.
		TheMermaids mermaidsRoom = g.transform.parent != null ? g.transform.parent.GetComponent<TheMermaids>() : null;
		if (g.GetComponent<RainStorm>() != null && mermaidsRoom != null)
			typeof(RainStorm).GetField("shield", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.GetComponent<RainStorm>(),
				typeof(TheMermaids).GetField("shield", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mermaidsRoom));
		if (g.GetComponent<BurlyCamera>() != null) {
			if (g.GetComponent<Camera>() == null) g.AddComponent<Camera>();
			g.tag = "MainCamera";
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
	/// One command: "tap x y" or "tap name"; "drag from to" with points as in tap; "wait
	/// seconds"; "load name" loads a scene; "room name" waits for the room to load.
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
				Player.Drag(from, Point(words, next, out _), 15);
				Wait(0.7f);
				break;
			case "wait":
				Wait(float.Parse(words[1]));
				break;
			case "load":
				SceneManager.LoadScene(string.Join(" ", words.Skip(1)));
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

	/// <summary> Arguments: an input file of commands, or the commands themselves separated by ";". </summary>
	public static int Main(string[] args) {
		Setup(Console.WriteLine);
		string input = string.Join(" ", args);
		string[] commands = File.Exists(input) ? File.ReadAllLines(input) : input.Split(';');
		Wait(1f);
		foreach (string command in commands)
			Run(command.Trim());
		return Player.Errors.Count == 0 ? 0 : 1;
	}
}
