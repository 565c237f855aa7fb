/*
 * A row in the diplomacy popup for one contract. It shows a title, a grid of participant flags,
 * and a background colour for the selected, pending or standard state. The Contract setter writes
 * the bare title, and Update adds the pending or rounds-left suffix once, the first frame a
 * contract exists while dirty is set. AutoSizeGrid refits the flag cells to the grid rect every
 * frame. Pending must be set before CreateFlagSymbols and Selected run, because both read it when
 * colouring.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;
using System.Linq;

public class ContractListEntry : MonoBehaviour
{
    // Use this for initialization
    private void Awake()
    {
        Image = GetComponent<Image>();

        FlagGridComponent = FlagGrid.GetComponent<GridLayoutGroup>();
        FlagGridRect = FlagGrid.GetComponent<RectTransform>();

        dirty = true; // Update it at the start anyway
    }

    // Update is called once per frame

    private void Update()
    {
        // dirty stays set until a contract is present, so a contract assigned after Awake still
        // gets its suffix on its first frame. After that, Duration changes are not shown, because
        // dirty is never set again here.
        if (contract != null && dirty)
        {
            
            Title.text = contract.ContractName;
            if (Pending)
            {
                Title.text += " (pending)";
            }
            else if (!contract.Infinite)
            {
                Title.text += " ("+contract.Duration + " rounds left)";
            }
            dirty = false;
        }
        // This runs every frame, with or without a contract, so the cells follow any change to the
        // grid rect's size.
        AutoSizeGrid();
    }

    /// <summary>
    /// Columns are the child count capped at 4, and rows are ceil(children/columns); 6 flags give 4
    /// columns and 2 rows. Cell width is (width - 2*padding - spacing*(columns-1))/columns, so a
    /// 200-wide rect gives (200-4-15)/4 = 45.25.
    /// </summary>
    private void AutoSizeGrid()
    {
        GridLayoutGroup grid = FlagGridComponent;

        // Both flags are locals that stay false, so only the first branch of each check below ever
        // runs.
        bool CellSizeSet = false;
        bool SpacingSet = false;
        float Padding = 2;
        float Spacing = 5;
        float xSpacing = 0;
        float ySpacing = 0;

        Vector2 size = FlagGridRect.rect.size;

        int X = 1;
        int Y = 1;

        if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
        {
            X = Mathf.Clamp(grid.transform.childCount, 0, 4);
            Y = Mathf.CeilToInt(grid.transform.childCount / (float)X);
            // With a fixed column count, the row count is forced to at least 1 so the height
            // divisor is never zero rows.
            if (Y == 0)
                Y = 1;
        }
        if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
        {
            Y = grid.constraintCount;
            X = Mathf.CeilToInt(grid.transform.childCount / (float)Y);
        }

        grid.padding = new RectOffset((int)Padding, (int)Padding, (int)Padding, (int)Padding);

        if (!SpacingSet)
        {
            grid.spacing = new Vector2(Spacing, Spacing);
            xSpacing = Spacing;
            ySpacing = Spacing;
        }
        else
        {
            grid.spacing = new Vector2(xSpacing, ySpacing);
        }

        if (!CellSizeSet)
        {
            grid.cellSize = new Vector2((size.x - Padding  * 2 - xSpacing * (X - 1)) / X, (size.y - Padding * 2 - ySpacing * (Y - 1)) / Y);
        }
        else
        {
            grid.cellSize = new Vector2((size.x - Padding * 2 - xSpacing * (X - 1)) / X, grid.cellSize.y);
        }
    }

    /// <summary>
    /// Fills the flag grid with one image per nation, putting FirstFlagToShow first when it is
    /// among them.
    /// </summary>
    public void CreateFlagSymbols(Nation FirstFlagToShow, params Nation[] nations)
    {
        GridLayoutGroup grid = FlagGrid.GetComponent<GridLayoutGroup>();

        List<Nation> Nations = new List<Nation>(nations);

        // The swap writes into the params array itself, and the list is only used to find the
        // index. For example, [A,B,C] with first C becomes [C,B,A]. An absent nation leaves the
        // order unchanged.
        if (Nations.Contains(FirstFlagToShow))
        {
            Nation nat = nations[0];
            int index = Nations.IndexOf(FirstFlagToShow);
            nations[0] = FirstFlagToShow;
            nations[index] = nat;
        }

        // Only Length-1 copies are made, so the grid must already hold one child image. Otherwise
        // GetChild below runs out of children.
        for (int i = 0; i < nations.Length-1; i++)
        {
            GameObject flag = GameObject.Instantiate(FlagImage.gameObject);
            flag.transform.SetParent(grid.transform);
            flag.transform.localScale = Vector3.one;
            flag.transform.localPosition = Vector3.zero;
            flag.GetComponent<Image>().preserveAspect = true;

        }

        int j = 0;
        foreach(Nation nation in nations)
        {
            grid.transform.GetChild(j).GetComponent<Image>().sprite = nation.Flag;

            // Pending contracts draw flags at quarter alpha. Nations without a real flag are
            // tinted with their NationColor, and the others stay white.
            float pendingalpha = 1;
            if (Pending)
            {
                pendingalpha = 0.25f;
            }

            Color FlagColor = Color.white;


            if (!nation.HasRealFlag)
            {
                FlagColor = new Color(nation.NationColor.r, nation.NationColor.g, nation.NationColor.b, pendingalpha);
            }
            else
            {
                FlagColor = new Color(Color.white.r, Color.white.g, Color.white.b, pendingalpha);
            }

            grid.transform.GetChild(j).GetComponent<Image>().color = FlagColor;
            j++;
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
            // Selection overrides pending. An unselected pending row uses PendingColor rather than
            // StandardColor.
            if (selected)
            {
                Image.color = SelectedColor;
            }
            else if (!Pending)
            {
                Image.color = StandardColor;
            }
            else
            {
                Image.color = PendingColor;
            }
        }
    }

    public void Click()
    {
        PopupDiplomacy.Instance.Contract_Click(this);
    }

    public ContractGeneral Contract
    {
        get
        {
            return contract;
        }
        set
        {
            contract = value;
            // A null contract only clears the field and leaves the old title on screen.
            if (value != null)
            {
                Title.text = contract.ContractName;
                FlagImage.GetComponent<Image>().preserveAspect = true;
            }
        }
    }

    public Text Title;
    public Image FlagImage;
    public GameObject FlagGrid;
    public GridLayoutGroup FlagGridComponent;
    public Color StandardColor;
    Color StandardColorDark;
    public Color SelectedColor;
    Color SelectedColorDark;
    public Color PendingColor;
    Color PendingColorDark;
    public Image Image;
    public bool Pending;
    
    bool dirty;

    private ContractGeneral contract;
    private bool selected;

    RectTransform FlagGridRect;
}
