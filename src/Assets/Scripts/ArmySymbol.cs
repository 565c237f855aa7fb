/*
 * Shows a corps marker: the division count as text, organisation as a bar, and an icon. The icon
 * is the most common division's sprite on land, or a passenger ship sprite when the corps stands
 * on water. UpdateData reads the Corps component of the parent transform, so the symbol must sit
 * as a direct child of a corps object.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class ArmySymbol : MonoBehaviour
{

    // Use this for initialization
    private void Awake()
    {
        barOffsetMax = new Vector2(0, 0);
    }

    public void UpdateData()
    {
        Corps linkedcorps = transform.parent.GetComponent<Corps>();
        SetText(linkedcorps.Divisions.Count.ToString());
        SetBar(linkedcorps.GetOrgPercent());
        if (!linkedcorps.GetPlace().Terrain.Water)
        {
            SetSprite(linkedcorps.GetMostOftenDivision().GetComponent<Buildable>().Sprite);
        }
        else
        {
            SetSprite(WorldController.Instance.PassengerShipSprite);
        }
        SetSpriteColor(Color.white);

    }

    public void SetText(string text)
    {
        TextLabel.text = text;
    }

    public void SetSprite(Sprite sprite)
    {
        Icon.sprite = sprite;
    }
    public void SetSpriteColor(Color color)
    {
        Icon.color = color;
    }
    public void SetBar(float value)
    {
        // Values outside 0..1 are clamped so the bar never grows past its full width or past
        // empty.
        value = Mathf.Clamp(value, 0, 1);
        RectTransform rect = RectBar;

        // The right edge is pulled in by the missing share of 130 units. For example, value 0.25
        // gives offsetMax.x = -97.5, and value 1 gives 0. The current y offset is kept.
        barOffsetMax.x = -(130 - 130 * value);
        barOffsetMax.y = rect.offsetMax.y;
        rect.offsetMax = barOffsetMax;
    }

    public Text TextLabel;
    public Image Icon;
    public RectTransform RectBar;

    private Vector2 barOffsetMax;
    private bool fadeout;
}
