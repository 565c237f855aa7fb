/*
 * Collapsible panel that shows how many of the controlled nation's ICBMs still have no target, and
 * switches the map between the ICBM and political mapmodes. Open and Close resize the panel and
 * toggle its inner controls, and the Opened flag decides which of them CloseOpen_Click calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_ICBMs : MonoBehaviour 
{
	public static Panel_ICBMs Instance;
	
	public GameObject PanelButton;
	public GameObject PanelCloseBtn;
	
	public Button OpenBtn;
	public Text Title;
	
	bool Opened = false;

	void Awake()
	{
		Instance = this;
	}
	
	void Start()
	{
		Close();
	}
	
	public void Show()
	{
		// Remaining missiles are ICBMs minus assigned targets: 5 with 2 targets shows 3.
		Title.text = "" + (Player.Instance.Controlling.ICBMs - Player.Instance.Controlling.ICBMTargets.Count);
	}
	
	void Close()
	{
		Opened = false;
		PanelButton.SetActive(false);
		PanelCloseBtn.SetActive(false);
		GetComponent<RectTransform>().sizeDelta = new Vector2(110, 60);
		OpenBtn.interactable = true;
	}
	
	void Open()
	{
		Opened = true;
		GetComponent<RectTransform>().sizeDelta = new Vector2(110, 204);
		PanelButton.SetActive(true);
		PanelCloseBtn.SetActive(true);
		OpenBtn.interactable = false;
	}
	
	public void CloseOpen_Click()
	{
		if(Opened)
		{
			Close();
			WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePolitical, Player.Instance.Controlling);
			
			// Closing with nothing left to assign, for example 3 ICBMs and 3 targets, hides the
			// whole panel.
			if(Player.Instance.Controlling != null && Player.Instance.Controlling.ICBMs - Player.Instance.Controlling.ICBMTargets.Count <= 0)
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			Open();
		}
	}
	
	public void Red_Click()
	{
		WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodeICBM, Player.Instance.Controlling, true);
	}
}
