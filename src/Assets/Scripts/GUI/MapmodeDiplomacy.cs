/*
 * Colors the map by diplomatic bloc. Each alliance becomes a faction, each nation outside all
 * alliances becomes a faction of its own, and each faction gets a random gray shade. Clicking a
 * province selects its owner, whose provinces turn green. The provinces of its non-aggression,
 * peace, alliance and war partners are then painted in that order, so a nation in several
 * categories shows the color of the last one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapmodeDiplomacy : Mapmode
{
    Nation SelectedNation;

    /// <summary>
    /// A nation in two alliances appears in both lists, and its provinces take the color of the
    /// later one.
    /// </summary>
    List<List<Nation>> Fractions;
    List<Color> FractionColors;

    public override void Activate(Nation view)
    {
        base.Activate(view);
        SelectedNation = null;
        UpdateColors();
    }

    public override void OnProvinceClick(Province clicked)
    {
        // A click that ends a drag of more than 0.25 scroll distance is ignored, so panning the
        // map does not change the selection.
        if (MainCamera.Instance.GetComponent<CamTouchScrolling>().CurrentScrollDistance > 0.25f)
        {
            return;
        }

        // A province with no owner gives null here, which clears the selection and leaves only the
        // faction colors.
        SelectedNation = clicked.OwnedBy;
        UpdateColors();
    }

    void UpdateColors()
    {
        //Get fractions
        Fractions = new List<List<Nation>>();

        //Populate with allies
        foreach (var contract in WorldController.Instance.GetAllContracts())
            if (contract is ContractAlliance)
                Fractions.Add(new List<Nation>(contract.Members));

        //Add all others
        foreach (var nation in WorldController.Instance.Nations)
        {
            bool accounted = false;
            foreach (var fraction in Fractions)
            {
                if (fraction.Contains(nation))
                {
                    accounted = true;
                    break;
                }
            }

            if (accounted == false)
                Fractions.Add(new List<Nation>(new[] { nation }));
        }


        //Update fraction colors
        if (FractionColors == null)
            FractionColors = new List<Color>();

        // The color list is kept the same length as the faction list: new shades are added at the
        // end for extra factions and surplus shades are removed from the end, so existing indices
        // keep their colors. For example, 5 colors with 7 factions adds 2, and 5 colors with 4
        // factions removes 1.
        int colorCount = FractionColors.Count;
        if (Fractions.Count > colorCount)
        {
            for (int i = 0; i < Fractions.Count - colorCount; i++)
            {
                FractionColors.Add(Random.Range(0.2f, 1f) * Color.white);
            }
        }
        colorCount = FractionColors.Count;
        if (Fractions.Count < colorCount)
        {
            for (int i = 0; i < colorCount - Fractions.Count; i++)
            {
                FractionColors.RemoveAt(FractionColors.Count - 1);
            }
        }

        //Colorize provinces
        foreach (var fraction in Fractions)
        {
            // IndexOf compares lists by reference, and each faction is its own list object, so
            // this returns the faction's own index.
            Color populationColor = FractionColors[Fractions.IndexOf(fraction)];

            foreach (var nation in fraction)
            {
                foreach (var province in WorldController.Instance.GetOwnedProvinces(nation))
                {
                    province.SetColor(populationColor);
                }
            }

        }

        //Color selected nation and stuff
        if (SelectedNation != null)
        {
            //Color his provinces
            foreach (var province in WorldController.Instance.GetOwnedProvinces(SelectedNation))
            {
                // The selected nation is painted after the faction pass so that its green replaces
                // its faction shade.
                province.SetColor(Color.green * 0.75f);
            }

            //Non-Aggression
            foreach (var contract in SelectedNation.Diplomacy.GetActiveContracts<ContractNonAggression>())
            {
                foreach (var nation in contract.Members)
                {
                    if (nation != SelectedNation)
                        foreach (var province in WorldController.Instance.GetOwnedProvinces(nation))
                        {
                            province.SetColor(Color.cyan * 0.75f);
                        }
                }
            }

            //Peace
            foreach (var contract in SelectedNation.Diplomacy.GetActiveContracts<ContractPeace>())
            {
                foreach (var nation in contract.Members)
                {
                    if (nation != SelectedNation)
                        foreach (var province in WorldController.Instance.GetOwnedProvinces(nation))
                        {
                            province.SetColor(Color.cyan * 0.75f);
                        }
                }
            }


            //Alliance
            foreach (var contract in SelectedNation.Diplomacy.GetActiveContracts<ContractAlliance>())
            {
                foreach (var nation in contract.Members)
                {
                    if (nation != SelectedNation)
                        foreach (var province in WorldController.Instance.GetOwnedProvinces(nation))
                        {
                            province.SetColor(Color.green * 0.66f);
                        }
                }
            }

            //Colorize the nation he's at war with
            foreach (var contract in SelectedNation.Diplomacy.GetActiveContracts<ContractWar>())
            {
                foreach (var nation in contract.Members)
                {
                    if (nation != SelectedNation)
                        foreach (var province in WorldController.Instance.GetOwnedProvinces(nation))
                        {
                            province.SetColor(Color.red * 0.75f);
                        }
                }
            }

        }
    }
}
