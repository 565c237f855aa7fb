/*
 * Shows one nation's row in a statistics table. Setting LinkedNation draws the flag, dims nations
 * that are not in WorldController.Instance.Nations, and highlights the player's own row. Each
 * UpdatePoints method fills the category columns through SetColumns, sets Rating, and then calls
 * UpdateLabels. A listed nation is rated with its Current statistic and an unlisted one with its
 * Highest statistic. When Visible is false, most values appear as "?". Unlisted nations other than
 * the player are drawn at reduced alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticEntry : MonoBehaviour {

    Nation LinkedNat;
    public Nation LinkedNation
    {
        get { return LinkedNat; }

        set
        {
            // The value must be non-null, because its flag and colour are read immediately.
            LinkedNat = value;

            Flag.sprite = value.Flag;
            if(value.HasRealFlag)
            {
                Flag.color = Color.white;
            }
            else
            {
                Flag.color = value.NationColor;
            }

            if(WorldController.Instance.Nations.Contains(value) == false && value != Player.Instance.Controlling)
            {
                // Nations absent from the world list, other than the player, get a flag at 25%
                // opacity with no outline.
                Flag.color = new Color(Flag.color.r, Flag.color.g, Flag.color.b, 0.25f);
                Flag.GetComponent<Outline>().enabled = false;
            }

            if (value == Player.Instance.Controlling)
            {
                // Make highlightable
                this.GetComponent<Image>().enabled = true;
                // Only the player's row gets a background: white at a third opacity. Every other
                // row has the Image disabled and fully transparent.
                this.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.33f);
            }
            else
            {
                this.GetComponent<Image>().enabled = false;
                this.GetComponent<Image>().color = new Color(0,0,0,0);
            }
        }
    }

    public UnityEngine.UI.Image Flag;
    public UnityEngine.UI.Text  LabelPoints;
    public UnityEngine.UI.Text LabelPlace;

    /// <summary>
    /// Set by the UpdatePoints methods and shown by UpdateLabels. It comes from the Statistics
    /// component on the linked nation.
    /// </summary>
    public float Rating;

    /// <summary>
    ///  Column prefab
    /// </summary>
    public GameObject PrefabColumn;

    public bool Visible = false;

	// Use this for initialization
	void Awake ()
    {
        // The prefab stays inactive as a hidden template, and each copy is activated after it has
        // been filled.
        PrefabColumn.SetActive(false);
	}
	
    /// <summary>
    /// Clears and places the given columns
    /// </summary>
    public void SetColumns(params string[] columns)
    {
        // Destroy all columns
        foreach(Transform child in PrefabColumn.transform.parent)
        {
            if(child.gameObject != PrefabColumn)
            {
                Destroy(child.gameObject);
            }
        }

        // Add new entries
        foreach(string str in columns)
        {
            GameObject column = Instantiate(PrefabColumn);
            column.transform.SetParent(PrefabColumn.transform.parent);
            column.transform.localScale    = Vector3.one;
            column.transform.localPosition = Vector3.zero;
            // Each column needs a child named "Text" holding a Text component.
            Text textComp = column.transform.Find("Text").GetComponent<Text>();
            textComp.text = str;
            float number = 0.0f;
            // Numeric text is coloured by sign: "12" is green, while "0" and "-3" are red.
            // Non-numeric text such as "?" is white.
            if (float.TryParse(str, out number))
            {
                if (number > 0)
                    textComp.color = Color.green;
                else
                    textComp.color = Color.red;
            }
            else
                textComp.color = Color.white;

            if(WorldController.Instance.Nations.Contains(LinkedNat) == false && LinkedNat != null && LinkedNat != Player.Instance.Controlling)
            {
                // This is the same dimming as the flag, but at half alpha.
                textComp.color = new Color(textComp.color.r, textComp.color.g, textComp.color.b, 0.5f);
            }

            column.SetActive(true);
        }
    }

    #region Column setter

    /// <summary>
    /// Updates military points shown
    /// </summary>
    public void UpdatePointsMilitary()
    {
        int soft = 0;
        int hard = 0;
        int total = 0;

        // Counts the divisions in every corps owned by the nation, split by HardTarget. For
        // example, 3 soft and 2 hard divisions give the columns 3, 2 and 5. Unlisted nations show
        // 0s.
        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            foreach (Corps corps in WorldController.Instance.CorpsList)
            {
                if (corps.OwnedBy == LinkedNat)
                {
                    foreach (Division d in corps.Divisions)
                    {
                        if (d.HardTarget == false)
                            soft++;
                        else
                            hard++;

                        total++;
                    }
                }
            }
        }

        if (Visible)
        {
            SetColumns(soft.ToString(), hard.ToString(), total.ToString());
        }
        else
        {
            SetColumns("?", "?", "?");
        }

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            Rating = LinkedNat.GetComponent<Statistics>().CurrentMilitary;
        }
        else
        {
            Rating = LinkedNat.GetComponent<Statistics>().HighestMilitary;
        }

        UpdateLabels();
    }

    /// <summary>
    /// Updates economy points shown
    /// </summary>
    public void UpdatePointsEco()
    {
        float metal = 0;
        float oil = 0;
        float material = 0;
        float money = 0;
        float manpower = 0;
        float summary = 0;
        float ind = 0;

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            // Resources are refreshed before they are read, so the amounts reflect the nation's
            // current state.
            LinkedNat.UpdateNationalResources();
            metal = LinkedNat.ResourceMetal.GetComponent<Resource>().Amount;
            oil = LinkedNat.ResourceOil.GetComponent<Resource>().Amount;
            material = LinkedNat.ResourceMaterial.GetComponent<Resource>().Amount;
            money = LinkedNat.ResourceMoney.GetComponent<Resource>().Amount;
            manpower = LinkedNat.ResourceManpower.GetComponent<Resource>().Amount;
            // Metal, oil, material, money and manpower are summed into one column, and industry is
            // shown separately. The "0" format rounds to whole numbers.
            summary = metal + oil + material + money + manpower;
            ind = LinkedNat.ResourceIndustry.GetComponent<Resource>().Amount;
        }

        if (Visible)
        {
            SetColumns(summary.ToString("0"), ind.ToString("0"));
        }
        else
        {
            SetColumns("?", "?");
        }

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            Rating = LinkedNat.GetComponent<Statistics>().CurrentEco;
        }
        else
        {
            Rating = LinkedNat.GetComponent<Statistics>().HighestEco;
        }

        UpdateLabels();
    }

    /// <summary>
    /// Updates technology points shown
    /// </summary>
    public void UpdatePointsTech()
    {
        // Technology has no detail columns, so the row is only cleared and the rating shown.
        SetColumns();

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            Rating = LinkedNat.GetComponent<Statistics>().CurrentTech;
        }
        else
        {
            Rating = LinkedNat.GetComponent<Statistics>().HighestTech;
        }

        UpdateLabels();
    }

    /// <summary>
    /// Updates territory points shown
    /// </summary>
    public void UpdatePointsTerritory()
    {
        int total = 0;
        int real = 0;

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            total = WorldController.Instance.GetOwnedProvinces_Internal(LinkedNat).Count;
            real = WorldController.Instance.GetControlledProvinces_Internal(LinkedNat).Count;
        }

        // Territory counts are shown even when Visible is false. They are 0 for nations missing
        // from the world list.
        SetColumns(total.ToString(), real.ToString());

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            Rating = LinkedNat.GetComponent<Statistics>().CurrentTerritory;
        }
        else
        {
            Rating = LinkedNat.GetComponent<Statistics>().HighestTerritory;
        }

        UpdateLabels();
    }

    /// <summary>
    /// Updates sum points shown
    /// </summary>
    public void UpdatePointsSummary()
    {
        float mil = 0;
        float eco = 0;
        float tech = 0;
        float terri = 0;

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            mil =  LinkedNat.GetComponent<Statistics>().CurrentMilitary;
            eco =  LinkedNat.GetComponent<Statistics>().CurrentEco;
            tech =  LinkedNat.GetComponent<Statistics>().CurrentTech;
            terri = LinkedNat.GetComponent<Statistics>().CurrentTerritory;
        }
        else
        {
            mil = LinkedNat.GetComponent<Statistics>().HighestMilitary;
            eco = LinkedNat.GetComponent<Statistics>().HighestEco;
            tech = LinkedNat.GetComponent<Statistics>().HighestTech;
            terri = LinkedNat.GetComponent<Statistics>().HighestTerritory;
        }

        if (Visible)
        {
            SetColumns(mil.ToString("0.0"), eco.ToString("0.0"), tech.ToString("0.0"), terri.ToString("0.0"));
        }
        else
        {
            // In hidden mode, territory is the only figure that is still revealed.
            SetColumns("?", "?", "?", terri.ToString("0.0"));
        }

        if (WorldController.Instance.Nations.Contains(LinkedNat))
        {
            Rating = LinkedNat.GetComponent<Statistics>().CurrentRating;
        }
        else
        {
            Rating = LinkedNat.GetComponent<Statistics>().HighestRating;
        }

        UpdateLabels();
    }

    /// <summary>
    /// Shows Rating with one decimal place, or "?" when hidden. A positive rating is green, and a
    /// zero or negative rating is red. For example, 0.0 is red and 4.2 is green.
    /// </summary>
    void UpdateLabels()
    {
        // Update label
        if (Visible)
        {
            LabelPoints.text = Rating.ToString("0.0");
        }
        else
        {
            LabelPoints.text = "?";
        }

        if (LabelPoints.text != "?")
        {
            if (Rating > 0)
            {
                LabelPoints.color = Color.green;
            }
            else
            {
                LabelPoints.color = Color.red;
            }
        }
        else
        {
            LabelPoints.color = Color.white;
        }

        if (WorldController.Instance.Nations.Contains(LinkedNat) == false && LinkedNat != null && LinkedNat != Player.Instance.Controlling)
        {
            LabelPoints.color = new Color(LabelPoints.color.r, LabelPoints.color.g, LabelPoints.color.b, 0.5f);
        }
    }
    #endregion
}
