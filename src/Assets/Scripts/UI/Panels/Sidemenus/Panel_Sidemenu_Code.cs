/*
 * Side menu with two tabs for the last shown province: a province view and a corps view, each a
 * separate panel singleton. ShowProvince and ShowCorps store the province, turn one panel on and
 * the other off, and pass the province to the panel that is on. They then recolour the tab
 * buttons: the active tab takes TabButtonColorNormal and the other takes TabButtonColorBackground,
 * for the normal, pressed and highlighted states alike. The tab click handlers reopen lastShown,
 * and Update hides the menu while nothing has been shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Sidemenu_Code : MonoBehaviour
{
    public static Panel_Sidemenu_Code Instance;
    /// <summary>
    /// Stays null until ShowProvince or ShowCorps runs, and the click handlers and Flag_Click
    /// dereference it.
    /// </summary>
    private Province lastShown;
    public Button BtnViewCorps;
    public Button BtnViewProvince;
    public UnityEngine.Color TabButtonColorNormal;
    public UnityEngine.Color TabButtonColorBackground;
    public Text TerrainTypeTxt;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (lastShown == null)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void ShowProvince(Province province)
    {
        this.lastShown = province;
        Panel_Province_Code.Instance.gameObject.SetActive(true);
        Panel_Corps_Code.Instance.gameObject.SetActive(false);

        Panel_Province_Code.Instance.Show(province);

        // ColorBlock is a struct, so it is copied, edited and assigned back. Giving pressed and
        // highlighted the same colour keeps the tab from changing on hover or press.
        ColorBlock cb = BtnViewProvince.colors;
        cb.normalColor = this.TabButtonColorNormal;
        cb.pressedColor = cb.normalColor;
        cb.highlightedColor = cb.normalColor;
        BtnViewProvince.colors = cb;

        cb = BtnViewCorps.colors;
        cb.normalColor = this.TabButtonColorBackground;
        cb.pressedColor = cb.normalColor;
        cb.highlightedColor = cb.normalColor;
        BtnViewCorps.colors = cb;

        this.TerrainTypeTxt.text = province.Terrain.Name;
    }

    public void ShowCorps(Province province)
    {
        this.lastShown = province;
        Panel_Corps_Code.Instance.gameObject.SetActive(true);
        Panel_Province_Code.Instance.gameObject.SetActive(false);

        Panel_Corps_Code.Instance.Show(province);

        ColorBlock cb = BtnViewCorps.colors;
        cb.normalColor = this.TabButtonColorNormal;
        cb.pressedColor = cb.normalColor;
        cb.highlightedColor = cb.normalColor;
        BtnViewCorps.colors = cb;

        cb = BtnViewProvince.colors;
        cb.normalColor = this.TabButtonColorBackground;
        cb.pressedColor = cb.normalColor;
        cb.highlightedColor = cb.normalColor;
        BtnViewProvince.colors = cb;
    }

    public void Btn_Province_Click(GameObject sender)
    {
        // Clicks are ignored for water provinces.
        if (!this.lastShown.Terrain.Water)
        {
            this.ShowProvince(this.lastShown);

            ColorBlock cb = BtnViewProvince.colors;
            cb.normalColor = this.TabButtonColorNormal;
            cb.pressedColor = cb.normalColor;
            cb.highlightedColor = cb.normalColor;
            BtnViewProvince.colors = cb;

            cb = BtnViewCorps.colors;
            cb.normalColor = this.TabButtonColorBackground;
            cb.pressedColor = cb.normalColor;
            cb.highlightedColor = cb.normalColor;
            BtnViewCorps.colors = cb;

            // Switching to the province view deselects every selected corps and removes all
            // waypoints.
            foreach (Corps c in Player.Instance.GetSelectedCorps())
            {
                c.Selected = false;
            }
            WorldController.Instance.RemoveAllWaypoints(false);
        }
    }

    public void Btn_Corps_Click(GameObject sender)
    {
        // The corps tab opens only for provinces owned by the side the player controls.
        if (this.lastShown.OwnedBy == Player.Instance.Controlling)
        {
            this.ShowCorps(this.lastShown);

            ColorBlock cb = BtnViewCorps.colors;
            cb.normalColor = this.TabButtonColorNormal;
            cb.pressedColor = cb.normalColor;
            cb.highlightedColor = cb.normalColor;
            BtnViewCorps.colors = cb;

            cb = BtnViewProvince.colors;
            cb.normalColor = this.TabButtonColorBackground;
            cb.pressedColor = cb.normalColor;
            cb.highlightedColor = cb.normalColor;
            BtnViewProvince.colors = cb;
        }
    }

    public void Flag_Click()
    {
        // Opens diplomacy with the owner of the shown province.
        Can_Game_UI_Code.Instance.Btn_Diplomacy_Click(lastShown.OwnedBy);
    }
}
