/*
 * A manuscript prop shows a localized title and the current adventure code. Start registers
 * MatchAssetToLanguage with the engine's localized-text updates, runs it once, and copies the
 * "adventureCode" game setting into the code text. ResolutionUpdate runs only after an outside
 * caller invokes RegisterResolutionUpdate, since nothing here calls it. OnDestroy removes both the
 * language callback and the camera callback.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Class <c>Manuscript</c> is a script component for the MANUSCRIPT prop.
/// </summary>

public class Manuscript : Prop
{
	[SerializeField] private TextMeshPro txtTitle;
	[SerializeField] private TextMeshPro txtCode;
	[SerializeField] private TMP_FontAsset romanFont;
	[SerializeField] private TMP_FontAsset brazilianFont;
	[SerializeField] private TMP_FontAsset chineseSimplifiedFont;
	[SerializeField] private TMP_FontAsset chineseTraditionalFont;
	[SerializeField] private TMP_FontAsset japaneseFont;
	[SerializeField] private TMP_FontAsset russianFont;
	[SerializeField] private string english;
	[SerializeField] private string brazilian;
	[SerializeField] private string chineseTraditional;
	[SerializeField] private string chineseSimplified;
	[SerializeField] private string french;
	[SerializeField] private string german;
	[SerializeField] private string italian;
	[SerializeField] private string japanese;
	[SerializeField] private string russian;
	[SerializeField] private string spanish;
	/// <summary>
	/// Holds the code read by the latest MatchAssetToLanguage call; only that method uses it.
	/// </summary>
	private string languageCode;
	

	private void Start ()
	{
		// Registering the callback lets the title be refreshed later, and the direct call that
		// follows sets it for the current language right away.
		BurlyEngine.Manager.LocalizedTextUpdates.Add(new BurlyEngine.LocalizedTextUpdate(MatchAssetToLanguage));
		MatchAssetToLanguage();
		// The cast throws if the setting holds a non-string value.
		txtCode.text = (string)BurlyEngine.Manager.StateManager.GameSettings["adventureCode"];
	}

	private void ResolutionUpdate ()
	{
		// Recomputed on every camera update event once registered, so the value follows the
		// camera's current orthographic size.
		Y = -UICamera.Manager.OrthographicSize;
	}

	private void OnDestroy ()
	{
		RemoveResolutionUpdate();
	}

	public void RegisterResolutionUpdate ()
	{
		BurlyCamera.Manager.UpdateEvents.Add(new BurlyCamera.UpdateEvent(ResolutionUpdate));
	}

	public void RemoveResolutionUpdate ()
	{
		// Also drops the localized-text callback added in Start, so OnDestroy needs only this one
		// call.
		BurlyEngine.Manager.LocalizedTextUpdates.Remove(new BurlyEngine.LocalizedTextUpdate(MatchAssetToLanguage));
		BurlyCamera.Manager.UpdateEvents.Remove(new BurlyCamera.UpdateEvent(ResolutionUpdate));
	}

	/// <summary>
	/// Picks the title string for the engine's language code, but only when that string is
	/// non-empty; any other case shows English with the roman font. For example, "JP" with an empty
	/// japanese string shows English. Languages with their own font field use it when assigned,
	/// otherwise romanFont.
	/// </summary>
	private void MatchAssetToLanguage ()
	{
		languageCode = BurlyEngine.Manager.LanguageCode;
		if (languageCode == "BP" && brazilian != string.Empty)
		{
			txtTitle.text = brazilian;
			if (brazilianFont != null)
			{
				txtTitle.font = brazilianFont;
			}
			else
			{
				txtTitle.font = romanFont;
			}
		}
		else if (languageCode == "CS" && chineseSimplified != string.Empty)
		{
			txtTitle.text = chineseSimplified;
			if (chineseSimplifiedFont != null)
			{
				txtTitle.font = chineseSimplifiedFont;
			}
			else
			{
				txtTitle.font = romanFont;
			}
		}
		else if (languageCode == "CT" && chineseTraditional != string.Empty)
		{
			txtTitle.text = chineseTraditional;
			if (chineseTraditionalFont != null)
			{
				txtTitle.font = chineseTraditionalFont;
			}
			else
			{
				txtTitle.font = romanFont;
			}
		}
		else if (languageCode == "FR" && french != string.Empty)
		{
			// French, German, Italian and Spanish have no font field of their own and always use
			// romanFont.
			txtTitle.text = french;
			txtTitle.font = romanFont;
		}
		else if (languageCode == "DE" && german != string.Empty)
		{
			txtTitle.text = german;
			txtTitle.font = romanFont;
		}
		else if (languageCode == "IT" && italian != string.Empty)
		{
			txtTitle.text = italian;
			txtTitle.font = romanFont;
		}
		else if (languageCode == "JP" && japanese != string.Empty)
		{
			txtTitle.text = japanese;
			if (japaneseFont != null)
			{
				txtTitle.font = japaneseFont;
			}
			else
			{
				txtTitle.font = romanFont;
			}
		}
		else if (languageCode == "RU" && russian != string.Empty)
		{
			txtTitle.text = russian;
			if (russianFont != null)
			{
				txtTitle.font = russianFont;
			}
			else
			{
				txtTitle.font = romanFont;
			}
		}
		else if (languageCode == "SP" && spanish != string.Empty)
		{
			txtTitle.text = spanish;
			txtTitle.font = romanFont;
		}
		else
		{
			txtTitle.text = english;
			txtTitle.font = romanFont;
		}
	}
}
