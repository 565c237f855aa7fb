/*
 * Loading popup that displays a message, falling back to a default text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLoading : PopupGeneral
{
    public static PopupLoading Instance;
    public Text Message;

    void Awake()
    {
        Instance = this;
    }

    public void Show(string msg = "")
    {
        // An empty or omitted message shows the default.
        if(msg != string.Empty)
        {
            Message.text = msg;
        }
        else
        {
            Message.text = "Loading...";
        }
    }
}
