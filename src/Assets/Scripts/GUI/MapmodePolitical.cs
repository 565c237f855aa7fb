/*
 * The default map mode. Activation restores every province's own color and turns the mapmode panel
 * and nation menu button back on. Clicks that are not drags are passed to
 * WorldController.Province_Click.
 */
using UnityEngine;

public class MapmodePolitical : Mapmode
{
    public override void Activate(Nation view)
    {
        base.Activate(view);

        foreach (var province in WorldController.Instance.Provinces)
            province.UpdateColor();

        Panel_Mapmode_Code.Instance.gameObject.SetActive(true);
        Panel_Nation_Code.Instance.MenuButton.enabled = true;
    }

    public override void OnProvinceClick(Province clicked)
    {
        base.OnProvinceClick(clicked);

        // Drags of more than 0.25 scroll distance are treated as panning and do not select a
        // province.
        if (MainCamera.Instance.GetComponent<CamTouchScrolling>().CurrentScrollDistance > 0.25f)
        {
            return;
        }

        WorldController.Instance.Province_Click(clicked);
    }
}
