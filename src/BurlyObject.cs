/*
 * Wraps a game object's transform and whichever renderer it carries in one set of properties.
 * Awake caches the SVG renderer, sprite renderer, collider and starting parent, and seeds the
 * stored colour from the SVG renderer first, else the sprite renderer. Alpha and SetColor read
 * that stored colour, so colour changes should go through RendererColor to keep it matched to the
 * renderers. Show and Hide toggle only the renderers, while Enable and Disable switch the whole
 * game object. Position, scale and rotation pass through to the transform, the 2D forms keeping
 * the third component, and Bounds prefers the collider, then the sprite renderer.
 */
using UnityEngine;
using SVGImporter;

/// <summary>
/// Base of every object in the game: caches the transform, renderer and collider, and wraps
/// position, scale, rotation, colour and visibility in the properties that props and rooms use.
/// </summary>
public class BurlyObject : MonoBehaviour {
	// References to cached components
	protected SVGRenderer    svgRenderer;
	protected SpriteRenderer spriteRenderer;
	protected Collider2D     collider;
	/// <summary>
	/// Taken in Awake; it is null for an object that woke at the root, and ResetParent then moves
	/// the object back to the root.
	/// </summary>
	protected Transform      originalParent;
	
	/// <summary>
	/// Stays white when the object has neither renderer.
	/// </summary>
	protected Color          rendererColor = Color.white;
	protected bool           isVisible     = true;
	/// <summary>
	/// Taken in Awake after the components are cached, because Width reads Bounds. An overriding
	/// Width runs here, before the subclass's own Awake body.
	/// </summary>
	protected float          originalWidth;
	
	/// <summary>
	/// Subclasses that override this must call base.Awake before reading any property, since the
	/// cached components and stored colour are set here.
	/// </summary>
	protected virtual void Awake() {
		svgRenderer    = GetComponent<SVGRenderer>();
		spriteRenderer = GetComponent<SpriteRenderer>();
		collider       = GetComponent<Collider2D>();
		originalParent = transform.parent;
		
		if (svgRenderer != null) {
			// When both renderers are present, the SVG renderer's colour wins.
			rendererColor = svgRenderer.color;
		} else if (spriteRenderer != null) {
			rendererColor = spriteRenderer.color;
		}
		originalWidth  = Width;
	}
	
	protected virtual void Start() {
	}
	
	#region Visibility
	public virtual void Show() {
		SetRenderersEnabled(true);
		// The flag records the last Show or Hide call, so an object with no renderer still reports
		// itself hidden after Hide.
		isVisible = true;
	}
	
	public virtual void Hide() {
		SetRenderersEnabled(false);
		isVisible = false;
	}
	
	private void SetRenderersEnabled(bool enabled) {
		if (svgRenderer != null) {
			svgRenderer.enabled = enabled;
		}
		if (spriteRenderer != null) {
			spriteRenderer.enabled = enabled;
		}
	}
	
	/// <summary> Enable and Disable switch the whole object on and off. </summary>
	public void Enable() {
		gameObject.SetActive(true);
	}
	
	public void Disable() {
		gameObject.SetActive(false);
	}
	
	public bool Enabled {
		// activeSelf is the object's own flag and stays true even when a parent is inactive.
		get { return gameObject.activeSelf; }
	}
	
	public bool IsVisible {
		get { return isVisible; }
	}
	#endregion
	
	#region Colour
	/// <summary>
	/// Sets the renderer's colour; with preserveAlpha the current alpha is kept.
	/// </summary>
	public virtual void SetColor(Color newColor, bool preserveAlpha = false) {
		// Example: with stored alpha 0.5, a new colour of (1, 0, 0, 1) is applied as (1, 0, 0,
		// 0.5).
		if (preserveAlpha) {
			newColor.a = rendererColor.a;
		}
		// Goes through the virtual property, so a subclass's override also sees the change.
		RendererColor = newColor;
	}
	
	public virtual Color RendererColor {
		get { return rendererColor; }
		set {
			rendererColor = value;
			if (svgRenderer != null) {
				svgRenderer.color = value;
			}
			if (spriteRenderer != null) {
				spriteRenderer.color = value;
			}
		}
	}
	
	public virtual float Alpha {
		get { return rendererColor.a; }
		set {
			// Starts from the stored colour, not the renderer's, then rebuilds through
			// RendererColor so overrides apply.
			Color color = rendererColor;
			color.a = value;
			RendererColor = color;
		}
	}
	
	public Sprite Sprite {
		get { return spriteRenderer.sprite; }
		set { spriteRenderer.sprite = value; }
	}
	
	public SVGAsset SVGFile {
		get { return svgRenderer.vectorGraphics; }
		set { svgRenderer.vectorGraphics = value; }
	}
	#endregion
	
	#region Hierarchy
	public string Name {
		get { return gameObject.name; }
		set { gameObject.name = value; }
	}
	
	public Transform Transform {
		get { return transform; }
	}
	
	public Transform Parent {
		get { return transform.parent; }
	}
	
	public void SetParent(Transform parent, bool worldPositionStays = true) {
		transform.SetParent(parent, worldPositionStays);
	}
	
