/*
 * Popup that ranks nations, including those moved into the deleted-nations container, by a rating
 * that depends on the chosen tab. Show builds a title row and one row per nation, sets visibility,
 * and then selects the last tab button. Each new tab sets the title columns, refreshes every row's
 * points, sorts the rows by rating and rebuilds the scroll view. In non-global mode, only the own
 * nation, its allies and deleted nations are made visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupStats : PopupGeneral
{
    public GameObject TabContainer;

    public GameObject PrefabStatEntry;

    public Button BtnMilitary;
    public Button BtnEco;
    public Button BtnTech;
    public Button BtnTerritory;
    public Button BtnSummary;

    public Color TabActiveColor;
    public Color TabInactiveColor;

    public ScrollRect ScrollRectObj;

    bool GlobalMode;
    bool QuitAfterClosed = false;

    List<StatisticEntry> Entries;
    StatisticEntry TitleEntry;

    Button SelectedTab;

    public void Show(bool globalMode = true, bool quitAfterClosed = false)
    {
        GlobalMode = globalMode;
        QuitAfterClosed = quitAfterClosed;
        // The prefab stays inactive as a template, and each clone is activated explicitly.
        PrefabStatEntry.gameObject.SetActive(false);

        List<Nation> nations = new List<Nation>(WorldController.Instance.Nations);
        // Deleted nations are collected as Nation components under a separate container, so
        // eliminated nations still get a row.
        nations.AddRange(WorldController.Instance.ContainerDeletedNations.GetComponentsInChildren<Nation>());

        // Add title entry..
        TitleEntry = Instantiate(PrefabStatEntry).GetComponent<StatisticEntry>();
        TitleEntry.transform.SetParent(PrefabStatEntry.transform.parent);
        TitleEntry.transform.localScale = Vector3.one;
        TitleEntry.transform.localPosition = Vector3.zero;
        // The title row is inset 5 units on the left and 65 on the right within the prefab's
        // parent.
        TitleEntry.GetComponent<RectTransform>().offsetMin = new Vector2(5, 0);
        TitleEntry.GetComponent<RectTransform>().offsetMax = new Vector2(-65, 0);
        TitleEntry.gameObject.SetActive(true);
        TitleEntry.Flag.gameObject.SetActive(false);
        TitleEntry.LabelPlace.text = "Rank";
        TitleEntry.LabelPoints.text = "Rating";
        TitleEntry.Visible = true;

        // Create list of entries..
        Entries = new List<StatisticEntry>();

        // Create entries..
        foreach (Nation nat in nations)
        {
            GameObject objEntry = Instantiate(PrefabStatEntry);
            objEntry.transform.SetParent(ScrollRectObj.transform.GetChild(0));
            objEntry.transform.localScale = Vector3.one;
            objEntry.transform.localPosition = Vector3.zero;
            objEntry.GetComponent<StatisticEntry>().LinkedNation = nat;

            Entries.Add(objEntry.GetComponent<StatisticEntry>());

            objEntry.SetActive(true);
        }

        // Update entries visibility..
        UpdateEntriesVisibility();

        // Select last tab..
        SelectTab(TabContainer.transform.GetChild(TabContainer.transform.childCount - 1).GetComponent<Button>());
    }

    public void Military_Click(Button sender)
    {
        SelectTab(sender);
    }

    public void Eco_Click(Button sender)
    {
        SelectTab(sender);
    }

    public void Tech_Click(Button sender)
    {
        SelectTab(sender);
    }

    public void Territory_Click(Button sender)
    {
        SelectTab(sender);
    }

    public void Summary_Click(Button sender)
    {
        SelectTab(sender);
    }

    void SelectTab(Button tab)
    {
        // Clicking the tab that is already active does nothing, so points are not recomputed or
        // re-sorted.
        if (SelectedTab != tab)
        {
            SelectedTab = tab;
            // Every tab button needs a child named "Light"; Find returns null otherwise, and this
            // line throws.
            tab.transform.Find("Light").gameObject.SetActive(true);
            foreach (Button btn in TabContainer.GetComponentsInChildren<Button>())
                if (btn != tab)
                    btn.transform.Find("Light").gameObject.SetActive(false);

            // Update entries..
            if (tab == BtnMilitary)
            {
                TitleEntry.SetColumns("Infantry", "Vehicles", "Divisions");
                foreach (StatisticEntry entry in Entries)
                    entry.UpdatePointsMilitary();
            }
            if (tab == BtnEco)
            {
                TitleEntry.SetColumns("Resources", "Industry");
                foreach (StatisticEntry entry in Entries)
                    entry.UpdatePointsEco();
            }
            if (tab == BtnTech)
            {
                // The tech tab passes no column names.
                TitleEntry.SetColumns();
                foreach (StatisticEntry entry in Entries)
                    entry.UpdatePointsTech();
            }
            if (tab == BtnTerritory)
            {
                TitleEntry.SetColumns("Provinces (owned)", "Provinces (controlled)");
                foreach (StatisticEntry entry in Entries)
                    entry.UpdatePointsTerritory();
            }
            if (tab == BtnSummary)
            {
                TitleEntry.SetColumns("Military", "Eco", "Tech", "Territory");
                foreach (StatisticEntry entry in Entries)
                    entry.UpdatePointsSummary();
            }

            // Sort entries..
            SortEntries();

            // Refresh scrollview..
            ScrollRectObj.gameObject.SetActive(false);
            // Turning the scroll view off and on again makes it rebuild its layout after the
            // sibling order has changed.
            ScrollRectObj.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only visible rows have their nation's rating recalculated; hidden rows keep their old rating
    /// but are still sorted.
    /// </summary>
    void UpdateEntriesVisibility()
    {
        foreach (StatisticEntry entry in Entries)
        {
            // Check if the row should be visible..
            if (GlobalMode)
                entry.Visible = true;
            else
            {
                // Own nation can always be visible..
                if (entry.LinkedNation == Player.Instance.Controlling)
                    entry.Visible = true;

                // Allies can be visible..
                if (Player.Instance.Controlling.Diplomacy.HasActive<ContractAlliance>(Player.Instance.Controlling, entry.LinkedNation))
                    entry.Visible = true;

                // Always show deleted nations..
                if (!WorldController.Instance.Nations.Contains(entry.LinkedNation))
                    entry.Visible = true;
            }

            // Update points..
            if (entry.Visible)
                entry.LinkedNation.GetComponent<Statistics>().UpdateRating();
        }
    }

    /// <summary>
    /// Bubble sort by rating, in descending order; it is stable because it swaps only on strictly
    /// lower ratings. For example, ratings 3, 9, 5 end as 9, 5, 3, with places "1.", "2." and "3.".
    /// </summary>
    void SortEntries()
    {
        for (int i = 0; i < Entries.Count; i++)
        {
            for (int j = 0; j < Entries.Count - 1; j++)
            {
                if (Entries[j].Rating < Entries[j + 1].Rating)
                {
                    StatisticEntry save = Entries[j];
                    Entries[j] = Entries[j + 1];
                    Entries[j + 1] = save;
                }
            }
        }

        foreach (StatisticEntry entry in Entries)
        {
            // Each row's sibling index follows its list position, and place labels count from 1.
            int index = Entries.IndexOf(entry);
            entry.transform.SetSiblingIndex(index);
            entry.LabelPlace.text = (index + 1) + ".";
        }

        // Move titlebar at top..
        TitleEntry.transform.SetSiblingIndex(1);
    }

    public void Ok_Click()
    {
        // The popup closes first; when quitAfterClosed was passed to Show, the game then returns
        // to the main menu.
        Close();

        if (QuitAfterClosed)
            Loader.Instance.GoBackToMainMenu();
    }
}
