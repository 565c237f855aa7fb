/*
 * Shows a message popup with a title, body text and one flag icon per given nation, each cloned
 * from a template Icon, and runs an optional callback when OK is pressed. Show must run before the
 * first Update, because Update walks IconList, which only Show sets.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupInfo : PopupGeneral
{
    public Text Title;
    public Text Content;
    public Button BtnOk;
    public Image Icon;
    GameObject IconList;

    public delegate void DelegateOkClicked();

    public DelegateOkClicked OkClicked;

    /// <summary>
    /// Every frame, each cloned icon is switched off and on again, which re-runs its enable
    /// callbacks; the template Icon is left alone.
    /// </summary>
    public override void Update()
    {
        foreach (Transform t in IconList.transform)
        {
            if (t.gameObject != Icon.gameObject)
            {
                t.gameObject.SetActive(false);
                t.gameObject.SetActive(true);
            }
        }
    }

    public void Show(string title, string content, params Nation[] nations)
    {
        Title.text = title;
        Content.text = content;

        this.IconList = Icon.transform.parent.gameObject;
        this.CreateIcons(nations);
    }

    void CreateIcons(Nation[] nations)
    {
        // The template stays hidden and only clones are shown; nations without a real flag image
        // get their flag tinted with the nation colour.
        Icon.gameObject.SetActive(false);
        if (nations != null)
        {
            foreach (Nation n in nations)
            {
                GameObject go = Instantiate(Icon.gameObject);
                go.transform.SetParent(IconList.transform);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.GetComponent<Image>().sprite = n.Flag;
                if (n.HasRealFlag == false)
                {
                    go.GetComponent<Image>().color = n.NationColor;
                }
                else
                {
                    go.GetComponent<Image>().color = Color.white;
                }
                go.SetActive(true);
            }

            // With no nations, a container four levels above the icon is hidden.
            if(nations.Length == 0)
            {
                Icon.transform.parent.parent.parent.parent.gameObject.SetActive(false);
            }

            Icon.transform.parent.gameObject.SetActive(false);
            Icon.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            Icon.transform.parent.parent.parent.parent.gameObject.SetActive(false);
        }
    }

    public void Ok_Click()
    {
        if (OkClicked != null)
            OkClicked.Invoke();

        Close();
    }
}
