/*
 * Runs the corps split dialog, where the player moves divisions of a corps between two lists by
 * clicking them, and the divisions in the "new corps" list are passed to
 * MilitaryController.SplitCorps. Show must run before a split, because it stores the corps and
 * fills the current list from its divisions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PopupSplitCorps : PopupGeneral {
    public static PopupSplitCorps Instance;

    public GameObject PrefabDivisionEntry;
    public GameObject ListCurrentCorps;
    public GameObject ListNewCorps;

    Corps corps;

    void Awake() {
        Instance = this;
        PrefabDivisionEntry.SetActive(false);
    }

    public void Btn_Cancel_Click() {
        Close();
    }

    public void Btn_Split_Click() {
        List<Division> newcorps = new List<Division>();

        // The divisions are collected in the order they appear in the new list, and that list is
        // the only input passed to SplitCorps.
        foreach (Transform child in ListNewCorps.transform) {
            newcorps.Add(child.GetComponent<DivisionListEntry>().LinkedDivision);
        }

        MilitaryController.Instance.SplitCorps(newcorps.ToArray());

        corps.Selected = false;
        Panel_Corps_Code.Instance.UpdateData();

        Close();
    }

    public void Show(Corps corps) {
        this.corps = corps;

        //Destroy old entries
        foreach (Transform child in ListCurrentCorps.transform) {
            // The template entry is skipped in case it is a child of either list, so later calls
            // to Show can still clone it.
            if (child != PrefabDivisionEntry.transform) {
                Destroy(child.gameObject);
            }
        }
        //Destroy old entries
        foreach (Transform child in ListNewCorps.transform) {
            if (child != PrefabDivisionEntry.transform) {
                Destroy(child.gameObject);
            }
        }

        //Add to list
        foreach (Division d in corps.Divisions) {
            GameObject newentry = Instantiate(PrefabDivisionEntry);
            newentry.transform.SetParent(ListCurrentCorps.transform);
            newentry.transform.localScale = Vector3.one;
            newentry.GetComponent<DivisionListEntry>().Title.text = d.DivisionName;
            newentry.GetComponent<DivisionListEntry>().LinkedDivision = d;
            newentry.SetActive(true);
        }
    }

    /// <summary>
    /// Clicking an entry moves it to the other list, which appends it as that list's last child.
    /// </summary>
    public void EntryClick(DivisionListEntry entry) {
        if (entry.transform.parent.gameObject == ListCurrentCorps) {
            entry.transform.SetParent(ListNewCorps.transform);
        } else {
            entry.transform.SetParent(ListCurrentCorps.transform);
        }
    }
}
