using UnityEngine;

/// <summary>
/// Persistent pause menu, made by BurlyEngine. Escape opens and closes it. While it is open the
/// game's time stands still, sound effects pause, input is off and its child objects show.
/// </summary>
public class PauseMenu : MonoBehaviour {
	private          static   PauseMenu  pauseMenu;
	private          static   bool       active;
	
	private          bool     inputWasActive;
	private          float    timeScale;
	
	private void Awake() {
		pauseMenu = this;
		DontDestroyOnLoad(gameObject);
		ShowMenu(false);
	}
	
	private void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (active) {
				Resume();
			} else {
				Pause();
			}
		}
	}
	
	private void Pause() {
		InputMan inputMan  = BurlyEngine.Manager.InputManager;
		
		active             = true;
		inputWasActive     = inputMan.InputActive;
		inputMan.DisableInput();
		timeScale          = Time.timeScale;
		Time.timeScale     = 0.0f;
		SFXMan.Manager.Pause();
		ShowMenu(true);
	}
	
	private void Resume() {
		active             = false;
		Time.timeScale     = timeScale;
		SFXMan.Manager.Resume();
		if (inputWasActive) {
			BurlyEngine.Manager.InputManager.EnableInput();
		}
		ShowMenu(false);
	}
	
	private void ShowMenu(bool show) {
		foreach (Transform child in transform) {
			child.gameObject.SetActive(show);
		}
	}
	
	/// <summary>
	/// Goes to the room the game was last saved in. From the main menu the saved game is already
	/// loaded (RestoringSavedGame); otherwise the state goes back to the saved one first.
	/// </summary>
	public void ReturnToSavedRoom() {
		StateMan stateMan = BurlyEngine.Manager.StateManager;
		
		if (active) {
			Resume();
		}
		if (!RestoringSavedGame) {
			stateMan.RestoreSavedGame();
		}
		RestoringSavedGame = false;
		stateMan.LoadAndActivateRoom((string)stateMan.GameSettings["savedRoom"]);
	}
	
	// getters and setters
	
	public static PauseMenu Manager {
		get { return pauseMenu; }
	}
	
	public static bool Active {
		get { return active; }
	}
	
	public static bool RestoringSavedGame { get; set; }
}
