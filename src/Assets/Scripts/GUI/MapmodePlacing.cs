/*
 * Places newly produced divisions as corps. Activation colors land provinces that the viewer both
 * owns and controls green and all other land gray, hides the side and mapmode panels, disables the
 * menu button, turns PlaceAllMode off and deselects all corps. Clicking an eligible province
 * places either DivisionToPlace or every pending division there and removes them from
 * PlacableDivisions. It then switches back to the political map mode and brings the panels back.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapmodePlacing : Mapmode
{
    Color green, gray;
    /// <summary>
    /// DivisionToPlace is used only when PlaceAllMode is off, and it must be set before that click.
    /// </summary>
    public Division DivisionToPlace;
    public bool PlaceAllMode = false;

    public static MapmodePlacing Instance;

    void Awake()
    {
        green = new Color(0.1f, 0.75f, 0.1f);
        gray = new Color(0.2f, 0.2f, 0.2f);

        Instance = this;
    }

    public override void Activate(Nation view)
    {
        base.Activate(view);

        foreach (var province in WorldController.Instance.Provinces)
        {
            if (!province.Terrain.Water)
            {
                // Water provinces keep their current color.
                if (province.OwnedBy == view && province.ControlledBy == view)
                    province.SetColor(green);
                else
                    province.SetColor(gray);
            }
        }

        Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);
        Panel_Mapmode_Code.Instance.gameObject.SetActive(false);
        Panel_Nation_Code.Instance.MenuButton.enabled = false;

        PlaceAllMode = false;

        //Deselect current corps
        foreach (var corp in Player.Instance.GetSelectedCorps())
            corp.Selected = false;
        WorldController.Instance.RemoveAllWaypoints(false);
    }

    public override void OnProvinceClick(Province clicked)
    {
        base.OnProvinceClick(clicked);

        if (MainCamera.Instance.GetComponent<CamTouchScrolling>().CurrentScrollDistance > 0.25f)
        {
            return;
        }

        var nation = Player.Instance.Controlling;

        if (clicked.OwnedBy == nation && clicked.ControlledBy == nation)
        {
            if (!PlaceAllMode)
            {
                MilitaryController.Instance.PlaceNewCorps(DivisionToPlace, clicked);
                nation.Production.PlacableDivisions.Remove(DivisionToPlace.gameObject);
            }
            else
            {
                // This loop runs over a copy because each placed division is removed from
                // PlacableDivisions inside the loop.
                foreach (var div in new List<GameObject>(nation.Production.PlacableDivisions))
                {
                    MilitaryController.Instance.PlaceNewCorps(div.GetComponent<Division>(), clicked);
                    nation.Production.PlacableDivisions.Remove(div);
                }
            }

            // The mode is left only after a successful placement; clicks on other provinces keep
            // the player in placing mode.
            WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePolitical, Player.Instance.Controlling, false);
            Panel_Mapmode_Code.Instance.gameObject.SetActive(true);
            Panel_Nation_Code.Instance.MenuButton.enabled = true;
            Panel_Nation_Code.Instance.Show(nation);
        }
    }
}
