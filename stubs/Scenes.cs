// Stands in for the Unity engine's scenes, resources, application and screen. Scenes are not files:
// loading one makes a GameObject named "room_" + the scene name holding the game's class named as the
// scene without spaces, filled with placeholders as a scene file would be.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {

	/// <summary> A load in progress. </summary>
	public class AsyncOperation : YieldInstruction {
		internal bool done;
		public bool allowSceneActivation { get; set; } = true;
		public bool isDone => done;
		/// <summary> 0.9 once loaded and waiting for activation, 1 when done. </summary>
		public float progress => done ? 1f : 0.9f;
	}

	/// <summary> A text file among the resources. </summary>
	public class TextAsset : Object {
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; } = string.Empty;
	}

	/// <summary> Loads the game's resources from the Resources folder beside the program. </summary>
	public static class Resources {
		/// <summary> A text asset from Resources/&lt;path&gt;.txt, or null; other types come as blank assets. </summary>
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type) {
			if (type == typeof(TextAsset) || type == typeof(Object)) {
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
				return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
			}
			var asset = (Object)Activator.CreateInstance(type);
			asset.name = Path.GetFileName(path);
			return asset;
		}
		public static void UnloadUnusedAssets() { }
	}

	public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer, Android, WindowsEditor, OSXEditor }

	/// <summary> The running program. </summary>
	public static class Application {
		static string dataPath;
		/// <summary> A folder that keeps the game's saves; the host may point it elsewhere. </summary>
		public static string persistentDataPath {
			get { Directory.CreateDirectory(dataPath ??= Path.Combine(Path.GetTempPath(), "game-data")); return dataPath; }
			set => dataPath = value;
		}
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isMobilePlatform => false;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static readonly List<string> OpenedURLs = new List<string>();
		public static void OpenURL(string url) { OpenedURLs.Add(url); Player.Log("OpenURL " + url); }
		public static void CaptureScreenshot(string filename) { Player.Log("CaptureScreenshot " + filename); }
		public static void Quit() { Player.Log("Quit"); }
	}

	public struct Resolution {
		public int width, height, refreshRate;
	}

	/// <summary> The window, 1920 by 1080 unless set. </summary>
	public static class Screen {
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public static class QualitySettings {
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; }
	}
}

namespace UnityEngine.SceneManagement {

	public enum LoadSceneMode { Single, Additive }

	/// <summary> A loaded scene. </summary>
	public struct Scene {
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded { get { string n = name; return SceneManager.loaded.Any(s => s.name == n); } }
		public bool IsValid() => name != null;
	}

	/// <summary> Loads scenes by name or build index; a load takes effect at the start of the next frame. </summary>
	public static class SceneManager {
		/// <summary> The scenes by build index. Index 0 is the splash screen, 1 the main menu. </summary>
		public static readonly List<string> BuildScenes = new List<string> { "Splash Screen", "Main Menu" };
		internal static readonly List<Scene> loaded = new List<Scene>();
		static readonly List<(Scene scene, LoadSceneMode mode, AsyncOperation op)> pending = new List<(Scene, LoadSceneMode, AsyncOperation)>();
		static readonly Dictionary<GameObject, Scene> owners = new Dictionary<GameObject, Scene>();
		static Scene active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => active;
		public static int sceneCount => loaded.Count;

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneBuildIndex, mode); }
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
			LoadSceneAsync(BuildScenes[sceneBuildIndex], mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			var op = new AsyncOperation();
			int index = BuildScenes.IndexOf(sceneName);
			if (index < 0) { BuildScenes.Add(sceneName); index = BuildScenes.Count - 1; }
			pending.Add((new Scene { name = sceneName, buildIndex = index }, mode, op));
			return op;
		}

		/// <summary> Removes the scene's objects. </summary>
		public static bool UnloadScene(string sceneName) {
			pending.RemoveAll(p => p.scene.name == sceneName);
			foreach (var pair in owners.ToArray())
				if (pair.Value.name == sceneName && !pair.Key.persistent && pair.Key.transform.parent == null)
					Object.Destroy(pair.Key);
			return loaded.RemoveAll(s => s.name == sceneName) > 0;
		}

		internal static Scene SceneOf(GameObject g) {
			g = g.transform.root.gameObject;
			return owners.TryGetValue(g, out Scene s) ? s : active;
		}

		internal static void Reset() { loaded.Clear(); pending.Clear(); owners.Clear(); active = default; BuildScenes.RemoveRange(2, BuildScenes.Count - 2); }

		/// <summary> Activates the loads that are allowed to, in order. </summary>
		internal static void Process() {
			while (pending.Count > 0 && pending[0].op.allowSceneActivation) {
				var (scene, mode, op) = pending[0];
				pending.RemoveAt(0);
				if (mode == LoadSceneMode.Single) {
					foreach (GameObject g in Player.Objects.ToArray())
						if (!g.destroyed && g.transform.parent == null && !g.persistent)
							Object.DestroyImmediate(g);
					loaded.Clear();
				}
				foreach (GameObject g in Player.Objects)
					if (g.transform.parent == null && !owners.ContainsKey(g)) owners[g] = active;
				loaded.Add(scene);
				if (mode == LoadSceneMode.Single) active = scene;
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(scene.name.Replace(" ", ""))).FirstOrDefault(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t));
				GameObject room = Placeholders.Make("room_" + scene.name.Replace(" ", ""), type);
				owners[room] = scene;
				op.done = true;
				Player.Log("Scene loaded: " + scene.name);
				sceneLoaded?.Invoke(scene, mode);
			}
		}
	}
}
