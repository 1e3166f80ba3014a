/*
 * Checks the engine's start-up from the splash screen: the managers it creates, the camera's
 * pillarboxing on a wide screen, and the capture component that exists only in a test build.
 */
using UnityEngine;
using Xunit;

public class EngineTests : GameTest {
	[Fact]
	public void SplashScreenStartsTheEngineAndLoadsTheMainMenu() {
		StartGame();
		Assert.Contains("Scene loaded: Splash Screen", log);
		Assert.NotNull(BurlyEngine.Manager);
		Assert.NotNull(GameObject.Find("room_MainMenu").GetComponent<MainMenu>());
		Assert.NotNull(BurlyMask.Manager);
		Assert.NotNull(DXMan.Manager);
		Assert.NotNull(BurlyCamera.Manager);
		NoErrors();

		// A screen wider than the view is pillarboxed from the start.
		Screen.SetResolution(2560, 1080, false);
		try {
			StartGame();
			// At 1080 pixels high the view is 1920 wide, and 1920 / 2560 = 0.75 of the screen
			// width.
			Assert.Equal(0.75f, BurlyCamera.Manager.MainCamera.rect.width, 3);
			Assert.True(BurlyCamera.Manager.transform.Find("pillarboxCamera").gameObject.activeSelf);
		} finally {
			Screen.SetResolution(1920, 1080, false);
		}
	}

	[Fact]
	public void CaptureRunsOnlyInATestBuild() {
		StartGame();
		Assert.Null(BurlyEngine.Manager.GetComponent<BurlyCapture>());

		// The second start adds the "--test-build" option, and that alone adds the capture
		// component.
		StartGame("--test-build");
		Assert.NotNull(BurlyEngine.Manager.GetComponent<BurlyCapture>());

		Program.Run("key C");
		Assert.Contains("CaptureScreenshot /BMaS_Screenshot_1.png", log);

		Program.Run("key V");
		Assert.Equal(30, Time.captureFramerate);
		Assert.Contains(log, line => line.StartsWith("CaptureScreenshot /BMaS_Video_1_"));
		Program.Run("key V");
		Assert.Equal(0, Time.captureFramerate);
	}
}
