/*
 * Lists global market offers as entries cloned from a template and filters them by the nation and
 * resource toggles. Show rebuilds one entry per offer from MarketController; UpdateEntries then
 * asks MarketController for the offers matching the toggles, shows only the entries linked to
 * those offers and reorders them by MaxUnits. A toggle change reruns only the filtering, not the
 * rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupMarket : PopupGeneral
{
    Nation nation;

    public static PopupMarket Instance;
    public GameObject PrefabMarketEntry;
    public GameObject Grid;
    public Text TitleOffers;
    public Toggle ToggleAll, ToggleAllied, ToggleYours;
    public Toggle ToggleMetal, ToggleOil, ToggleMaterial, ToggleMoney;

    void Awake()
    {
        Instance = this;
        // The template stays hidden and only its clones are shown.
        PrefabMarketEntry.SetActive(false);
    }

    public void Show(Nation nation)
    {
        Can_Game_UI_Code.OnlyShowNationPanel();

        this.nation = nation;

        CreateEntries();
        UpdateEntries();
    }

    /// <summary>
    /// Swaps neighbouring entries so those with larger MaxUnits come first, then applies the order
    /// through sibling indices. Both loops start at index 1, so the entry at index 0 keeps its
    /// place, and hidden entries are sorted too.
    /// </summary>
    void SortEntries()
    {
        MarketEntry[] entries = Grid.GetComponentsInChildren<MarketEntry>(true);
        for (int i = 0; i < entries.Length; i++)
        {
            for (int z = 1; z < entries.Length - 1; z++)
            {
                if (entries[z].LinkedOffer.MaxUnits < entries[z + 1].LinkedOffer.MaxUnits)
                {
                    MarketEntry temp = entries[z];
                    entries[z] = entries[z + 1];
                    entries[z + 1] = temp;
                }
            }
        }

        for (int i = 1; i < entries.Length; i++)
        {
            entries[i].transform.SetSiblingIndex(i);
        }
    }

    void CreateEntries()
    {
        // DestroyImmediate removes old entries at once, so later GetComponentsInChildren calls in
        // the same frame do not find them; the template is kept.
        foreach (MarketEntry me in Grid.GetComponentsInChildren<MarketEntry>(true))
        {
            if (me.gameObject != this.PrefabMarketEntry)
                DestroyImmediate(me.gameObject);
        }

        foreach(MarketOffer o in MarketController.Instance.Offers)
        {
            GameObject go = Instantiate(PrefabMarketEntry);
            go.transform.SetParent(Grid.transform);
            go.transform.localScale = Vector3.one;
            go.GetComponent<MarketEntry>().LinkedOffer = o;
            go.SetActive(true);
        }
    }

    void UpdateEntries()
    {
        List<Nation> filteredNations = new List<Nation>();
        // The allied filter adds every other member of the player's active alliances once.
        if(ToggleAllied.isOn)
        {
            foreach(ContractAlliance alliance in Player.Instance.Controlling.Diplomacy.GetActiveContracts<ContractAlliance>())
            {
                foreach(Nation n in alliance.Members)
                {
                    if (n != Player.Instance.Controlling && filteredNations.Contains(n) == false)
                        filteredNations.Add(n);
                }
            }
        }
        if(ToggleAll.isOn)
        {
            // The toggles combine, and each active one adds its nations to the same list.
            filteredNations.AddRange(WorldController.Instance.Nations);
        }
        if(ToggleYours.isOn)
        {
            filteredNations.Add(Player.Instance.Controlling);
        }

        List<Resource> filteredResources = new List<Resource>();
        // The controlling nation's own Resource components are what gets passed as the resource
        // filter.
        if(ToggleMetal.isOn)
        {
            filteredResources.Add(Player.Instance.Controlling.ResourceMetal.GetComponent<Resource>());
        }
        if(ToggleOil.isOn)
        {
            filteredResources.Add(Player.Instance.Controlling.ResourceOil.GetComponent<Resource>());
        }
        if (ToggleMaterial.isOn)
        {
            filteredResources.Add(Player.Instance.Controlling.ResourceMaterial.GetComponent<Resource>());
        }
        if (ToggleMoney.isOn)
        {
            filteredResources.Add(Player.Instance.Controlling.ResourceMoney.GetComponent<Resource>());
        }

        List<MarketOffer> filteredOffers = MarketController.Instance.GetFiltered(Player.Instance.Controlling, filteredNations,filteredResources.ToArray());

        foreach (MarketEntry me in Grid.GetComponentsInChildren<MarketEntry>(true))
        {
            // An entry is visible only when its offer is in the filtered result, and SetActive is
            // called only on a change.
            bool visible = filteredOffers.Contains(me.LinkedOffer);
            if (me.gameObject.activeSelf != visible)
                me.gameObject.SetActive(visible);
        }

        this.TitleOffers.text = "Global Market (" + filteredOffers.Count.ToString() + " offers found)";

        SortEntries();
        // The scrollbar is set to 0 and then to 1, so the final assignment is always a change from
        // the previous value.
        Grid.transform.parent.GetComponent<ScrollRect>().verticalScrollbar.value = 0;
        Grid.transform.parent.GetComponent<ScrollRect>().verticalScrollbar.value = 1;
    }

    public void Close_Click()
    {
        WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);
        Can_Game_UI_Code.Instance.gameObject.SetActive(true);
        Panel_Controlmenu.Instance.gameObject.SetActive(false);
        Player.Instance.Controlling.UpdateNationalResources();
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);

        Close();
    }

    public void Btn_CreateOffer_Click()
    {
        Can_Popups_Code.CreatePopupCreateOffer(nation, null);
    }

    public void Toggle_Changed()
    {
        UpdateEntries();
    }

    public void Help_Click()
    {
        RectTransform prt = Can_Popups_Code.Instance.GetComponent<RectTransform>();
        string text = "Trade menu\n";
        text += "\n";
        text += "This menu shows the world market.";
        text += " All nations can exchange ressources here.";
        text += "\n\n";
        text += "You cannot see any offers from nations that you are in war with or that sent you an embargo before.";

        Can_Tooltips.Instance.CreateTooltip(text, prt.rect.width * 0.7f, prt.rect.height * 0.9f);
    }
}
