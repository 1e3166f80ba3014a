using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent engine singleton. Awake keeps it through scene loads, adds the input and state
/// managers and the test-build capture, and creates the per-game singletons that nothing else
/// creates: the pause menu, the mask, the dialogue manager and the camera (which creates the UI
/// camera).
/// </summary>
public class BurlyEngine : MonoBehaviour {
	public delegate  void   LocalizedTextUpdate();
	
	// Assignments in Inspector
	[SerializeField] private  bool         testBuild          = false;
	[SerializeField] private  bool         festivalBuild      = false;
	[SerializeField] private  bool         festivalSubmission = false;
	[SerializeField] private  string       languageCode       = "EN";
	[SerializeField] private  PauseMenu    pauseMenuPrefab;
	[SerializeField] private  BurlyMask    burlyMaskPrefab;
	[SerializeField] private  DXMan        dxManPrefab;
	[SerializeField] private  BurlyCamera  burlyCameraPrefab;
	[SerializeField] private  BurlyCurves  curves;
	
	private          static   BurlyEngine  burlyEngine;
	
	private          InputMan     inputManager;
	private          StateMan     stateManager;
	private          List<LocalizedTextUpdate> localizedTextUpdates = new List<LocalizedTextUpdate>();
	
	private void Awake() {
		burlyEngine   = this;
		DontDestroyOnLoad(gameObject);
		
		inputManager  = gameObject.AddComponent<InputMan>();
		stateManager  = gameObject.AddComponent<StateMan>();
		gameObject.AddComponent<BurlyCapture>();
		
		// The camera comes last: its Awake sets up input with the mask, and its first resolution
		// update reaches the mask and the dialogue manager.
		Instantiate(pauseMenuPrefab);
		DontDestroyOnLoad(Instantiate(burlyMaskPrefab).gameObject);
		DontDestroyOnLoad(Instantiate(dxManPrefab).gameObject);
		Instantiate(burlyCameraPrefab);
	}
	
	// getters and setters
	
	public static BurlyEngine Manager {
		get { return burlyEngine; }
	}
	
	public BurlyCurves Curves {
		get { return curves; }
	}
	
	public InputMan InputManager {
		get { return inputManager; }
	}
	
	public StateMan StateManager {
		get { return stateManager; }
	}
	
	public bool TestBuild {
		get { return testBuild; }
	}
	
	public bool FestivalBuild {
		get { return festivalBuild; }
	}
	
	public bool FestivalSubmission {
		get { return festivalSubmission; }
	}
	
	/// <summary>
	/// Setting a new code runs every registered update, so localized text follows the language.
	/// </summary>
	public string LanguageCode {
		get { return languageCode; }
		set {
			languageCode = value;
			for (int i = 0; i < localizedTextUpdates.Count; i++) {
				localizedTextUpdates[i]();
			}
		}
	}
	
	public List<LocalizedTextUpdate> LocalizedTextUpdates {
		get { return localizedTextUpdates; }
	}
}
