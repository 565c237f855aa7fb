/*
 * One entry in the production popup that names and shows a buildable. Assigning LinkedBuildable
 * fills in the label and icon, and adds build progress when the entry sits directly under the
 * popup's building list. Clicks hand the entry to PopupProduction, and Selected only recolours the
 * outline.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class BuildableEntry : MonoBehaviour
{
    public Buildable LinkedBuildable
    {
        get
        {
            return linkedBuildable;
        }
        set
        {
            linkedBuildable = value;
            Division div = linkedBuildable.GetComponent<Division>();
            ProvinceEnhancement enh = linkedBuildable.LinkedEnhancement;
            // Label priority is a Division name with its DivisionModernizer level, then the
            // enhancement title, then the plain build name. The division case needs a
            // DivisionModernizer component on the same object.
            if (div != null)
            {
                Name.text = div.DivisionName + " (" + linkedBuildable.GetComponent<DivisionModernizer>().CurrentLevel + ")";
            }
            else if (enh != null)
            {
                Name.text = enh.Title;
            }
            else
            {
                Name.text = linkedBuildable.BuildName;
            }
            if (transform.parent == PopupProduction.Instance.BuildingList.transform)
            {
                // The float cast avoids integer division. For example, RoundsToBuild 4 with
                // RoundsLeft 1 gives (3/4)*100 = 75, shown as " (75%)".
                float prog = ((linkedBuildable.RoundsToBuild - linkedBuildable.RoundsLeft)/((float)linkedBuildable.RoundsToBuild))*100;
                Name.text += " (" + prog.ToString("0")+"%)";
            }
            Icon.sprite = value.Sprite;
            Icon.color = Color.white;
        }
        
    }

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            // Yellow marks the selection. Deselecting restores the inspector-set OutlineColor
            // rather than a fixed colour.
            if (selected)
            {
                GetComponent<Outline>().effectColor = Color.yellow;
            }
            else
            {
                GetComponent<Outline>().effectColor = OutlineColor;
            }
        }
    }

    public void Click()
    {
        PopupProduction.Instance.BuildableEntry_Click(this);
    }

    public Image Icon;
    public Text Name;
    public Buildable linkedBuildable;
    public bool selected;
    public Color OutlineColor;
}
