/*
 * A tile for a province enhancement. It shows level/max in green once the level is above zero and
 * in red otherwise, plus how many copies the owning nation has queued. Selection shows as a green
 * outline, and clicks go to PopupEnhancements.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class EnhancementEntry : MonoBehaviour
{

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            if (selected)
            {
                GetComponent<Outline>().effectColor = Color.green;
            }
            else
            {
                GetComponent<Outline>().effectColor = Color.black;
            }
        }
    }
    
    public void UpdateData()
    {
        Label.text = LinkedEnhancement.Level + "/" + LinkedEnhancement.MaxLevel;

        if (LinkedEnhancement.Level > 0)
        {
            Label.color = Color.green;
        }
        else
        {
            Label.color = Color.red;
        }

        Icon.sprite = LinkedEnhancement.Icon;
        Icon.color = Color.white;

        int Queued = 0;

        // Only queued items that carry a ProvinceEnhancement and whose Buildable links to this
        // same enhancement are counted. For example, level 1/3 with two queued shows "1/3 (+2)".
        foreach(GameObject building in LinkedEnhancement.GetProvince().OwnedBy.Production.CurrentlyBuilding)
        {
            ProvinceEnhancement enh = building.GetComponent<ProvinceEnhancement>();
            if (enh != null)
            {
                if (LinkedEnhancement == building.GetComponent<Buildable>().LinkedEnhancement)
                {
                    Queued += 1;
                }
            }
        }
        if (Queued > 0)
        {
            Label.text += " (+"+Queued+")";
        }
    }

    public void Click()
    {
        PopupEnhancements.Instance.Entry_Click(this);
    }

    public Text Label;
    public Image Icon;
    public ProvinceEnhancement LinkedEnhancement;
    private bool selected;
}
