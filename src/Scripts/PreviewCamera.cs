/*
 * Drives an orthographic camera whose image is shown inside a UI render panel, turning drags into
 * scrolling, wheel, pinch and PageUp/PageDown input into zoom, and clicks into province picks.
 * Each Update runs picking, then scrolling, then zooming, then fits the background to the visible
 * area. Scrolling stays within a circle around ScrollCenter once DetectBounds has set a radius.
 * When zoom crosses a quarter point of the 1.5 to 10 size range, every province sprite is
 * reassigned. The panel's screen rect is measured once it yields a nonzero width and is reused
 * after that.
 */
using UnityEngine;

public class PreviewCamera : MonoBehaviour {

	public static PreviewCamera Instance;
	public static Camera CameraInstance;

	public GameObject Background;

	private bool mouseIsDown = false;
	private bool zooming = false;
	private float firstDistance;
	private float firstCamZoom;

	private float CurrentScrollDistance = 0f;
	private float MaxDistanceFromCenter = 0f;

	private Touch touch1;
	private Touch touch2;
	private Vector3 firstMousePos;
	private Vector3 touch1Pos;
	private Vector3 touch2Pos;

	private Vector3 ScrollCenter;
	private Rect RenderTexRect;

	void Awake(){
		Instance = this;
		CameraInstance = GetComponent<Camera>();
		// The statics are set before the object is deactivated, so they are available while the
		// camera stays inactive.
		gameObject.SetActive(false);
	}

	void Update () {

		CheckForPick();
		Scrolling();
		Zooming();

		//scale background to screen (this is needed since camera has vertical resolution locked)
		if(Background.activeSelf){
			// Orthographic size is half the visible height, so the width also needs the aspect;
			// size 5 at aspect 1.6 gives 16 by 10 world units.
			float backHeight= CameraInstance.orthographicSize * 2;
			float backWidth = CameraInstance.orthographicSize * 2 * CameraInstance.aspect;
			Background.transform.localScale= new Vector3(backWidth, backHeight, 1);
		}

	}

	void Zooming (){

		// Compared at the end to detect a zoom change and which thresholds were crossed.
		float oldSize = CameraInstance.orthographicSize;

		if(Input.mouseScrollDelta.magnitude > 0f){
			// Scrolling the wheel up shrinks the size, which zooms in.
			CameraInstance.orthographicSize -= Input.mouseScrollDelta.y;
			CameraInstance.orthographicSize = Mathf.Clamp(CameraInstance.orthographicSize, 1.5f, 10f);
		}

		// On the first frame with two touches, the finger distance and size are recorded as a
		// baseline; later frames scale from it rather than step by step.
		if(Input.touchCount >= 2 && zooming == false){
			//save metrics for zoom
			zooming= true;

			touch1Pos= Input.GetTouch(0).position;
			touch2Pos= Input.GetTouch(1).position;

			firstDistance = (touch2Pos - touch1Pos).magnitude;
			firstCamZoom= CameraInstance.orthographicSize;
		}

		if(Input.touchCount >= 2 && zooming == true){
			//zoom
			Vector3 touch1Pos= Input.GetTouch(0).position;
			Vector3 touch2Pos= Input.GetTouch(1).position;

			float currentDistance = (touch2Pos - touch1Pos).magnitude;
			// Fingers spreading from 200 to 400 pixels give 0.5, so a starting size of 8 becomes
			// 4, then is clamped.
			float ratio = firstDistance / currentDistance;

			CameraInstance.orthographicSize = Mathf.Clamp(firstCamZoom * ratio, 1.5f, 10f);
		}

		// Dropping below two touches clears the baseline so the next pinch records a fresh one.
		if(Input.touchCount < 2){
			zooming= false;
		}

		if(Input.GetKey(KeyCode.PageDown)){
			// Multiplying by deltaTime makes the key zoom 7 units per second at any frame rate.
			CameraInstance.orthographicSize -= 7f * Time.deltaTime;
			CameraInstance.orthographicSize = Mathf.Clamp(CameraInstance.orthographicSize, 1.5f, 10f);
		}
		if(Input.GetKey(KeyCode.PageUp)){
			CameraInstance.orthographicSize += 7f * Time.deltaTime;
			CameraInstance.orthographicSize = Mathf.Clamp(CameraInstance.orthographicSize, 1.5f, 10f);
		}

		//update framerate if camera is moving
		if(oldSize != CameraInstance.orthographicSize){
			Application.targetFrameRate = 30;
		}

		//update mipmaps
		float oldOrtho= (oldSize-1.5f) / 8.5f;
		float newOrtho= (CameraInstance.orthographicSize-1.5f) / 8.5f;

		// Each of 0.25, 0.5 and 0.75 crossed in either direction calls UpdateMipmaps, so one large
		// jump across several thresholds calls it once per threshold.
		if(newOrtho <= 0.75f && oldOrtho > 0.75f){
			UpdateMipmaps();
		}
		if(newOrtho <= 0.5f && oldOrtho > 0.5f){
			UpdateMipmaps();
		}
		if(newOrtho <= 0.25f && oldOrtho > 0.25f){
			UpdateMipmaps();
		}

		if(newOrtho >= 0.75f && oldOrtho < 0.75f){
			UpdateMipmaps();
		}
		if(newOrtho >= 0.5f && oldOrtho < 0.5f){
			UpdateMipmaps();
		}
		if(newOrtho >= 0.25f && oldOrtho < 0.25f){
			UpdateMipmaps();
		}

	}

