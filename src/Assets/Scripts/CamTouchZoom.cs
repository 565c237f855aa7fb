/*
 * Zooms the main orthographic camera each frame by mouse wheel, held PageUp/PageDown (7 size units
 * per second) and two-finger pinch, which overrides the others while active; the size is clamped
 * to 1.5–10 and province sprites are reassigned only when the size changes level.
 */
using UnityEngine;

public class CamTouchZoom : MonoBehaviour {

	private const float MinSize = 1.5f;
	private const float MaxSize = 10f;

	private bool zooming = false;
	private float firstDistance;
	private float firstCamZoom;

	void Update () {
		Camera cam= MainCamera.CameraInstance;
		float oldSize= cam.orthographicSize;
		float newSize= oldSize;

		if(Input.mouseScrollDelta.magnitude > 0f){
			newSize-= Input.mouseScrollDelta.y;
		}
		if(Input.GetKey(KeyCode.PageDown)){
			newSize-= 7f * Time.deltaTime;
		}
		if(Input.GetKey(KeyCode.PageUp)){
			newSize+= 7f * Time.deltaTime;
		}

		//pinch
		if(Input.touchCount >= 2){
			float currentDistance= (Input.GetTouch(1).position - Input.GetTouch(0).position).magnitude;
			if(zooming == false){
				//save metrics for zoom
				zooming= true;
				firstDistance= currentDistance;
				firstCamZoom= oldSize;
			}
			else if(currentDistance > 0f){
				// Size scales inversely with the finger spread since the pinch began: started at
				// size 4 with fingers 200 px apart, a spread of 400 px gives 2.
				newSize= firstCamZoom * firstDistance / currentDistance;
			}
		}
		if(Input.touchCount < 2){
			zooming= false;
		}

		newSize= Mathf.Clamp(newSize, MinSize, MaxSize);
		if(newSize != oldSize){
			cam.orthographicSize= newSize;
			MainCamera.Instance.UpdateBackground();

			//update mipmaps when the size crosses one of the terrain sprites' levels
			if(MipmapLevel(newSize) != MipmapLevel(oldSize)){
				UpdateMipmaps();
			}
		}
	}

	static int MipmapLevel(float size){
		// Each level is a quarter of the size range: size 6 gives (6 − 1.5) / 8.5 ≈ 0.53, level 2.
		float zoom= (size - MinSize) / (MaxSize - MinSize);
		return zoom >= 0.75f ? 3 : zoom >= 0.5f ? 2 : zoom >= 0.25f ? 1 : 0;
	}

	public void UpdateMipmaps(){
		foreach(Province province in WorldController.Instance.Provinces){
			province.GetComponent<SpriteRenderer>().sprite= province.Terrain.GetSprite();
		}
	}
}
