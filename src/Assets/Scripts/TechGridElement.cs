/*
 * Draws one technology cell in the research grid from its LinkedTechnology. It redraws only when
 * dirty is set: Awake sets the flag so that the first frame draws, and a click sets it again
 * before PopupResearch is notified. A redraw sets the fill and outline colours, the title with the
 * research percentage, the level text and the active knob. Changes to Selected or to the
 * technology take effect only on the next dirty redraw.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechGridElement : MonoBehaviour {



    UnityEngine.UI.Image Image;
    UnityEngine.UI.Outline Outline;

    public bool Selected = false;

    UnityEngine.Color MainColor;

    UnityEngine.Color SelectedOutlineColor;
    UnityEngine.Color UnselectedOutlineColor;

    /// <summary>
    /// The referred technology. Filled in initialization
    /// </summary>
    public Technology LinkedTechnology;

    public UnityEngine.UI.Text Title;

    public UnityEngine.UI.Text LevelText;

    public UnityEngine.UI.Image Knob;

    public bool dirty = false;

    void Awake()
    {
        SelectedOutlineColor = UnityEngine.Color.yellow;
        Image = this.GetComponent<UnityEngine.UI.Image>();
        Outline = this.GetComponent<UnityEngine.UI.Outline>();

        // This forces one full redraw as soon as a technology has been linked.
        dirty = true;
    }

    void Update()
    {
        if (LinkedTechnology != null && dirty)
        {
            // Placeholders are hidden: the first child is disabled and the cell made transparent.
            // The method returns without clearing dirty, so this branch runs again every frame.
            if(LinkedTechnology.Placeholder)
            {
                if (this.gameObject.transform.GetChild(0).gameObject.activeSelf)
                    this.gameObject.transform.GetChild(0).gameObject.SetActive(false);

                GetComponent<Image>().color = UnityEngine.Color.clear;
                GetComponent<Outline>().enabled = false;
                return;
            }

            if (LinkedTechnology.Color != MainColor)
            {
                // Locked technologies use the same colour at 25% opacity. The outline colour
                // halves every channel of the main colour, including alpha.
                if(!LinkedTechnology.Locked)
                {
                    MainColor = LinkedTechnology.Color;
                    UnselectedOutlineColor = MainColor * 0.5f;
                }
                else
                {
                    UnityEngine.Color techColor = LinkedTechnology.Color;
                    MainColor = new UnityEngine.Color(techColor.r, techColor.g, techColor.b, 0.25f);
                    UnselectedOutlineColor = MainColor * 0.5f;
                }
               

                Image.color = MainColor;
                Outline.effectColor = UnselectedOutlineColor;
            }

            Title.text = LinkedTechnology.TechName;
            if(LinkedTechnology.Active)
            {
                // The percentage is time spent divided by time needed. For example, NeededTime 10
                // and TimeLeft 4 give (10 - 4) / 10 * 100, which appears as "(60%)".
                Title.text += " (" + ((((float)(LinkedTechnology.NeededTime - LinkedTechnology.TimeLeft) / (float)(LinkedTechnology.NeededTime)) * 100.0f).ToString("0")) + "%)";
            }
            // The level is shown as, for example, "2/5". It is red while the level is 0 and green
            // once any level has been gained.
            LevelText.text = LinkedTechnology.Level + "/" + LinkedTechnology.MaxLevel;
            if (LinkedTechnology.Level == 0)
            {
                LevelText.color = Color.red;
            }
            else
            {
                LevelText.color = Color.green;
            }

            if (Selected)
            {
                Outline.effectColor = SelectedOutlineColor;
            }
            else
            {
                Outline.effectColor = UnselectedOutlineColor;
            }

            dirty = false;

            if(LinkedTechnology.Active)
            {
                Knob.color = Color.green;
            }
            else
            {
                Knob.color = Color.clear;
            }
        }
    }

    #region Button

    public void Click()
    {
        // Placeholder cells ignore clicks. For other cells the flag is set first, so the cell
        // redraws after PopupResearch handles the click.
        if(!LinkedTechnology.Placeholder)
        {
            dirty = true;
            PopupResearch.Instance.Tech_Click(this);
        }
    }

    #endregion
}
