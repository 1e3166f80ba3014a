using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Persistent dialogue manager, made by BurlyEngine. Each room loads its dialogue file in the
/// current language: one line per entry, "ID<TAB>text". A scene's text holds its lines separated
/// by '|'. Say shows a line, holds it for its reading time (ManualAdvance cuts the hold short) and, for the last line of a passage, fades it out.
/// </summary>
public class DXMan : Prop {
	private const    string  defaultLanguage = "EN";
	private const    float   secondsPerChar  = 0.03f;
	private const    float   readTime        = 1.5f;
	private const    float   pauseTime       = 1.0f;
	private const    float   fadeTime        = 0.5f;
	
	private          static  DXMan  dxMan;
	
	// Assignments in Inspector
	[SerializeField] private TextMeshPro    textMesh;
	[SerializeField] private TMP_FontAsset  normalFont;
	[SerializeField] private TMP_FontAsset  italicsFont;
	
	private          Dictionary<string, string> lines = new Dictionary<string, string>();
	private          IEnumerator ieSay;
	
	private          bool    displayingLine = false;
	private          bool    lineComplete   = true;
	private          bool    lineFinished   = true;
	private          bool    atPause        = false;
	private          bool    isPaused       = false;
	
	protected override void Awake() {
		dxMan = this;
		DontDestroyOnLoad(gameObject);
		base.Awake();
	}
	
	/// <summary>
	/// Reads the room's dialogue in the current language; a language without a file for the room
	/// uses English.
	/// </summary>
	public void LoadDXFile(string roomName) {
		TextAsset file = Resources.Load<TextAsset>("DX/" + BurlyEngine.Manager.LanguageCode + "/" + roomName);
		if (file == null) {
			file = Resources.Load<TextAsset>("DX/" + defaultLanguage + "/" + roomName);
		}
		
		lines.Clear();
		foreach (string entry in file.text.Split('\n')) {
			string[] parts = entry.TrimEnd('\r').Split('\t');
			if (parts.Length == 2) {
				lines[parts[0]] = parts[1];
			}
		}
	}
	
	public string GetLine(string lineID) {
		return lines[lineID];
	}
	
	/// <summary>
	/// Shows the line, replacing any line still shown. With hasPause the line stops at its pause
	/// (WaitForPause) for pauseTime, or until ResumeDX after PauseDX. With lastLine the text
	/// fades out when the line is done. Returns when the line is done.
	/// </summary>
	public IEnumerator Say(string lineID, bool lastLine = false, bool hasPause = false) {
		if (ieSay != null) {
			StopCoroutine(ieSay);
		}
		ieSay = CoSay(lineID, GetLine(lineID), lastLine, hasPause);
		yield return StartCoroutine(ieSay);
	}
	
	/// <summary> Says each line of the scene in turn; the last one fades out. </summary>
	public IEnumerator SayScene(string sceneName) {
		string[] sceneLines = GetLine(sceneName).Split('|');
		for (int i = 0; i < sceneLines.Length; i++) {
			ieSay = CoSay(sceneName, sceneLines[i], i == sceneLines.Length - 1, false);
			yield return StartCoroutine(ieSay);
		}
	}
	
	private IEnumerator CoSay(string lineID, string line, bool lastLine, bool hasPause) {
		displayingLine   = true;
		lineComplete     = false;
		lineFinished     = false;
		atPause          = false;
		ManualAdvance    = false;
		StopFading();
		Alpha            = 1.0f;
		textMesh.text    = line;
		Debug.Log("DX " + lineID + ": " + line);
		
		yield return new WaitForSeconds(line.Length * secondsPerChar);
		
		if (hasPause) {
			atPause = true;
			float pauseEnd = Time.time + pauseTime;
			while (isPaused || Time.time < pauseEnd) {
				yield return null;
			}
			atPause = false;
		}
		lineComplete = true;
		
		float holdEnd = Time.time + readTime;
		while (!ManualAdvance && !ScriptedAdvance && Time.time < holdEnd) {
			yield return null;
		}
		
		if (lastLine) {
			yield return StartCoroutine(FadeOut(fadeTime));
			textMesh.text = string.Empty;
		}
		displayingLine = false;
		lineFinished   = true;
		ieSay          = null;
	}
	
	public IEnumerator WaitForPause() {
		while (!atPause && !lineFinished) {
			yield return null;
		}
	}
	
	public IEnumerator WaitForCompleteLine() {
		while (!lineComplete) {
			yield return null;
		}
	}
	
	public IEnumerator WaitForLineToFinish() {
		while (!lineFinished) {
			yield return null;
		}
	}
	
	/// <summary> Holds the line at its pause until ResumeDX. </summary>
	public void PauseDX() {
		isPaused = true;
	}
	
	public void ResumeDX() {
		isPaused = false;
	}
	
	public IEnumerator FadeDX() {
		yield return StartCoroutine(FadeOut(fadeTime));
	}
	
	/// <summary> Removes the shown line at once. </summary>
	public void Clear() {
		if (ieSay != null) {
			StopCoroutine(ieSay);
			ieSay = null;
		}
		textMesh.text  = string.Empty;
		displayingLine = false;
		lineComplete   = true;
		lineFinished   = true;
		atPause        = false;
	}
	
	public void Reset() {
		Clear();
		StopShaking();
		isPaused        = false;
		ManualAdvance   = false;
		ScriptedAdvance = false;
		Alpha           = 1.0f;
	}
	
	public override void SetColor(Color newColor, bool preserveAlpha = false) {
		base.SetColor(newColor, preserveAlpha);
		textMesh.color = RendererColor;
	}
	
	public override Color RendererColor {
		get { return base.RendererColor; }
		set {
			base.RendererColor = value;
			textMesh.color     = value;
		}
	}
	
	/// <summary> Text wraps in its box, which the renderer lays out for the new screen size. </summary>
	public void ResolutionUpdate() {
	}
	
	// getters and setters
	
	public static DXMan Manager {
		get { return dxMan; }
	}
	
	public bool DisplayingLine {
		get { return displayingLine; }
	}
	
	/// <summary> Set by a room to cut the shown line short. </summary>
	public bool ManualAdvance { get; set; }
	
	/// <summary> While set, lines are not held after they are shown. </summary>
	public bool ScriptedAdvance { get; set; }
	
	public TMP_FontAsset NormalFont {
		get { return normalFont; }
	}
	
	public TMP_FontAsset ItalicsFont {
		get { return italicsFont; }
	}
}
