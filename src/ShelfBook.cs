/*
 * Shows a book's code text and three vector icons; callers replace the text and swap each icon's
 * SVG asset through two setters.
 */
using UnityEngine;
using TMPro;
using SVGImporter;

public class ShelfBook : BurlyObject {

	// Codes.
	[SerializeField] TextMeshPro txtCode;
	
	// Icons.
	[SerializeField] SVGRenderer branchIconOne;
	[SerializeField] SVGRenderer branchIconTwo;
	[SerializeField] SVGRenderer sjoormIcon;

	public void SetCode(string newCode) {
		txtCode.text = newCode;
	}

	/// <summary>
	/// Assets go to renderers in argument order, and the third goes to sjoormIcon.
	/// </summary>
	public void SetIcons(SVGAsset newIconOne, SVGAsset newIconTwo, SVGAsset newSjoormIcon) {

		branchIconOne.vectorGraphics = newIconOne;
		branchIconTwo.vectorGraphics = newIconTwo;
		sjoormIcon.vectorGraphics = newSjoormIcon;
	}
}
