// Stands in for the Unity engine: the UI components the game uses. They only hold their values;
// nothing is drawn.

namespace UnityEngine.UI {

	/// <summary> Base of the UI components that draw something, tinted by color. </summary>
	public class Graphic : MonoBehaviour {
		public virtual Color color { get; set; } = Color.white;
	}

	/// <summary> Base of the UI controls the player can select. </summary>
	public class Selectable : MonoBehaviour {
		public bool interactable { get; set; } = true;
	}
}
