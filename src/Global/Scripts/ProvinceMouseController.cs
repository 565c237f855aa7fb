/*
 * Forwards a click on this province to the current mapmode's handler.
 */
using UnityEngine;

public class ProvinceMouseController : MonoBehaviour {
	
	void OnMouseUpAsButton() {
		WorldController.Instance.CurrentMapmode.GetComponent<Mapmode>().OnProvinceClick(this.GetComponent<Province>());
	}
}
