/*
 * Exposes the main camera through static fields and scales a background object to cover exactly
 * the orthographic view.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainCamera : MonoBehaviour {
	public static MainCamera Instance;
	public static Camera CameraInstance;

	public Light PointLight;

	public GameObject Background;

	void Awake() {
		Instance = this;
		CameraInstance = this.GetComponent<Camera>();
	}

	/// <summary>
	/// For example, orthographic size 5 at aspect 16:9 gives 10 units tall and about 17.78 wide.
	/// Nothing happens while the background is inactive.
	/// </summary>
	public void UpdateBackground() {
		if (Background.activeSelf) {
			CameraInstance.ResetAspect();

			float verticalSize=CameraInstance.orthographicSize * 2f;
			float horizontalSize=verticalSize * CameraInstance.aspect;

			Background.transform.localScale = new Vector3(horizontalSize, verticalSize, 1);
		}
	}
}
