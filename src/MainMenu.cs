/*
 * Runs the title room: on entry it picks a saved-game logo sequence, a company-logo intro or a
 * short fade-in, and afterwards waits for touches. Cod touches send a bobbing fish off to one
 * side. A bottle touch, once the mask has reached the "Bottle" waypoint, plays the net scene and
 * loads "Fishing Village". Camera speed is raised in Start and lowered in OnExit.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : Room {
	[SerializeField] private bool skipLogo;
	[SerializeField] private GameObject bbLogo;
	[SerializeField] private Prop bmasLogo;
	[SerializeField] private Prop whiteOverlay;
	[SerializeField] private Cod[] cod;
	[SerializeField] private Bottle bottle;
	[SerializeField] private Prop bottleAndNet;
	[SerializeField] private Prop net;
	/// <summary>
	/// Target X for each cod swim, indexed like the cod array: cod 0 goes to -2750, cod 1 to 2750.
	/// </summary>
	float[] codXWaypoints = new float[] {-2750, 2750};
	[SerializeField] private AudioClip sfxUnderwaterAmbience;
	[SerializeField] private AudioClip mxBottle;
	
	
	protected override void Start() {
		base.Start();
		
		// OnExit multiplies by 0.8, and 1.25 × 0.8 = 1, so the camera is back to its previous
		// speed after leaving.
		camera.MoveSpeed *= 1.25f;
		
		cod[0].GetComponent<TouchListener>().OnTouch = this.OnTouch_Cod01;
		cod[1].GetComponent<TouchListener>().OnTouch = this.OnTouch_Cod02;
		bottle.GetComponent<TouchListener>().OnTouch = this.OnTouch_Bottle;
	}
    
    protected override void OnEnter() {
		base.OnEnter();
		
		net.Hide();
		
		// The setting must hold a boxed bool; a saved game skips the intro and tutorial entirely.
		if ((bool)burlyEngine.StateManager.GameSettings["gameInProgress"]) {
			StartCoroutine(Scene_RestoreSavedGame());
		} else { 
			bmasLogo.Disable();
			whiteOverlay.Disable();
			
			// The full logo intro plays only on a first entry with skipLogo off.
			if (skipLogo || stateMan.PreviousRoom != null) {
				StartCoroutine(EnterFromOtherRoom());
			} else {
				StartCoroutine(Scene_CompanyLogo());
			}
		}
    }
    
    protected override void OnExit() {
    	base.OnExit();
    	
    	camera.MoveSpeed *= 0.8f;
    }
	
	private void OnTouch_Cod01(TouchInfo touch) {
		// Touches on a fish that is not bobbing are ignored, so a swim in progress is not
		// restarted.
		if (cod[0].IsBobbing) {
			StartCoroutine(cod[0].SwimTo(new Vector2(codXWaypoints[0], cod[0].Y), true));
		}
	}
	
	private void OnTouch_Cod02(TouchInfo touch) {
		if (cod[1].IsBobbing) {
			StartCoroutine(cod[1].SwimTo(new Vector2(codXWaypoints[1], cod[1].Y), true));
		}
	}
	
	private void OnTouch_Bottle(TouchInfo touch) {
		// The bottle responds only once the mask has reached the "Bottle" waypoint.
		if (burlyMask.AtWaypoint("Bottle")) {
			StartCoroutine(MoveNetOffScreen());
		}
	}
    
    private IEnumerator EnterFromOtherRoom() {
		burlyMask.FillScreenWithColor();
		StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.75f, 1f, true));
		
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(1));
		
		burlyMask.StartTutorial("playerHasDragged");
		inputMan.EnableInput();
    }
    
    private IEnumerator MoveNetOffScreen() {
    	inputMan.DisableInput();
    	yield return StartCoroutine(burlyMask.WaitForMaskMove());
    	
    	// X positions are captured once so the later vertical moves keep the mask on a fixed
    	// column.
    	float bottleAndNetX = bottleAndNet.X;
    	float burlyMaskX = burlyMask.X;
    	mxMan.Play(mxBottle);
    	net.Show();
    	yield return StartCoroutine(net.CoPlayAnimation());
    	// The net and mask rise 50 then drop 25 together, ending 25 above where they started.
    	StartCoroutine(net.MoveTo(new Vector2(net.X, net.Y + 50f), 0.5f));
    	yield return StartCoroutine(burlyMask.MoveTo(new Vector2(burlyMaskX, burlyMask.Y + 50f), 0.5f));
    	StartCoroutine(net.MoveTo(new Vector2(net.X, net.Y - 25f), 1f));
    	yield return StartCoroutine(burlyMask.MoveTo(new Vector2(burlyMaskX, burlyMask.Y - 25f), 1f));
  
    	bottle.StopAnimAtCurrent();
    	// Bottle, mask and ambience fade all run 4.5 seconds, so the room changes only when the
    	// mask reaches Y 2112.
    	StartCoroutine(bottleAndNet.MoveTo(new Vector2(bottleAndNetX, 2112f), 4.5f));
    	StartCoroutine(bottle.MoveToLocal(new Vector2(bottle.LocalX, bottle.LocalY - 200), 0.5f));
		StartCoroutine(mxMan.FadeOut(sfxUnderwaterAmbience, 4.5f, true, true));
    	yield return StartCoroutine(burlyMask.MoveTo(new Vector2(burlyMaskX, 2112f), 4.5f));
    	stateMan.GameStarted();
    	stateMan.LoadAndActivateRoom("Fishing Village");
    }
    
    private IEnumerator Scene_CompanyLogo() {
		burlyMask.FillScreenWithColor(Color.white);
		bbLogo.SetActive(true);
		StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.75f, 2.5f, true));
		yield return new WaitForSeconds(0.5f);
		
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(3));
		yield return new WaitForSeconds(2);
		
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor(1));
		bbLogo.SetActive(false);
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(2));
		
		// Both intro paths end the same way as EnterFromOtherRoom: drag tutorial, then input on.
		burlyMask.StartTutorial("playerHasDragged");
		inputMan.EnableInput();
    }
    
    private IEnumerator Scene_RestoreSavedGame() {
    	bmasLogo.Enable();
    	whiteOverlay.Enable();
    	// This static flag is set before handing over to the pause menu; input is not re-enabled
    	// in this path.
    	PauseMenu.RestoringSavedGame = true;
    	bmasLogo.Alpha = 0;
    	whiteOverlay.Alpha = 1;
    	
    	yield return new WaitForSeconds(0.5f);
    	
    	yield return StartCoroutine(bmasLogo.FadeIn(2));
    	
    	yield return new WaitForSeconds(2.5f);
    	
    	yield return StartCoroutine(bmasLogo.FadeOut(1));
    	
    	PauseMenu.Manager.ReturnToSavedRoom();
    }
}
