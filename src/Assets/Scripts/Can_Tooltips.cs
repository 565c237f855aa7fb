/*
 * Creates tooltip objects from a prefab under this canvas object, either at the mouse position
 * (kept inside the canvas, or centred) or at given canvas coordinates. CreateTooltip2 lets a
 * single string parameter carry the text plus an optional size and duration, separated by '|'. The
 * Tooltip component on each instance receives the text, the duration and the maximum alpha.
 */
using UnityEngine;

public class Can_Tooltips : MonoBehaviour
{
    public static Can_Tooltips Instance;

    public GameObject PrefabTooltip;

    void Awake()
    {
        Instance = this;
    }

    public void CreateTooltip2(string parameters)
    {
        string text = string.Empty;
        float width = 200;
        float height = 100;
        float sec = 2f;

        // For example, "Hello|300|80|5" gives a 300×80 tooltip for 5 seconds, while "Hello" keeps
        // 200×100 and 2 seconds. float.Parse follows the current culture and throws on a field
        // that is not a number.
        string[] parts = parameters.Split('|');
        if (parts.Length > 0)
        {
            text = parts[0];
            if (parts.Length > 1)
                width = float.Parse(parts[1]);
            if (parts.Length > 2)
                height = float.Parse(parts[2]);
            if (parts.Length > 3)
                sec = float.Parse(parts[3]);
        }

        CreateTooltip(text, width, height, sec);
    }

    public void CreateTooltip(string text, float width = 200, float height = 100, float seconds = 2, bool center = false, float maxAlpha = 0.5f)
    {
        float uiWidth = Instance.GetComponent<RectTransform>().sizeDelta.x;
        float uiHeight = Instance.GetComponent<RectTransform>().sizeDelta.y;

        GameObject go = Instantiate(PrefabTooltip);
        go.transform.SetParent(transform);
        go.transform.localScale = Vector3.one;
        RectTransform tooltipRT = go.GetComponent<RectTransform>();
        // Both anchors sit at the bottom-left corner, so anchoredPosition is measured from the
        // canvas origin in canvas units.
        tooltipRT.anchorMin = Vector2.zero;
        tooltipRT.anchorMax = Vector2.zero;
        tooltipRT.sizeDelta = new Vector2(width, height);

        // Mouse pixels are scaled into canvas units. For example, mouse x 960 on a 1920-pixel
        // screen with an 800-unit-wide canvas gives x = 400.
        float x = (Input.mousePosition.x / Screen.width) * uiWidth;
        float y = (Input.mousePosition.y / Screen.height) * uiHeight;
        tooltipRT.anchoredPosition = new Vector2(x, y);

        // Adjust if outside of screen
        Rect area = new Rect(0,0,uiWidth,uiHeight);
        // The clamp bounds subtract the tooltip rect's pivot-relative corners from the canvas
        // edges, so the whole rect stays inside the canvas rather than just its pivot.
        Vector3 tooltipMin = area.min - tooltipRT.rect.min;
        Vector3 tooltipMax = area.max - tooltipRT.rect.max;
        tooltipRT.anchoredPosition = new Vector2(Mathf.Clamp(tooltipRT.anchoredPosition.x, tooltipMin.x, tooltipMax.x),
                                                 Mathf.Clamp(tooltipRT.anchoredPosition.y, tooltipMin.y, tooltipMax.y));

        // Centring replaces the mouse-based, clamped position entirely and uses the canvas rect
        // size instead of sizeDelta.
        if (center)
        {
            RectTransform rt = Instance.GetComponent<RectTransform>();
            tooltipRT.anchoredPosition = new Vector2(rt.rect.width / 2, rt.rect.height / 2);
        }

        Tooltip tip = go.GetComponent<Tooltip>();
        tip.MaxAlpha = maxAlpha;
        tip.Content.text = text;
        tip.Seconds = seconds;
    }

    /// <summary>
    /// Sets up the tooltip the same way as CreateTooltip but at a caller-given canvas position,
    /// with no clamping, so the tooltip may extend past the canvas edge.
    /// </summary>
    public void CreateTooltipXY(string text,  float x, float y, float width = 200, float height = 100, float seconds = 2, float maxAlpha = 0.5f)
    {
        GameObject go = Instantiate(PrefabTooltip);
        go.transform.SetParent(transform);
        go.transform.localScale = Vector3.one;
        RectTransform tooltipRT = go.GetComponent<RectTransform>();
        tooltipRT.anchorMin = Vector2.zero;
        tooltipRT.anchorMax = Vector2.zero;
        tooltipRT.sizeDelta = new Vector2(width, height);
        tooltipRT.anchoredPosition = new Vector2(x,y);
        Tooltip tip = go.GetComponent<Tooltip>();
        tip.MaxAlpha = maxAlpha;
        tip.Content.text = text;
        tip.Seconds = seconds;
    }
}
