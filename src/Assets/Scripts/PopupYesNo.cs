/*
 * Generic confirmation popup: callers set the title and text with Show and attach an optional
 * callback for each answer. Either button runs its callback, if one is set, and then closes the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupYesNo : PopupGeneral
{
    public Text Title;

    public Text Content;

    public delegate void DelegateYesClicked();
    public DelegateYesClicked YesClicked;

    public delegate void DelegateNoClicked();
    public DelegateNoClicked NoClicked;

    public void Show(string title, string content)
    {
        Title.text = title;
        Content.text = content;
    }

    public void Btn_Yes_Click()
    {
        if (YesClicked != null)
            YesClicked();

        Close();
    }

    public void Btn_No_Click()
    {
        if (NoClicked != null)
            NoClicked();

        Close();
    }
}
