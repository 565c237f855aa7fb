/*
 * Control-menu panel that starts hidden. Each time it is enabled, it compares the controlled
 * nation's industry and research figures to decide which warning icons to show. While active, it
 * pulses those icons by moving a blend factor back and forth between transparent and the warning
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Controlmenu : MonoBehaviour
{
    public static Panel_Controlmenu Instance;

    public Image WarnIconIndustry;
    public Image WarnIconResearch;
    public Color WarnColor;

    float ColorT;
    float ColorF;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Starting at 1 with direction 1 makes the first Update clamp and reverse, so the pulse
        // begins fully coloured and then fades.
        ColorT = 1f;
        ColorF = 1f;
        UpdateWarnIcons();

        WarnIconIndustry.gameObject.SetActive(false);
        WarnIconResearch.gameObject.SetActive(false);

        // A controlled nation is required here; it is dereferenced without a null check.
        Nation curNation = Player.Instance.Controlling;

        // Show warn-icon if production points are low..
        if (curNation.Industry.GetProductionIP() < curNation.Industry.GetNeededProductionIP())
            WarnIconIndustry.gameObject.SetActive(true);

        // Show warn-icon if supply points are low..
        if (curNation.Industry.GetSuppliesIP() < curNation.Industry.GetNeededSuppliesIP())
            WarnIconIndustry.gameObject.SetActive(true);

        // Show warn-icon if research is expensive..
        if (curNation.Research.GetFinalCosts() > curNation.ResourceMoney.GetComponent<Resource>().Amount)
            WarnIconResearch.gameObject.SetActive(true);
    }

    void Update()
    {
        UpdateWarnIcons();

        // ColorT moves by 1 per second, so one fade out and back in takes about two seconds.
        ColorT += 1f * Time.deltaTime * ColorF;
        if (ColorT >= 1f)
        {
            ColorT = 1f;
            ColorF *= -1f;
        }
        if (ColorT <= 0f)
        {
            ColorT = 0f;
            ColorF *= -1f;
        }
    }

    void UpdateWarnIcons()
    {
        // ColorT 0 gives fully transparent, 1 gives the full WarnColor, and 0.5 is halfway between
        // them.
        Color color = Color.Lerp(Color.clear, WarnColor, ColorT);

        WarnIconIndustry.color = color;
        WarnIconResearch.color = color;
    }

    public void Event_Deactivated()
    {
    }

    public void Event_Activated()
    {
    }
}
