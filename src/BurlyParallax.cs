using UnityEngine;
using System;

/// <summary>
/// Moves a room's layers against the camera: each layer shifts by the camera's travel since
/// StartParallax times its factor, so a factor of 0.5 follows the camera half way.
/// </summary>
public class BurlyParallax : MonoBehaviour {
	/// <summary>
	/// A layer of the room and how much of the camera's motion it follows.
	/// </summary>
	[Serializable]
	public class ParallaxLayer {
		public Transform layer;
		public Vector2   factor;
	}
	
	[SerializeField] private ParallaxLayer[] layers = new ParallaxLayer[0];
	
	private          BurlyCamera  camera;
	private          bool         isRunning = false;
	private          Vector2      cameraStart;
	private          Vector3[]    layerStarts;
	
	/// <summary>
	/// Takes the camera's and layers' current places as the reference and starts following.
	/// </summary>
	public void StartParallax() {
		camera      = BurlyCamera.Manager;
		cameraStart = camera.Position2D;
		layerStarts = new Vector3[layers.Length];
		for (int i = 0; i < layers.Length; i++) {
			if (layers[i] != null && layers[i].layer != null) {
				layerStarts[i] = layers[i].layer.position;
			}
		}
		isRunning   = true;
	}
	
	private void LateUpdate() {
		if (!isRunning || camera == null) {
			return;
		}
		
		Vector2 travel = camera.Position2D - cameraStart;
		for (int i = 0; i < layers.Length; i++) {
			if (layers[i] != null && layers[i].layer != null) {
				layers[i].layer.position = layerStarts[i] + new Vector3(travel.x * layers[i].factor.x, travel.y * layers[i].factor.y, 0.0f);
			}
		}
	}
}
