/*
 * A diplomacy popup row for one nation. Setting Nation shows the flag and the relation from the
 * player's controlling nation, coloured white at zero and shading toward green or red. Selected
 * only shows or hides the background image.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class NationListEntry : MonoBehaviour
{

    public Nation Nation
    {
        get
        {
            return nation;
        }
        set
        {
            nation = value;
            FlagImage.sprite = value.Flag;
            float rel = RelationController.Instance.GetRelation(Player.Instance.Controlling, value);
            Caption.text = rel.ToString("0");
            // Color.Lerp clamps its factor. Relation 50 is halfway from white to green, -25 is a
            // quarter of the way to red, and anything beyond ±100 is fully coloured.
            if (rel == 0)
            {
                Caption.color = Color.white;
            }
            if (rel > 0)
            {
                Caption.color = Color.Lerp(Color.white, Color.green, rel/100f);
            }
            if (rel < 0)
            {
                Caption.color = Color.Lerp(Color.white, Color.red, rel / -100f);
            }
            if (!value.HasRealFlag)
            {
                FlagImage.color = value.NationColor;
            }
            else
            {
                FlagImage.color = Color.white;
            }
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
            Background.enabled = value;
        }
    }

    public void Click()
    {
        PopupDiplomacy.Instance.Nation_Click(this);
    }

    private Nation nation;
    public Color StandardColor;
    public Color SelectionColor;
    Color StandardOutline;
    Color SelectedOutline;
    public Image FlagImage;
    public Image Background;
    private Outline Outline;
    public Text Caption;
    private bool selected;
}
