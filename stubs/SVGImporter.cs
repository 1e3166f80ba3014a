// Stands in for the SVG importer: vector graphic assets and the components that draw them. They only
// hold their values; nothing is drawn.
using UnityEngine;

namespace SVGImporter {

	/// <summary> An imported vector graphic. </summary>
	public class SVGAsset : Object { }

	/// <summary> Draws an SVGAsset in the world, tinted by color. </summary>
	public class SVGRenderer : MonoBehaviour {
		public SVGAsset vectorGraphics { get; set; }
		public Color color { get; set; } = Color.white;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	/// <summary> Draws an SVGAsset in the UI, tinted by color. </summary>
	public class SVGImage : UnityEngine.UI.Graphic {
		public SVGAsset vectorGraphics { get; set; }
	}
}
