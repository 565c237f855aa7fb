/*
 * Remembers a nation for a selection list and shows its flag on the first child image. A nation
 * without a real flag is tinted with its NationColor; otherwise the image colour is left as it
 * was.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class NationSelectEntry : MonoBehaviour
{
    public void SetNation(Nation nation)
    {
        LinkedNation = nation;
        transform.GetChild(0).GetComponent<Image>().sprite = nation.Flag;
        if (!nation.HasRealFlag)
        {
            transform.GetChild(0).GetComponent<Image>().color = nation.NationColor;
        }
    }

    public Nation GetLinkedNation()
    {
        return LinkedNation;
    }

    private Nation LinkedNation;
}
