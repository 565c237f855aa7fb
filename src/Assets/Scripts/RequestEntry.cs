/*
 * Manages one fading-in row in the requests panel, which stands for either a diplomatic message or
 * a division waiting to be placed. Awake records each child's original alpha and hides the row,
 * and Update then raises a shared multiplier to full over about a quarter second. LinkMessage or
 * LinkPlacableDivision fills the flag and label and stores the link that Click acts on. Click
 * opens the message popup or switches to placement mode, runs any extra callback, removes the row
 * from Panel_Requests and refreshes that panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RequestEntry : MonoBehaviour {

    public Image Flag;
    public Text Label;
    public DiplomaticMessage LinkedMessage;
    public Division LinkedPlacableDiv;
    public delegate void DelegateLinkedClick();
    public DelegateLinkedClick LinkedClick;

    /// <summary>
    /// Maps each UI object to its original alpha, so fading scales that value instead of
    /// overwriting it.
    /// </summary>
    Dictionary<GameObject, float> AlphaValues;
    float Alpha;

    void Awake()
    {
        AlphaValues = new Dictionary<GameObject, float>();

        // Records the original alpha of each Image before ApplyAlpha sets everything to 0; Text
        // alphas are recorded by ApplyAlpha on its first call.
        CheckAlphas(gameObject);

        Alpha = 0;

        ApplyAlpha(gameObject, 0);
    }
	
	void Update ()
    {
	    if(Alpha < 1)
        {
            float old = Alpha;

            // Rises 4 per second, so at 60 frames per second the row reaches full opacity after
            // about 15 frames (0.25 s).
            Alpha = Mathf.Clamp01(Alpha + 4 * Time.deltaTime);

            if(old != Alpha)
            {
                ApplyAlpha(this.gameObject, Alpha);
            }
        }

        // Don't show when the message expired in the mean time
        if(LinkedMessage != null && (LinkedMessage.RelatedContract == null))
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Sets the alpha of the target and all its descendants to original alpha times the multiplier,
    /// recording any original not yet stored before it is changed.
    /// </summary>
    void ApplyAlpha(GameObject target, float alpha)
    {
        Image image = target.GetComponent<Image>();
        Text text = target.GetComponent<Text>();

        if (image != null)
        {
            Color c = image.color;

            if (!AlphaValues.ContainsKey(image.gameObject))
            {
                AlphaValues.Add(image.gameObject, c.a);
            }

            c.a = AlphaValues[image.gameObject] * alpha;
            image.color = c;
        }

        if (text != null)
        {
            Color c = text.color;

            if (!AlphaValues.ContainsKey(text.gameObject))
            {
                AlphaValues.Add(text.gameObject, c.a);
            }

            c.a = AlphaValues[text.gameObject] * alpha;
            text.color = c;
        }

        foreach (Transform child in target.transform)
        {
            ApplyAlpha(child.gameObject, alpha);
        }
    }

    void CheckAlphas(GameObject parent)
    {
        if(parent.GetComponent<Image>() != null)
        {
            AlphaValues.Add(parent, parent.GetComponent<Image>().color.a);
        }

        foreach (Transform child in parent.transform)
        {
            CheckAlphas(child.gameObject);
        }
    }

    /// <summary>
    /// The message and its RelatedContract must both be non-null. A real flag keeps its own colours
    /// through a white tint, while a generic flag is tinted with the nation colour.
    /// </summary>
    public void LinkMessage(DiplomaticMessage msg)
    {
        Flag.sprite = msg.Sender.Flag;
        if(msg.Sender.HasRealFlag)
        {
            Flag.color = Color.white;
        }
        else
        {
            Flag.color = msg.Sender.NationColor;
        }
        Label.text     = msg.RelatedContract.ContractName;

        LinkedMessage = msg;
    }

    public void SetText(string txt)
    {
        Label.text = txt;
    }

    /// <summary>
    /// A null sprite hides the flag's parent object, which hides the whole icon frame and not just
    /// the image.
    /// </summary>
    public void SetIcon(Sprite sprite)
    {
        if(sprite != null)
        {
            Flag.transform.parent.gameObject.SetActive(true);
            Flag.sprite = sprite;
        }
        else
        {
            Flag.transform.parent.gameObject.SetActive(false);
        }
    }

    public void LinkPlacableDivision(Division div)
    {
        Flag.sprite = div.GetComponent<Buildable>().Sprite;
        Flag.color  = Color.white;
        Label.text  = div.DivisionName;

        LinkedPlacableDiv = div;
    }

    /// <summary>
    /// Nothing happens while any popup is open, and the row is not removed, so the click can be
    /// repeated later.
    /// </summary>
    public void Click()
    {
        if (!Can_Popups_Code.HasActivePopups())
        {
            if (LinkedMessage != null)
            {
                Can_Popups_Code.CreatePopupRequest(LinkedMessage);
            }

            if (LinkedPlacableDiv != null)
            {
                // Checked again because a popup opened just above for a linked message would stop
                // the switch to placement mode.
                if (Can_Popups_Code.HasActivePopups() == false)
                {
					//Deslect any provinces
					foreach(Province p in WorldController.Instance.Provinces)
					{
						p.Selected = false;
					}

					// Provinces are deselected first so that no earlier selection carries over
					// into placing mode. The division is then handed to the placing map mode.
					WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePlacing, Player.Instance.Controlling, true);
                    WorldController.Instance.MapmodePlacing.GetComponent<MapmodePlacing>().DivisionToPlace = this.LinkedPlacableDiv;
                }
            }

            if(LinkedClick != null)
            {
                LinkedClick();
            }

			// Delete from list
			Panel_Requests.Instance.DeleteEntry(this);

			// Update the GUI
            Panel_Requests.Instance.gameObject.SetActive(false);
            // Deactivating and then reactivating the panel makes Unity run its disable and enable
            // callbacks again.
            Panel_Requests.Instance.gameObject.SetActive(true);
        }
    }
	
}
