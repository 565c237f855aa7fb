/*
 * Lets the player choose ICBM targets. Activation hides the mapmode panel, disables the nation
 * menu button, deselects all corps, clears waypoints, grays every province and colors green the
 * provinces controlled by nations the viewer is at war with or has sent a war offer to. A valid
 * click records a target and places an icon. It then closes the ICBM panel once every missile has
 * a target, or otherwise returns to the political map mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapmodeICBM : Mapmode
{
    Nation Viewer;
    /// <summary>
    /// This set is created in Activate and filled by ColorizeProvinces, and it is the only thing
    /// checked when deciding whether a click is a valid target.
    /// </summary>
    HashSet<Province> PossibleTargets;

    public override void Activate(Nation viewer)
    {
        base.Activate(viewer);

        Viewer = viewer;
        Panel_Mapmode_Code.Instance.gameObject.SetActive(false);
        Panel_Nation_Code.Instance.MenuButton.enabled = false;

        //Get possible targets
        PossibleTargets = new HashSet<Province>();

        ColorizeProvinces();

        //Deselect current corps
        foreach (var corp in Player.Instance.GetSelectedCorps())
            corp.Selected = false;
        WorldController.Instance.RemoveAllWaypoints(false);
    }

    void ColorizeProvinces()
    {
        HashSet<Nation> warring = new HashSet<Nation>();

        Color green = new Color(0.1f, 0.75f, 0.1f);
        Color gray = new Color(0.2f, 0.2f, 0.2f);

        foreach (var war in Viewer.Diplomacy.GetActiveContracts<ContractWar>())
            foreach (var nation in war.Members)
                if (nation != Viewer)
                    warring.Add(nation);

        // Pending outgoing war offers count as well, so a nation can be targeted before the war
        // has started.
        foreach (var offer in Viewer.Diplomacy.OutgoingMessages)
            if (offer.IsOffer && offer.RelatedContract is ContractWar)
                warring.Add(offer.Receiver);

        foreach (var province in WorldController.Instance.Provinces)
            province.SetColor(gray);

        foreach (var nation in warring)
            foreach (var province in WorldController.Instance.GetControlledProvinces_Internal(nation))
            {
                province.SetColor(green);
                PossibleTargets.Add(province);
            }
    }

    public override void OnProvinceClick(Province clicked)
    {
        base.OnProvinceClick(clicked);

        if (MainCamera.Instance.GetComponent<CamTouchScrolling>().CurrentScrollDistance > 0.25f)
        {
            return;
        }

        // The second check stops the same province from being targeted twice.
        if (PossibleTargets.Contains(clicked) && !Player.Instance.Controlling.ICBMTargets.Contains(clicked))
        {
            Player.Instance.Controlling.ICBMTargets.Add(clicked);
            Panel_ICBMs.Instance.Show();

            WorldController.Instance.CreateICBMIcon(clicked);

            // For example, with 3 ICBMs, the third target leaves 0 missiles free and closes the
            // panel, while the first two targets return to the political map mode.
            if (Player.Instance.Controlling.ICBMs - Player.Instance.Controlling.ICBMTargets.Count == 0)
                Panel_ICBMs.Instance.CloseOpen_Click();
            else
                WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePolitical, Player.Instance.Controlling, false);
        }
    }
}
