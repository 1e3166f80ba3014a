/*
 * Test-build capture tool. Releasing C saves a numbered screenshot, and releasing V toggles
 * recording, which saves one numbered PNG per frame at a fixed capture framerate.
 */
using UnityEngine;
using System.Collections;

public class BurlyCapture : MonoBehaviour {
	private bool      isRecording = false;
	private int       clipNum     = 0;
	private int       frameNum    = 0;
	private int       frameRate   = 30;
	private int       screenshotNum = 1;
	
	private string    screenshotBaseFilename = "/BMaS_Screenshot_";
	private string    videoBaseFilename      = "/BMaS_Video_";

	private IEnumerator ieCaptureFrames;

	void Start () {
		if (!BurlyEngine.Manager.TestBuild) {
			// Outside test builds only this component is removed, which turns the capture keys
			// off.
			Destroy(this);
		}
	}

	// Update is called once per frame
	void Update () {
		if(Input.GetKeyUp(KeyCode.C)) {
			CaptureScreenshot();
		} else if (Input.GetKeyUp(KeyCode.V)) {
			if (!isRecording) {
				CaptureVideo();
			} else {
				StopCapturingVideo();
			}
		} 
	}
	
	/// <summary>
	/// Zero-pads to six digits, so 42 becomes "000042". Numbers of six or more digits are returned
	/// as they are.
	/// </summary>
	private string ConstructFrameNumber() {
		if (frameNum < 10) {
			return ("00000" + frameNum);
		} else if (frameNum < 100) {
			return ("0000" + frameNum);
		} else if (frameNum < 1000) {
			return ("000" + frameNum);
		} else if (frameNum < 10000) {
			return ("00" + frameNum);
		} else if (frameNum < 100000) {
			return ("0" + frameNum);
		} else {
			return (frameNum.ToString());
		}
	}
	


	void CaptureScreenshot() {
		Application.CaptureScreenshot(screenshotBaseFilename + (screenshotNum) + ".png");
		screenshotNum++;
	}
	
	// Captures Video 
	void CaptureVideo() {
		clipNum++;
		// Each clip gets a new clip number, and its frames restart at 1.
		frameNum  = 1;
		BurlyCursor.disableSoftwareCursor = true;
		QualitySettings.antiAliasing      = 8;
		ieCaptureFrames = CaptureFrames();
		StartCoroutine(ieCaptureFrames);
		isRecording = true;
	}
	
	void StopCapturingVideo(){
		if (ieCaptureFrames != null) {
			StopCoroutine (ieCaptureFrames);
			ieCaptureFrames = null;
		}
		// 0 returns the game clock to real time.
		Time.captureFramerate = 0;
		BurlyCursor.disableSoftwareCursor = false;
		isRecording = false;
	}
	
	IEnumerator CaptureFrames() {
		// Makes game time advance exactly 1/30 second per rendered frame, however slowly saving
		// runs. Each saved image is then one frame of 30 fps video.
		Time.captureFramerate = frameRate;
	
		while (true) {
			
			// Waits until the frame has finished rendering before saving it.
			yield return new WaitForEndOfFrame();
			
			Application.CaptureScreenshot(videoBaseFilename + clipNum + "_" + ConstructFrameNumber() + ".png");
			
			frameNum++;
			
		}
	}
	

}
