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
	}

	[Fact]
	public void CaptureRunsOnlyInATestBuild() {
		StartGame();
		Assert.Null(BurlyEngine.Manager.GetComponent<BurlyCapture>());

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
