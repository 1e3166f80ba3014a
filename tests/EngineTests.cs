using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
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

		Program.Setup(log.Add);
		System.Action<GameObject> dress = Player.Dressing;
		Player.Dressing = g => {
			dress(g);
			BurlyEngine engine = g.GetComponent<BurlyEngine>();
			if (engine != null)
				typeof(BurlyEngine).GetField("testBuild", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, true);
		};
		Assert.True(Program.WaitForRoom("Main Menu", 10f));
		Assert.NotNull(BurlyEngine.Manager.GetComponent<BurlyCapture>());

		Player.PressKey(KeyCode.C);
		Program.Wait(0.1f);
		Assert.Contains("CaptureScreenshot /BMaS_Screenshot_1.png", log);

		Player.PressKey(KeyCode.V);
		Program.Wait(0.1f);
		Assert.Equal(30, Time.captureFramerate);
		Assert.Contains(log, line => line.StartsWith("CaptureScreenshot /BMaS_Video_1_"));
		Player.PressKey(KeyCode.V);
		Program.Wait(0.1f);
		Assert.Equal(0, Time.captureFramerate);
	}
}
