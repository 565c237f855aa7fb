/*
 * A split-corps popup row that pairs a title with a division; a click hands the row to
 * PopupSplitCorps.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class DivisionListEntry : MonoBehaviour
{
    public void Click()
    {
        PopupSplitCorps.Instance.EntryClick(this);
    }

    public Text Title;
    public Division LinkedDivision;

}