	void Scrolling(){

		//this is done in order to not scroll when dragging name panel, country list panel, etc
		if(RenderTexRect.width == 0f){
			// A zero width means nothing has been measured yet, so measuring is retried every
			// frame until the panel exists.
			RenderTexRect = GetRenderTextureRect();
		}

		float targetAspect = RenderTexRect.width / RenderTexRect.height;

		if(CameraInstance.aspect != targetAspect){
			// Matching the camera aspect to the panel keeps the rendered map from being stretched.
			CameraInstance.aspect = targetAspect;
		}

		// mouseIsDown latches when the button is held outside the panel, so a drag that starts on
		// other UI does not scroll after it moves over the panel.
		if(Input.touchCount <= 1 && RenderTexRect.Contains(Input.mousePosition)){
			if(mouseIsDown==false){
				if(Input.GetMouseButtonDown(0)){
					//save metrics for scroll
					Vector3 mousePos = Input.mousePosition - (Vector3)RenderTexRect.position;
					Vector3 normalMousePos= new Vector3(mousePos.x/RenderTexRect.width, mousePos.y/RenderTexRect.height, 0f);
					firstMousePos= CameraInstance.ViewportToWorldPoint(normalMousePos);
				}
				if(Input.GetMouseButton(0)){
					//scroll mouse using GetMouseButton (as opposed to MouseDown) so that the scrolling will begin at the beginning of the scroll
					Vector3 mousePos = Input.mousePosition - (Vector3)RenderTexRect.position;
					Vector3 normalMousePos= new Vector3(mousePos.x/RenderTexRect.width, mousePos.y/RenderTexRect.height, 0f);

					// Moving the camera by the offset keeps the grabbed world point under the
					// pointer.
					transform.position-=(CameraInstance.ViewportToWorldPoint(normalMousePos) - firstMousePos);

					//bounds
					CurrentScrollDistance += (CameraInstance.ViewportToWorldPoint(normalMousePos) - firstMousePos).magnitude;
					//update framerate if camera is moving
					if(CurrentScrollDistance > 0f){
						Application.targetFrameRate = 30;
					}

					// The radius stays 0 until DetectBounds runs, and 0 turns the limit off.
					if(MaxDistanceFromCenter > 0f){
						Vector3 distFromCenter = transform.position - ScrollCenter;
						if(distFromCenter.magnitude > MaxDistanceFromCenter){
							// Pulls the camera back onto the circle's edge in the same direction.
							transform.position= ScrollCenter + (distFromCenter.normalized * MaxDistanceFromCenter);
							CurrentScrollDistance += (distFromCenter.normalized * MaxDistanceFromCenter).magnitude;
						}
					}
				}
			}
		}
		else{
			if(Input.GetMouseButton(0)){
				mouseIsDown= true;
			}
		}
		if(Input.GetMouseButton(0) == false){
			mouseIsDown= false;
			CurrentScrollDistance = 0f;

			Application.targetFrameRate= 30;
		}
	}

