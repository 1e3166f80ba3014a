/*
 * Creates a BurlyEngine instance from the assigned prefab on wake, then loads the scene at build
 * index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour {

	[SerializeField] BurlyEngine burlyEngine;

	// Use this for initialization
	private void Awake () {
		burlyEngine = Instantiate<BurlyEngine>(burlyEngine);
	}

	private void Start() {
		SceneManager.LoadScene(1);
	}
}
