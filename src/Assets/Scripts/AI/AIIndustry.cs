using UnityEngine;

/// <summary>
/// Sets this nation's industry sliders each round. Supplies are taken first, civil economy comes
/// from what is left, and production gets the rest. Each slider is a share of the current industry
/// amount.
/// </summary>
public class AIIndustry : AIAbstract
{
    private Resource ind;

    private float? nextSuppliesIP;
    private float? nextCivEcoIP;

    /// <summary>
    /// Prediction of supplies slider
    /// </summary>
    public override void DoNextRound()
    {
        base.DoNextRound();

        // Get IP on each round to predict future
        ind = GetNation().ResourceIndustry.GetComponent<Resource>();

        // reset
        nextSuppliesIP = null;
        // Cleared before SetSliders so the Get methods compute this round's values instead of
        // reusing last round's.
        nextCivEcoIP = null;

        // Set sliders
        SetSliders();

        // now reset for later use
        nextSuppliesIP = null;
        // Cleared again so later calls to the public Get methods recompute instead of reading
        // values cached during SetSliders.
        nextCivEcoIP = null;
    }

    private void SetSliders()
    {
        // Industry will be new
        float ipAmount = ind.Amount;

        // Must be set before GetNextCivEcoIP, which subtracts this cached value instead of
        // recomputing supplies.
        nextSuppliesIP = GetNextSuppliesIP();
        // Slider is the share of industry, e.g. 40 supply IP of 100 IP gives 0.4.
        GetNation().Industry.SliderSupplies = (float)nextSuppliesIP/ ipAmount;

        // Both caches are set before GetNextProductionIP, so production is simply what remains
        // after the two.
        nextCivEcoIP = GetNextCivEcoIP();
        GetNation().Industry.SliderCivilEco = (float)nextCivEcoIP/ ipAmount;

        GetNation().Industry.SliderProduction = GetNextProductionIP()/ ipAmount;
    }

    public float GetNextSuppliesIP()
    {
        // important if another nation produced before me
        if (ind == null)
        {
            ind = GetNation().ResourceIndustry.GetComponent<Resource>();
        }
        // Supplies are needed while at war, or while any own corps is below its maximum
        // organisation.
        bool suppliesNeeded = false;
        // first my current progress
        if (GetNation().Diplomacy.CountActiveContracts<ContractWar>() > 0)
        {
            suppliesNeeded = true;
        }

        // if an own unit has less than its max org we need supplies anyway
        if (!suppliesNeeded)
        {
            foreach (Corps supplyUnit in WorldController.Instance.CorpsList)
            {
                if (supplyUnit.OwnedBy == GetNation() && supplyUnit.GetOrg() < supplyUnit.GetMaxOrg())
                {
                    suppliesNeeded = true;
                    break;
                }
            }
        }
        if (suppliesNeeded)
        {
            // as much supplies as neccessary
            return Mathf.Clamp(GetNation().Industry.GetNeededSuppliesIP(), 0f, ind.Amount);
        } else
        {
            return 0f;
        }
    }


    /// <summary>
    /// after predicting supplies, predict civil eco, we need it for supplies
    /// </summary>
    public float GetNextCivEcoIP()
    {
        ind = GetNation().ResourceIndustry.GetComponent<Resource>();
        // for civil eco we need metal and materials
        Resource metalAmount = GetNation().ResourceMetal.GetComponent<Resource>();
        Resource matAmount = GetNation().ResourceMaterial.GetComponent<Resource>();
        Resource moneyAmount = GetNation().ResourceMoney.GetComponent<Resource>();
        float metalNeeded = 0f;
        float matNeeded = 0f;
        float equalize = 0f;

        // now equalize metal and material and pay surplus by money (just to play-balance)
        if (moneyAmount.Amount > metalAmount.Amount && moneyAmount.Amount > matAmount.Amount)
        {
            equalize = Mathf.Min((moneyAmount.Amount - metalAmount.Amount), (moneyAmount.Amount - matAmount.Amount));
            equalize /= 2f;
        }
        if (equalize > 0)
        {
            metalNeeded = 0f;
            matNeeded = 0f;
        }

        // NEW EQUALIZE
        equalize = 0f;
        // When money is below both metal and material, half the smaller surplus is spent on civil
        // economy. E.g. money 10, metal 50, material 30 gives min(40, 20) / 2 = 10 of each.
        if (moneyAmount.Amount < metalAmount.Amount && moneyAmount.Amount < matAmount.Amount)
        {
            equalize = Mathf.Min((metalAmount.Amount - moneyAmount.Amount), (matAmount.Amount - moneyAmount.Amount));
            equalize /= 2f;
        }
        if (equalize > 0)
        {
            metalNeeded = equalize;
            matNeeded = equalize;
        }

        // Converts the metal and material to spend into IP, using the world's cost per IP.
        float metalIP = metalNeeded / WorldSettings.Instance.CostsCivilEcoMetalPerIP;
        float matIP = matNeeded / WorldSettings.Instance.CostsCivilEcoMatPerIP;
        // Industry will be new
        float ipAmount = 0f;
        // supply needed
        if (nextSuppliesIP != null)
        {
            ipAmount = ind.Amount - (float)nextSuppliesIP;
        }
        else
        {
            ipAmount = ind.Amount - GetNextSuppliesIP();
        }
        // minus min_0.66 production needed
        ipAmount -= Mathf.Clamp(GetNation().Industry.GetNeededProductionIP(), 0, ipAmount) * 0.66f;
        if (ipAmount < 0) ipAmount = 0;

        // Limited by the scarcer of metal and material IP and by the IP remaining.
        float civEcoIP = Mathf.Clamp(Mathf.Min(metalIP, matIP), 0f, ipAmount);

        return civEcoIP;
    }
           
    public float GetNextProductionIP()
    {
        ind = GetNation().ResourceIndustry.GetComponent<Resource>();
        float civAmount = 0f;
        if (nextCivEcoIP != null)
        {
            civAmount = (float)nextCivEcoIP;
        }
        else
        {
            civAmount = GetNextCivEcoIP();
        }

        float supAmount = 0f;
        if (nextSuppliesIP != null)
        {
            supAmount = (float)nextSuppliesIP;
        }
        else
        {
            supAmount = GetNextSuppliesIP();
        }
        // rest is production

        return Mathf.Clamp(ind.Amount - supAmount - civAmount, 0, ind.Amount);
    }
}
