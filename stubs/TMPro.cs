// Stands in for TextMeshPro: text components that hold their text and style; nothing is drawn.

namespace TMPro {

	/// <summary> A font for TextMeshPro text. </summary>
	public class TMP_FontAsset : UnityEngine.Object { }

	/// <summary> Base of the TextMeshPro text components. </summary>
	public class TMP_Text : UnityEngine.MonoBehaviour {
		public string text { get; set; } = string.Empty;
		public TMP_FontAsset font { get; set; }
		public float fontSize { get; set; } = 36f;
		public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
		/// <summary> The colour's alpha. </summary>
		public float alpha { get => color.a; set { UnityEngine.Color c = color; c.a = value; color = c; } }
	}

	/// <summary> Text placed in the world. </summary>
	public class TextMeshPro : TMP_Text { }
}
