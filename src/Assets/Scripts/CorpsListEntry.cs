/*
 * A row in the corps panel for one corps. It shows the avatar, organisation, division count, each
 * division's name, and a state line: fighting, moving, standing or surrendered. The Corps setter
 * links the object's Corps component and rebuilds the row. Update rebuilds whenever Dirty is set,
 * resizes the row to fit the division list each frame, and destroys the row once the linked corps
 * is gone. Pointer handlers toggle corps selection and tell the game UI that the mouse is over the
 * GUI.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class CorpsListEntry : MonoBehaviour
{
    private Corps LinkedCorps;

    // Use this for initialization
    private void Awake()
    {
        StateText.text = string.Empty;
        LayoutElement = GetComponent<LayoutElement>();
        Avatar.color = Color.white;
        DivPanelChildRect = DivPanel.transform.GetChild(0).GetComponent<RectTransform>();
        // At Awake no corps is set yet, so this call changes nothing until the Corps setter runs.
        UpdateData();
    }

    private void Update()
    {

        // Unity's overloaded null check is also true for a destroyed component. CorpsWasSet
        // separates a row still waiting for its corps from one whose corps has vanished, and only
        // the latter is destroyed.
        if (LinkedCorps == null)
        {
            if (CorpsWasSet)
                Destroy(gameObject);
            return;
        }


        if (Dirty == true)
        {
            UpdateData();
            Dirty = false;
        }

        if (LinkedCorps.Divisions.Count > 0)
        {
            // Row height is MinHeight plus the height of the division panel's first child. It is
            // refreshed each frame so it follows text layout changes after the rebuild.
            DivPanel.preferredHeight = DivPanelChildRect.rect.height;
            LayoutElement.preferredHeight = MinHeight + DivPanel.preferredHeight;
        }
    }
    
    private void UpdateData()
    {
        if (corps != null)
        {
            Avatar.sprite = LinkedCorps.GetMostOftenDivision().GetComponent<Buildable>().Sprite;
            OrgText.text = "Organisation: " + LinkedCorps.GetOrg().ToString("0") + "/" + LinkedCorps.GetMaxOrg().ToString("0");
            DivCounter.text = LinkedCorps.Divisions.Count.ToString() + " Divisions";


            // Destroy is deferred to the end of the frame, so indexing by childCount still reaches
            // every old entry.
            for (int i = 0; i < DivisionList.transform.childCount; i++)
            {
                Destroy(DivisionList.transform.GetChild(i).gameObject);
            }

            foreach (Division div in LinkedCorps.Divisions)
            {
                // Each division name is a clone of the DivCounter text, restyled to a fixed
                // 16-point size with no wrapping.
                Text text = GameObject.Instantiate(DivCounter);
                text.text = div.DivisionName;
                text.transform.SetParent(DivisionList.transform);
                text.transform.localScale = Vector3.one;
                text.resizeTextForBestFit = false;
                text.fontSize = 16;
                text.horizontalOverflow = HorizontalWrapMode.Overflow;
            }


            if (corps != null && LinkedCorps.Divisions.Count > 0)
            {
                DivPanel.preferredHeight = DivPanel.transform.GetChild(0).GetComponent<RectTransform>().rect.height;
                LayoutElement.preferredHeight = MinHeight + DivPanel.preferredHeight;
            }



            if (corps.GetComponent<Corps>().Selected)
            {
                SetColor(SelectedColor);
            }
            else
            {
                SetColor(UnselectedColor);
            }

            if (LinkedCorps.IsInBattle())
            {
                if (LinkedCorps.IsInBattleDefender())
                {
                    StateText.text = "Fighting (as defender)";
                }
                else
                {
                    StateText.text = "Fighting (as attacker)";
                }
                StateText.color = Color.red;
            }
            else if (LinkedCorps.HasMoveOrder())
            {
                StateText.text = "Moving";
                StateText.color = Color.green;
            }
            else
            {
                StateText.text = "Standing";
                StateText.color = Color.white;
            }

            // Checked last, so "Surrendered" overrides the battle and movement text.
            if (LinkedCorps.Surrendered)
            {
                StateText.text = "Surrendered";
                StateText.color = Color.white;
            }
        }
    }

    public void PointerDown()
    {
        Can_Game_UI_Code.Instance.SetMouseOnGui(true);
        // Selection is toggled before the panel is notified. Dirty then makes the next Update
        // repaint the row colour.
        corps.GetComponent<Corps>().Selected = !corps.GetComponent<Corps>().Selected;
        Panel_Corps_Code.Instance.CorpsEntry_Click(this);
        Dirty = true;
    }

    public void PointerUp()
    {
        Can_Game_UI_Code.Instance.SetMouseOnGui(false);
    }

    public void SetColor(Color color)
    {
        GetComponent<Image>().color = color;
        // Multiplying a Color by 0.5 scales alpha too, so the division list is darker and half as
        // opaque as the row.
        DivisionList.GetComponent<Image>().color = color * 0.5f;
    }

    public GameObject Corps
    {
        get
        {
            return corps;
        }
        set
        {
            corps = value;
            // The value must be a non-null GameObject carrying a Corps component.
            LinkedCorps = corps.GetComponent<Corps>();
            CorpsWasSet = true;
            Dirty = true;
            UpdateData();
        }
    }

    public GameObject DivisionList;
    public LayoutElement DivPanel;
    public LayoutElement LayoutElement;
    public RectTransform DivPanelChildRect;

    private GameObject corps;
    public Text DivCounter;
    public Text OrgText;
    public Text StateText;

    public Image Avatar;
    public float MinHeight;

    public Color SelectedColor;
    public Color UnselectedColor;

    private bool CorpsWasSet;
    public bool Dirty;
}
