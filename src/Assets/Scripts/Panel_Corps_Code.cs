/*
 * Lists the corps of one province that belong to the nation the player controls, and drives the
 * split, unite, suspend and select-all actions on them. Show stores the province and rebuilds the
 * entries from a prefab. UpdateManagingButtons then shows or hides the action buttons by how many
 * corps of that province are selected. Every action reads the Selected flag on the Corps objects
 * themselves, not SelectedEntries. Actions that change the set of corps either rebuild the list
 * through Show or mark the entries Dirty.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Panel_Corps_Code : MonoBehaviour
{
    public static Panel_Corps_Code Instance;

    public GameObject PrefabCorpsListEntry;
    public GameObject CorpsListUI;

    public Button BtnSplit;
    public Button BtnUnite;
    public Button BtnSelectAll;
    public Button BtnSuspend;

    /// <summary>
    /// Created in Awake and emptied by Btn_SelectAll_Click; no method in this class adds to it.
    /// </summary>
    public HashSet<CorpsListEntry> SelectedEntries;
    /// <summary>
    /// The province last passed to Show; UpdateData and every button handler read it again, so they
    /// act on whatever province is currently shown.
    /// </summary>
    Province province;

    void Awake()
    {
        Instance = this;
        SelectedEntries = new HashSet<CorpsListEntry>();
    }

    public void Show(Province province)
    {
        this.province = province;

        // DestroyImmediate detaches each child at once while the foreach walks the same transform,
        // which shifts later children past the enumerator; the outer loop repeats until childCount
        // reaches zero, so none remain.
        while (CorpsListUI.transform.childCount > 0)
        {
            foreach (Transform t in CorpsListUI.transform)
            {
                DestroyImmediate(t.gameObject);
            }
        }

        // A null province leaves the list empty; the button update below then sees no selected
        // corps.
        if (province != null)
        {
            foreach (Corps corps in province.GetCorpsArray()) //Just list each corps we find
            {
                // Foreign corps in the same province get no entry.
                if (corps.OwnedBy == Player.Instance.Controlling)
                {
                    GameObject entry = Instantiate(PrefabCorpsListEntry);
                    entry.GetComponent<CorpsListEntry>().Corps = corps.gameObject;
                    entry.transform.SetParent(CorpsListUI.transform);

                    // SetParent keeps the world transform by default, so the local position and
                    // scale are reset afterwards to place the entry at the list's origin at scale
                    // 1.
                    entry.transform.localPosition = Vector3.zero;
                    entry.transform.localScale = Vector3.one;
                }
            }
        }

        CorpsListUI.GetComponent<RectTransform>().offsetMax = Vector2.zero; //Magic to let the list start beeing created on the top

        UpdateManagingButtons();
    }

    public void UpdateData()
    {
        // Re-runs Show with the stored province, rebuilding every entry from scratch.
        Show(province);
    }

    public void Btn_Split_Click()
    {
        List<Corps> selectedCorps = new List<Corps>();
        foreach (Corps c in province.GetCorpsArray())
        {
            if (c.Selected)
            {
                selectedCorps.Add(c);
            }
        }

        // Same rule as the Split button's visibility: exactly one selected corps with at least two
        // divisions; any other selection makes the click do nothing.
        if (selectedCorps.Count == 1 && selectedCorps[0].Divisions.Count > 1)
        {
            Can_Popups_Code.CreatePopupSplitCorps(selectedCorps[0]);
        }
    }

    public void Btn_Suspend_Click()
    {
        PopupYesNo pop = Can_Popups_Code.CreatePopupYesNo("Suspend", "Do you want to suspend the selected corps?");
        // The body runs only when Yes is clicked, so province and each Selected flag are read at
        // that moment, not when the button was pressed.
        pop.YesClicked = delegate
        {
            foreach (Corps c in new List<Corps>(province.GetCorps())) //Needs a copy of its own to change the list of province.GetCorps()
            {
                if (c.Selected)
                {
                    MilitaryController.Instance.SuspendCorps(c);
                }
            }
        };

        //The list-entries will refresh itself so we don't need to call it.
        UpdateManagingButtons();
    }

    public void Btn_SelectAll_Click()
    {
        Corps[] corpsInList = province.GetCorpsArray();

        // Counts selected own corps plus all foreign ones, so the sum equals corpsInList.Length
        // only when every own corps is selected. Example: 3 own corps (1 selected) and 2 foreign
        // give 3 of 5, so all own corps get selected; with all 3 selected the sum is 5 of 5 and
        // all are deselected.
        int amountSelected = 0;
        foreach(Corps c in corpsInList)
        {
            if(c.Selected || c.OwnedBy != Player.Instance.Controlling)
            {
                amountSelected++;
            }
        }

        bool mustSelect = false;

        //When there still is at least one not selected own corps, select all. Otherwise deselect all
        if (amountSelected < corpsInList.Length)
        {
            mustSelect = true;
        }

        foreach (Corps c in corpsInList)
        {
            if (c.OwnedBy == Player.Instance.Controlling) //Only change owned ones, enemy corps can't be selected anyway so keep stored selection
            {
                c.Selected = mustSelect;
                if (mustSelect)
                {
                    // Waypoints follow each own corps' new selection state.
                    WorldController.Instance.CreateWaypoints(c, false);
                }
                else
                {
                    WorldController.Instance.RemoveWaypoints(c, false);
                }
            }

        }

        foreach (Transform t in CorpsListUI.transform) //Mark all entries as dirty to recreate them
        {
            t.GetComponent<CorpsListEntry>().Dirty = true;
        }

        UpdateManagingButtons();
        SelectedEntries.Clear();
    }

    public void Btn_Unite_Click()
    {
        List<Corps> selectedCorps = new List<Corps>();
        foreach (Corps c in province.GetCorpsArray())
        {
            if (c.Selected)
            {
                selectedCorps.Add(c);
            }
        }

        // Needs at least two selected corps; with fewer, only the scroll reset and the button
        // update below run.
        if (selectedCorps.Count > 1)
        {
            CorpsListEntry[] entries = CorpsListUI.GetComponentsInChildren<CorpsListEntry>();
            for(int i = 0; i < entries.Length; i++)
            {
                //Destroy these objects because we are about to delete the variables they point to in the next statement.
                //After this the list will be rebuild with the corpses that are left
                if (selectedCorps.Contains(entries[i].Corps.GetComponent<Corps>()))
                {
                    Destroy(entries[i].gameObject);
                }
            }

            MilitaryController.Instance.UniteCorps(selectedCorps.ToArray());

            Show(province);
            
        }
        // The scrollbar is set to 0 and then to 1, so the final assignment is always a change from
        // the previous value and ends at 1; this runs even when nothing was united.
        CorpsListUI.transform.parent.GetComponent<ScrollRect>().verticalScrollbar.value = 0;
        CorpsListUI.transform.parent.GetComponent<ScrollRect>().verticalScrollbar.value = 1;

        UpdateManagingButtons();
    }

    private List<Corps> GetSelectedCorps()
    {
        List<Corps> selectedCorps = new List<Corps>();
        // A null province gives an empty list, which sends UpdateManagingButtons into its
        // zero-selection branch.
        if (province != null)
        {
            foreach (Corps c in province.GetCorpsArray())
            {
                if (c.Selected)
                {
                    selectedCorps.Add(c);
                }
            }
        }
        return selectedCorps;
    }

    /// <summary>
    /// Public form of the flagging done at the end of Btn_SelectAll_Click, without the button
    /// update.
    /// </summary>
    public void MarkEntriesAsDirty()
    {
        foreach (Transform t in CorpsListUI.transform) //Mark all entries as dirty to recreate them
        {
            t.GetComponent<CorpsListEntry>().Dirty = true;
        }
    }

    /// <summary>
    /// Toggles each button's parent object, so the whole parent is hidden, not just the button. The
    /// three count branches exclude each other, and Select All stays visible in all of them.
    /// </summary>
    public void UpdateManagingButtons()
    {
        List<Corps> selectedCorps = GetSelectedCorps();

        if (selectedCorps.Count == 0)
        {
            BtnSplit.transform.parent.gameObject.SetActive(false);
            BtnUnite.transform.parent.gameObject.SetActive(false);
            BtnSuspend.transform.parent.gameObject.SetActive(false);
            BtnSelectAll.transform.parent.gameObject.SetActive(true);
        }

        if (selectedCorps.Count == 1)
        {
            // Split shows only for a single corps with more than one division: 2 divisions shows
            // it, 1 hides it.
            BtnSplit.transform.parent.gameObject.SetActive(selectedCorps[0].Divisions.Count > 1);
            BtnUnite.transform.parent.gameObject.SetActive(false);
            BtnSuspend.transform.parent.gameObject.SetActive(true);
            BtnSelectAll.transform.parent.gameObject.SetActive(true);
        }

        if (selectedCorps.Count > 1)
        {
            BtnSplit.transform.parent.gameObject.SetActive(false);
            BtnUnite.transform.parent.gameObject.SetActive(true);
            BtnSelectAll.transform.parent.gameObject.SetActive(true);
            BtnSuspend.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Acts on the Selected value the corps has when this runs, creating waypoints for a selected
    /// corps and removing them otherwise, then recounts the buttons.
    /// </summary>
    public void CorpsEntry_Click(CorpsListEntry entry)
    {
        Corps corps = entry.Corps.GetComponent<Corps>();

        if (corps.Selected)
        {
            WorldController.Instance.CreateWaypoints(corps, false);
        }
        else
        {
            WorldController.Instance.RemoveWaypoints(corps, false);
        }
        UpdateManagingButtons();
    }
}
