// Stands in for the Unity engine: renderers and the assets they draw. They only hold their values;
// nothing is drawn.

namespace UnityEngine {

	/// <summary> Base of the components that draw something: visibility, material and draw order. </summary>
	public class Renderer : Component {
		Material material_;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }

		/// <summary> The renderer's material, made blank on first use. </summary>
		public Material material { get => material_ ??= new Material(); set => material_ = value; }
		public Material sharedMaterial { get => material; set => material = value; }

		/// <summary> The world-space box the renderer covers: a point at the transform's position unless drawn from a sized asset. </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	/// <summary> Draws a Sprite, tinted by color. </summary>
	public class SpriteRenderer : Renderer {
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }

		/// <summary> The sprite's box, scaled and moved by the transform. </summary>
		public override Bounds bounds {
			get {
				if (sprite == null)
					return base.bounds;
				Bounds local = sprite.bounds;
				Vector3 scale = transform.lossyScale;
				scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
				return new Bounds(transform.position + Vector3.Scale(local.center, transform.lossyScale), Vector3.Scale(local.size, scale));
			}
		}
	}

	/// <summary> Draws the mesh of the MeshFilter beside it. </summary>
	public class MeshRenderer : Renderer { }

	/// <summary> Holds the mesh a MeshRenderer draws. </summary>
	public class MeshFilter : Component { }

	/// <summary> Surface settings: a colour, a main texture and named values. </summary>
	public class Material : Object {
		readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();

		public Material() { }
		public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; foreach (var pair in source.values) values[pair.Key] = pair.Value; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get; set; }

		public void SetColor(string propertyName, Color value) { values[propertyName] = value; }
		/// <summary> The named colour; white when never set. </summary>
		public Color GetColor(string propertyName) => values.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white;
		public void SetFloat(string propertyName, float value) { values[propertyName] = value; }
		public float GetFloat(string propertyName) => values.TryGetValue(propertyName, out object v) && v is float f ? f : 0f;
	}

	/// <summary> An image, as its pixel size. </summary>
	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary> An image asset. </summary>
	public class Texture2D : Texture {
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	/// <summary> An image a camera renders into; it holds its settings and whether it has been created. </summary>
	public class RenderTexture : Texture {
		bool created;

		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

		public int depth { get; set; }
		public int antiAliasing { get; set; } = 1;

		public bool IsCreated() => created;
		public bool Create() { created = true; return true; }
		public void Release() { created = false; }
		public void DiscardContents() { }
	}

	/// <summary> A picture cut from a texture: a pixel rectangle and how many pixels make one world unit. </summary>
	public class Sprite : Object {
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
		public float pixelsPerUnit { get; set; } = 100f;
		/// <summary> The sprite's box in its own space, centred on its pivot. </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
	}
}
