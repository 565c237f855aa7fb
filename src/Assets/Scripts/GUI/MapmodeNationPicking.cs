/*
 * Shows the map for choosing a nation. Activation restores the land sprites and province colors.
 * Clicking an owned province selects its nation, or clears the selection if that nation was
 * already selected, and the result is passed to PopupNewGame. While a nation is selected, Update
 * makes its provinces blink between the nation's color and black.
 */
using UnityEngine;

public class MapmodeNationPicking : Mapmode
{
    public Nation SelectedNation;
    float colorFactor;
    bool colorBright;

    void Awake()
    {
    }

    void Update()
    {
        if (SelectedNation != null)
        {
            // colorFactor moves by 1.75 per second, is held between 0 and 1 and turns around at
            // each end, so one full blink takes about 2/1.75 ≈ 1.14 seconds.
            if (colorBright)
                colorFactor += 1.75f * Time.deltaTime;
            else
                colorFactor -= 1.75f * Time.deltaTime;

            colorFactor = Mathf.Clamp(colorFactor, 0f, 1f);
            if (colorFactor == 1f)
                colorBright = false;
            if (colorFactor == 0f)
                colorBright = true;

            // A factor of 0 gives the nation's own color and a factor of 1 gives black.
            Color blink = Color.Lerp(SelectedNation.NationColor, Color.black, colorFactor);

            foreach (var province in WorldController.Instance.GetOwnedProvinces_Internal(SelectedNation))
            {
                if (province.GetColor() != blink)
                    province.SetColor(blink);
                else //This is just for optimization, as it is very unlikely that a province
                     //can have the exact same color as the blink generated above
                     //+ provinces are iterated in order (preferrably)
                     // so we can break here
                    break;
            }
        }
    }

    public override void OnProvinceClick(Province clicked)
    {
        base.OnProvinceClick(clicked);

        if (clicked.OwnedBy != null)
        {
            //Reset color
            if (SelectedNation != null)
                foreach (var province in WorldController.Instance.GetOwnedProvinces_Internal(SelectedNation))
                    province.UpdateColor();

            //Nation changed?
            if (SelectedNation != clicked.OwnedBy)
            {
                SelectedNation = clicked.OwnedBy;
                // The blink restarts at the nation's color. Since colorBright is false at 0, the
                // first Update holds the factor at 0 and then turns the direction toward black.
                colorFactor = 0;
                colorBright = false;
            }
            else
            {
                SelectedNation = null;
            }

            PopupNewGame.Instance.OnNationSelect(SelectedNation);
        }
    }

    public override void Activate(Nation viewer)
    {
        base.Activate(viewer);

        //Update provinces
        var instance = WorldController.Instance;
        foreach (var province in instance.Provinces)
        {
            if (!province.Terrain.Water)
            {
                // Non-plane terrain uses the terrain's own sprite, and plane terrain uses the
                // province's sprite.
                if (!province.Terrain.Plane)
                    province.GetComponent<SpriteRenderer>().sprite = province.Terrain.GetSprite();
                else
                    province.GetComponent<SpriteRenderer>().sprite = province.GetSprite();

                province.UpdateColor();
            }
        }
    }

}
