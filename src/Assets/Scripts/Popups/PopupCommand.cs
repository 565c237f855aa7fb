/*
 * Lists and edits the player's strategic orders, which are StrategicOrder components on the Player
 * object. One of four panels is visible at a time: the current orders table, order type creation,
 * target nation selection and troop type. Add and Back move between them. Picking an order type
 * stores it in LastSelectedNewOrder, and picking a target stores LastSelectedTarget. Add on the
 * troop type panel then attaches a new order of that type to the player and rebuilds the table.
 * Show must be called first: it initializes the entry lists and captures the default info text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupCommand : PopupGeneral {

    public GameObject PrefabOrderEntry;
    public GameObject PanelTable;
    public GameObject RemoveBtn;
    public GameObject PanelCreation;
    public GameObject PrefabNationEntry;
    public GameObject PanelNationSelect;
    public UnityEngine.UI.Toggle ToggleShowNeighbours;
    public GameObject PanelArmytype;
    public UnityEngine.UI.Toggle ToggleTypeAll;
    public UnityEngine.UI.Toggle ToggleTypeGuards;
    public UnityEngine.UI.Toggle ToggleTypeNoGuards;
    public GameObject AddBtn;
    public GameObject CloseBtn;
    public GameObject BackBtn;
    public UnityEngine.UI.Text InfoTxt;

    /// <summary>
    /// Captured in Show from the label's initial text and restored each time the table panel is
    /// shown.
    /// </summary>
    private string DefaultInfoTxt;

    private List<OrderEntry> OrderEntries;
    private List<NationSelectEntry> NationEntries;

    /// <summary>
    /// The order component on the clicked creation button. Only its type and its NeedsTarget and
    /// CanBeGiven checks are used; Add_Click creates a new component of its type.
    /// </summary>
    private StrategicOrder LastSelectedNewOrder;
    private Nation LastSelectedTarget;

    /// <summary>
    /// Hides the row template so that only clones appear. Show calls Awake again, which gives it
    /// fresh empty lists.
    /// </summary>
    private void Awake() {
        PrefabOrderEntry.SetActive(false);
        OrderEntries = new List<OrderEntry>();
        NationEntries = new List<NationSelectEntry>();
    }

    public void Show() {
        Awake();
        DefaultInfoTxt = InfoTxt.text;
        UpdateCurrentOrders();
        SwitchToCurrent();
        UpdateButtons();

    }

    /// <summary>
    /// Returns the first selected row, or null if none. Order_Click keeps at most one row selected.
    /// </summary>
    private OrderEntry GetSelected() {
        foreach (var entry in OrderEntries) {
            if (entry.Selected) return entry;
        }
        return null;
    }
    /// <summary>
    /// The Remove button's container is visible only while a row is selected.
    /// </summary>
    private void UpdateButtons() {
        RemoveBtn.transform.parent.gameObject.SetActive(GetSelected() != null);
    }

    /// <summary>
    /// The checks run in sequence against the panels' state at that moment. Their order makes one
    /// click go back exactly one step: after the nation panel switches to creation, the creation
    /// check has already been passed. The troop type panel returns to nation select only for orders
    /// that need a target.
    /// </summary>
    public void Back_Click() {
        if (PanelCreation.activeSelf) {
            SwitchToCurrent();
        }
        if (PanelNationSelect.activeSelf) {
            SwitchToCreation();
        }
        if (PanelArmytype.activeSelf) {
            if (LastSelectedNewOrder.NeedsTarget()) SwitchToNationSelect();
            else SwitchToCreation();
        }
    }
    public void Close_Click() {
        Close();
    }
    /// <summary>
    /// Relies on a row being selected, since the Remove button is shown only then. Destroys both
    /// the linked order and the row.
    /// </summary>
    public void Remove_Click() {
        var entry = GetSelected();
        this.OrderEntries.Remove(entry);
        GameObject.Destroy(entry.GetLinkedOrder());
        GameObject.Destroy(entry.gameObject);
        UpdateButtons();
    }
    /// <summary>
    /// Add has two roles. On the table panel it opens order creation. On the troop type panel it
    /// commits the new order. Switching to creation leaves the troop type panel inactive, so one
    /// click never does both.
    /// </summary>
    public void Add_Click() {
        if (PanelTable.activeSelf) {
            SwitchToCreation();
        }
        if (PanelArmytype.activeSelf) {
            // Adds a new component of the template's runtime type to the player, leaving the
            // template on the button untouched. The stored target is applied only to orders that
            // need one.
            var order = (StrategicOrder)Player.Instance.gameObject.AddComponent(LastSelectedNewOrder.GetType());
            if (order.NeedsTarget()) order.Target = LastSelectedTarget;
            else order.Target = null;
            // Each troop type toggle is copied into its own flag on the order.
            order.Armytype_UseAll = ToggleTypeAll.isOn;
            order.Armytype_GuardsOnly = ToggleTypeGuards.isOn;
            order.Armytype_NoGuards = ToggleTypeNoGuards.isOn;
            order.Active = true;
            // Switching the panel first and then rebuilding the table makes the new component
            // appear as a row.
            SwitchToCurrent();
            UpdateCurrentOrders();
        }
    }

    private void SwitchToCreation() {

        PanelTable.SetActive(false);
        PanelNationSelect.SetActive(false);
        PanelArmytype.SetActive(false);
        PanelCreation.SetActive(true);
        BackBtn.transform.parent.gameObject.SetActive(true);
        AddBtn.transform.parent.gameObject.SetActive(false);
        RemoveBtn.transform.parent.gameObject.SetActive(false);
        InfoTxt.text = "Select the order you want to add...";
    }
    private void SwitchToCurrent() {
        PanelNationSelect.SetActive(false);
        PanelCreation.SetActive(false);
        PanelArmytype.SetActive(false);
        PanelTable.SetActive(true);
        BackBtn.transform.parent.gameObject.SetActive(false);
        AddBtn.transform.parent.gameObject.SetActive(true);
        RemoveBtn.transform.parent.gameObject.SetActive(false);
        InfoTxt.text = DefaultInfoTxt;
    }
    private void SwitchToNationSelect() {
        InfoTxt.text = "Select the target nation for the chosen order...";
        PanelCreation.SetActive(false);
        PanelTable.SetActive(false);
        PanelArmytype.SetActive(false);
        PanelNationSelect.SetActive(true);
        BackBtn.transform.parent.gameObject.SetActive(true);
        AddBtn.transform.parent.gameObject.SetActive(false);
        RemoveBtn.transform.parent.gameObject.SetActive(false);
        // Hides the nation template so that only the clones made by UpdateNationList are shown.
        PrefabNationEntry.SetActive(false);
        UpdateNationList();
        ToggleShowNeighbours.isOn = false;
    }
    private void SwitchToArmytype() {
        InfoTxt.text = "Select the type of troops for the chosen order...";
        PanelNationSelect.SetActive(false);
        PanelCreation.SetActive(false);
        PanelTable.SetActive(false);
        PanelArmytype.SetActive(true);
        BackBtn.transform.parent.gameObject.SetActive(true);
        AddBtn.transform.parent.gameObject.SetActive(true);
        RemoveBtn.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys the old clones before rebuilding. The source is either every nation or, when the
    /// neighbours toggle is on, the neighbours given by the player's AIMain. The player's own
    /// nation is always skipped. Clones go under the template's parent.
    /// </summary>
    private void UpdateNationList() {
        foreach (var entry in NationEntries) {
            GameObject.Destroy(entry.gameObject);
        }
        NationEntries.Clear();


        IEnumerable<Nation> nations = null;

        if (!ToggleShowNeighbours.isOn) {
            nations = WorldController.Instance.Nations;
        } else {
            nations = Player.Instance.Controlling.GetComponent<AIMain>().GetNeighbours_Internal();
        }

        foreach (var n in nations) {
            if (n != Player.Instance.Controlling) {
                var nationEntry = Instantiate(PrefabNationEntry);
                nationEntry.transform.SetParent(PrefabNationEntry.transform.parent);
                nationEntry.transform.localScale = Vector3.one;
                nationEntry.SetActive(true);
                nationEntry.GetComponent<NationSelectEntry>().SetNation(n);
                NationEntries.Add(nationEntry.GetComponent<NationSelectEntry>());
            }
        }

    }
    /// <summary>
    /// Builds one row per StrategicOrder component on the player, in the order GetComponents
    /// returns them.
    /// </summary>
    private void UpdateCurrentOrders() {
        foreach (var entry in OrderEntries) {
            GameObject.Destroy(entry.gameObject);
        }
        OrderEntries.Clear();

        foreach (var order in Player.Instance.GetComponents<StrategicOrder>()) {
            var orderEntry = Instantiate(PrefabOrderEntry);
            orderEntry.transform.SetParent(PrefabOrderEntry.transform.parent);
            orderEntry.transform.localScale = Vector3.one;
            orderEntry.SetActive(true);
            orderEntry.GetComponent<OrderEntry>().SetOrder(order);
            OrderEntries.Add(orderEntry.GetComponent<OrderEntry>());
        }

    }

    /// <summary>
    /// Orders that need a target go to nation selection, where CanBeGiven is checked for each
    /// chosen nation. Other orders are checked here with a null target and go to troop type only if
    /// accepted. Otherwise an info popup is stacked on top of this one.
    /// </summary>
    public void OrderBtn_Click(GameObject button) {
        var order = button.GetComponent<StrategicOrder>();
        LastSelectedNewOrder = order;
        if (order.NeedsTarget()) {
            SwitchToNationSelect();
        } else if (order.CanBeGiven(Player.Instance.GetComponent<StrategicManager>(), null)) {
            SwitchToArmytype();
        } else {
            string s = "You cannot add this order now because a similar one already exists.";
            Can_Popups_Code.CreatePopupInfo("Info", s, false, Player.Instance.Controlling);
        }
    }
    /// <summary>
    /// Toggles the clicked row and clears all others. The row's Image serves as its highlight.
    /// Clicking the selected row again leaves no row selected, which hides Remove.
    /// </summary>
    public void Order_Click(GameObject entry) {
        var orderEntry = entry.GetComponent<OrderEntry>();
        orderEntry.Selected = !orderEntry.Selected;
        orderEntry.gameObject.GetComponent<UnityEngine.UI.Image>().enabled = orderEntry.Selected;
        foreach (var order in OrderEntries) {
            if (order != orderEntry) {
                order.Selected = false;
                order.gameObject.GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
        }
        UpdateButtons();
    }
    /// <summary>
    /// Checks the order against the clicked nation itself, and stores it as the target only when
    /// the order can be given.
    /// </summary>
    public void Nation_Click(GameObject entry) {
        if (LastSelectedNewOrder.CanBeGiven(Player.Instance.GetComponent<StrategicManager>(), entry.GetComponent<NationSelectEntry>().GetLinkedNation())) {
            LastSelectedTarget = entry.GetComponent<NationSelectEntry>().GetLinkedNation();
            SwitchToArmytype();
        } else {
            string s = "You cannot add this order now because a similar one already exists.";
            Can_Popups_Code.CreatePopupInfo("Info", s, false, Player.Instance.Controlling);
        }
    }
    /// <summary>
    /// Rebuilds the nation list from the new toggle state.
    /// </summary>
    public void ToggleShowNeighbours_Changed() {
        UpdateNationList();
    }

    public void Help_Click() {
        string s = "Strategic orders menu";
        s += "\n";
        s += "\n";
        s += "When size of your nation increases you may not want to command every corps manually, because it can";
        s += " become quite complex and tiring after some time.";
        s += "\n";
        s += "\n";
        s += "This menu makes it possible to give your army certain strategic orders. The AI will execute these orders";
        s += " automatically for you every round. For example if you want to have your borders protected by your troops, you can do so here by adding the appropriate order.";
        Can_Tooltips.Instance.CreateTooltip(s, 700f, 450f, -1f, true, 1f);
    }
}