	public void SetParent(BurlyObject parent, bool worldPositionStays = true) {
		transform.SetParent(parent.transform, worldPositionStays);
	}
	
	/// <summary> Returns the object to the parent it had when it woke. </summary>
	public void ResetParent(bool worldPositionStays = true) {
		// With the default worldPositionStays the world pose is kept and the local values are
		// recomputed under the old parent.
		transform.SetParent(originalParent, worldPositionStays);
	}
	
	/// <summary> Sets the layer of the object and all of its children. </summary>
	public int Layer {
		get { return gameObject.layer; }
		set { SetLayer(transform, value); }
	}
	
	/// <summary>
	/// Recurses depth first, so every descendant, not only direct children, gets the layer.
	/// </summary>
	private static void SetLayer(Transform target, int layer) {
		target.gameObject.layer = layer;
		foreach (Transform child in target) {
			SetLayer(child, layer);
		}
	}
	
	public Collider2D ObjectCollider {
		get { return collider; }
	}
	#endregion
	
	#region Position
	public Vector3 Position {
		get { return transform.position; }
		set { transform.position = value; }
	}
	
	/// <summary> The 2D properties keep the current z. </summary>
	public Vector2 Position2D {
		get { return transform.position; }
		// The getter drops z through Vector3 to Vector2 conversion; the setter writes back the
		// existing z.
		set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
	}
	
	public Vector3 LocalPosition {
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}
	
	public Vector2 LocalPosition2D {
		get { return transform.localPosition; }
		set { transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z); }
	}
	
	public float X {
		get { return transform.position.x; }
		// Read, change and write back, because transform.position returns a copy of the Vector3.
		set { Vector3 position = transform.position; position.x = value; transform.position = position; }
	}
	
	public float Y {
		get { return transform.position.y; }
		set { Vector3 position = transform.position; position.y = value; transform.position = position; }
	}
	
	public float Z {
		get { return transform.position.z; }
		set { Vector3 position = transform.position; position.z = value; transform.position = position; }
	}
	
	public float LocalX {
		get { return transform.localPosition.x; }
		set { Vector3 position = transform.localPosition; position.x = value; transform.localPosition = position; }
	}
	
	public float LocalY {
		get { return transform.localPosition.y; }
		set { Vector3 position = transform.localPosition; position.y = value; transform.localPosition = position; }
	}
	
	public float LocalZ {
		get { return transform.localPosition.z; }
		set { Vector3 position = transform.localPosition; position.z = value; transform.localPosition = position; }
	}
	#endregion
	
	#region Scale and rotation
	public Vector3 LocalScale {
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}
	
	public Vector2 LocalScale2D {
		get { return transform.localScale; }
		set { transform.localScale = new Vector3(value.x, value.y, transform.localScale.z); }
	}
	
	/// <summary> Sets x and y to the same scale; reads x. </summary>
	public float LocalUniformScale2D {
		// Reads x only, so after a separate y change it does not report y.
		get { return transform.localScale.x; }
		set { LocalScale2D = new Vector2(value, value); }
	}
	
	public float LocalXScale {
		get { return transform.localScale.x; }
		set { Vector3 scale = transform.localScale; scale.x = value; transform.localScale = scale; }
	}
	
	public float LocalYScale {
		get { return transform.localScale.y; }
		set { Vector3 scale = transform.localScale; scale.y = value; transform.localScale = scale; }
	}
	
	public Vector3 LossyScale {
		get { return transform.lossyScale; }
	}
	
	/// <summary> Euler angles in world space. </summary>
	public Vector3 Rotation {
		get { return transform.eulerAngles; }
		set { transform.eulerAngles = value; }
	}
	
	public float Rotation2D {
		get { return transform.eulerAngles.z; }
		// Unity rebuilds Euler angles from a quaternion, so the read-back value can differ from
		// what was set: setting -90 reads back as 270.
		set { transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, value); }
	}
	
	public float LocalRotation2D {
		get { return transform.localEulerAngles.z; }
		set { transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, value); }
	}
	
	/// <summary> Mirrors the object horizontally. </summary>
	public virtual void Flip() {
		// Negating x scale mirrors about the pivot: 1 becomes -1, and a second Flip restores 1.
		LocalXScale = -LocalXScale;
	}
	#endregion
	
	#region Bounds
	/// <summary> The collider's world box, else the renderer's. </summary>
	public Bounds Bounds {
		get {
			if (collider != null) {
				// Collider bounds are a world-space box.
				return collider.bounds;
			}
			if (spriteRenderer != null) {
				return spriteRenderer.bounds;
			}
			// An object with only an SVG renderer and no collider lands here, so its Width and
			// Height are 0 and both bounds equal its position.
			return new Bounds(transform.position, Vector3.zero);
		}
	}
	
	public Vector3 Extents {
		get { return Bounds.extents; }
	}
	
	public virtual float Width {
		get { return Bounds.size.x; }
	}
	
	public virtual float Height {
		get { return Bounds.size.y; }
	}
	
	public virtual Vector3 LeftBound {
		// Returns the whole min corner as a Vector3, including z.
		get { return Bounds.min; }
	}
	
	public virtual Vector3 RightBound {
		get { return Bounds.max; }
	}
	#endregion
}
