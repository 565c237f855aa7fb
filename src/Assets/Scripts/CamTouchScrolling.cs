using UnityEngine;

public class CamTouchScrolling : MonoBehaviour {

	//how far the current press has dragged the map (0 between drags)
	public float CurrentScrollDistance = 0f;

	private float MaxDistanceFromCenter = 0f;
	private Vector3 ScrollCenter;
	private Vector3 firstMousePos;

	void Update () {
		//scroll with one finger or the mouse; two fingers zoom
		if(Input.touchCount <= 1){
			if(Input.GetMouseButtonDown(0)){
				//save metrics for scroll
				firstMousePos= MouseWorldPos();
			}
			if(Input.GetMouseButton(0)){
				//keep the point grabbed at the press under the mouse
				Vector3 delta= MouseWorldPos() - firstMousePos;
				transform.position-= delta;
				CurrentScrollDistance+= delta.magnitude;

				//bounds
				if(MaxDistanceFromCenter > 0f){
					Vector3 distFromCenter= transform.position - ScrollCenter;
					if(distFromCenter.magnitude > MaxDistanceFromCenter){
						transform.position= ScrollCenter + (distFromCenter.normalized * MaxDistanceFromCenter);
					}
				}
			}
		}
		if(Input.GetMouseButton(0) == false){
			CurrentScrollDistance= 0f;
		}
	}

	Vector3 MouseWorldPos(){
		Vector3 normalMousePos= new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0f);
		return MainCamera.CameraInstance.ViewportToWorldPoint(normalMousePos);
	}

	public void DetectBounds(){
		WorldController worldController= WorldController.Instance;
		float minX= float.MaxValue, maxX= float.MinValue, minY= float.MaxValue, maxY= float.MinValue;
		foreach(Province province in worldController.Provinces){
			Vector3 pos= province.transform.position;
			minX= Mathf.Min(minX, pos.x);
			maxX= Mathf.Max(maxX, pos.x);
			minY= Mathf.Min(minY, pos.y);
			maxY= Mathf.Max(maxY, pos.y);
		}
		ScrollCenter= new Vector3((minX + maxX) / 2, (minY + maxY) / 2, transform.position.z);
		MaxDistanceFromCenter= Mathf.Max((maxX - minX) / 2, (maxY - minY) / 2);
	}
}
