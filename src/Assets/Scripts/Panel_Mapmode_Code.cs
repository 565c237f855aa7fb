/*
 * Drives the mapmode buttons and the end-of-turn button. The political and diplomacy buttons work
 * as a pair: the active one is painted in the dark color and the other in the light one. The
 * resources button toggles an eco view on its own. Both shades come from the political button in
 * Awake, so that button's colors define them.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Mapmode_Code : MonoBehaviour
{
    bool ecoViewOn = false;

    UnityEngine.Color darkColor;
    UnityEngine.Color lightColor;

    public Button PoliticMapButton;
    public Button DiplomacyMapButton;
    public Button ResourcesMapButton;
    public Button TurnButton;

    public static Panel_Mapmode_Code Instance;

    void Awake()
    {
        Instance = this;
        // The pressed color becomes the active shade and the normal color the inactive one; the
        // political button is then painted active so it shows as active from the start.
        darkColor = PoliticMapButton.colors.pressedColor;
        lightColor = PoliticMapButton.colors.normalColor;

        ColorBlock cb = PoliticMapButton.colors;
        cb.normalColor = darkColor;
        cb.highlightedColor = darkColor;
        PoliticMapButton.colors = cb;
    }

    public void Btn_PoliticalMap_Click()
    {
        WorldController wc = WorldController.Instance;

        // ColorBlock is a struct, so the edited copy has to be assigned back to take effect.
        ColorBlock cb = PoliticMapButton.colors;
        cb.normalColor = darkColor;
        cb.highlightedColor = darkColor;
        PoliticMapButton.colors = cb;

        cb = DiplomacyMapButton.colors;
        cb.normalColor = lightColor;
        cb.highlightedColor = lightColor;
        DiplomacyMapButton.colors = cb;

        wc.SwitchMapmode(wc.MapmodePolitical, Player.Instance.Controlling);
    }

    public void Btn_DiplomacyMap_Click()
    {
        WorldController wc = WorldController.Instance;

        ColorBlock cb = DiplomacyMapButton.colors;
        cb.normalColor = darkColor;
        cb.highlightedColor = darkColor;
        DiplomacyMapButton.colors = cb;

        cb = PoliticMapButton.colors;
        cb.normalColor = lightColor;
        cb.highlightedColor = lightColor;
        PoliticMapButton.colors = cb;

        wc.SwitchMapmode(wc.MapmodeDiplomacy, Player.Instance.Controlling, true);
    }

    public void Btn_ResourcesMap_Click()
    {
        // Each click flips the flag, so odd clicks turn the eco view on and even clicks turn it
        // off; the button color follows the flag.
        ecoViewOn = !ecoViewOn;
        WorldController wc = WorldController.Instance;

        ColorBlock cb = ResourcesMapButton.colors;
        Color c;
        if (ecoViewOn)
        {
            c = darkColor;
        }
        else
        {
            c = lightColor;
        }
        cb.normalColor = c;
        cb.highlightedColor = c;
        ResourcesMapButton.colors = cb;

        wc.SwitchEcoView(ecoViewOn);
    }

    public void Btn_Turn_Click()
    {
        // News from the old round is cleared before the next round runs. The round panel and the
        // controlled nation's panel are then refreshed with the new values.
        Panel_News.Instance.DeleteAllNews();

        WorldController.Instance.DoNextRound();

        Can_Game_UI_Code.Instance.UpdateRoundPanel();

        if(Player.Instance.Controlling != null)
        {
            Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
        }
    }

    public void SetButtonsState(bool active)
    {
        PoliticMapButton.gameObject.SetActive(active);
        DiplomacyMapButton.gameObject.SetActive(active);
        ResourcesMapButton.gameObject.SetActive(active);
        TurnButton.gameObject.SetActive(active);
    }
}