	void CheckForPick(){
		//Pick
		if(Input.GetMouseButtonDown(0)){
			// The panel rect is measured again on each click rather than read from the cached one.
			GameObject renderPanel = PopupNewGame.Instance.RenderPanel;
			RectTransform rTransform= renderPanel.GetComponent<RectTransform>();
			if(RectTransformUtility.RectangleContainsScreenPoint(rTransform, Input.mousePosition, UICamera.Instance.CameraInstance)){
				Vector3 renderPos = UICamera.Instance.CameraInstance.WorldToScreenPoint(renderPanel.transform.position);
				Vector3 mousePos = Input.mousePosition - renderPos;

				Vector3[] corners = new Vector3[4];
				renderPanel.GetComponent<RectTransform>().GetWorldCorners(corners);

				// GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so
				// corners 3 minus 0 give the width and 1 minus 0 the height in screen pixels.
				float width= UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[3]).x - UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[0]).x;
				float height= UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[1]).y - UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[0]).y;

				Vector3 normalMousePos= new Vector3(mousePos.x/width, mousePos.y/height, 0f);
				Ray ray = CameraInstance.ViewportPointToRay(normalMousePos);

				// Of all the 2D hits along the ray, only the first one carrying a Province goes to
				// the current mapmode.
				RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
				foreach(RaycastHit2D rayHit in hits){
					if(rayHit.transform.gameObject.GetComponent<Province>() != null){
						Mapmode currentMap = WorldController.Instance.CurrentMapmode.GetComponent<Mapmode>();
						currentMap.OnProvinceClick(rayHit.transform.gameObject.GetComponent<Province>());
						break;
					}
				}
			}
		}
	}

	Rect GetRenderTextureRect(){
		if(PopupNewGame.Instance != null){
			GameObject renderPanel = PopupNewGame.Instance.RenderPanel;

			Vector3 renderPos = UICamera.Instance.CameraInstance.WorldToScreenPoint(renderPanel.transform.position);

			Vector3[] corners = new Vector3[4];
			renderPanel.GetComponent<RectTransform>().GetWorldCorners(corners);

			float width= UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[3]).x - UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[0]).x;
			float height= UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[1]).y - UICamera.Instance.CameraInstance.WorldToScreenPoint(corners[0]).y;

			return new Rect(renderPos.x, renderPos.y, width, height);
		}
		// An empty rect has width 0, which makes Scrolling measure again on the next frame.
		return new Rect();
	}

	public void UpdateMipmaps(){
		foreach(Province province in WorldController.Instance.Provinces){
			province.GetComponent<SpriteRenderer>().sprite= province.Terrain.GetSprite();
		}
	}

	public void DetectBounds(){
		WorldController worldController= WorldController.Instance;
		if(worldController!= null){
			Province topmost=null;
			Province rightmost=null;
			Province downmost=null;
			Province leftmost=null;

			// One pass finds the province furthest in each of the four directions.
			foreach(Province province in worldController.Provinces){
				if(topmost == null || province.transform.position.y > topmost.transform.position.y){
					topmost = province;
				}
				if(rightmost == null || province.transform.position.x > rightmost.transform.position.x){
					rightmost = province;
				}
				if(downmost == null || province.transform.position.y < downmost.transform.position.y){
					downmost = province;
				}
				if(leftmost == null || province.transform.position.x < leftmost.transform.position.x){
					leftmost = province;
				}
			}

			// Midpoint of the extremes; x from -4 to 10 gives 3.
			float centerX = (leftmost.transform.position.x + rightmost.transform.position.x)/2;
			float centerY = (topmost.transform.position.y + downmost.transform.position.y)/2;
			ScrollCenter= new Vector3(centerX, centerY, transform.position.z);
			// The radius is the larger half-extent; x from -4 to 10 gives 7 and y from -2 to 6
			// gives 4, so the radius is 7.
			MaxDistanceFromCenter= Mathf.Max(rightmost.transform.position.x - centerX, topmost.transform.position.y - centerY);
		}
	}
}
