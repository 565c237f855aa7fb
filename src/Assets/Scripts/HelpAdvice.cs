/*
 * An advice or tutorial tip read from an XML element. Only hide and id are written back; text is
 * not saved. Any non-empty id marks the tip as a tutorial. ShowIfPossible opens an advice popup
 * unless the tip is hidden; tutorials appear at most once every three rounds, while other tips
 * appear on every call.
 */
using System;
using System.Xml;

public class HelpAdvice : XMLManageable
{
    public HelpAdvice()
    {
    }

    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement elem = document.CreateElement("advice");
        elem.SetAttribute("hide", Hide.ToString());
        elem.SetAttribute("id", ID);
        return elem;
    }

    public void ParseFromXML(XmlElement element)
    {
        if (element.HasAttribute("text"))
        {
            Text = element.GetAttribute("text");
        }
        if (element.HasAttribute("id"))
        {
            ID = element.GetAttribute("id");
            if (ID != string.Empty)
            {
                Tutorial = true;
            }
        }
        if (element.HasAttribute("hide"))
        {
            // Boolean.Parse accepts only "true" or "false", ignoring case, and throws on anything
            // else.
            Hide = Boolean.Parse(element.GetAttribute("hide"));
        }
    }

    public void ShowIfPossible()
    {
        if (!Hide)
        {
            // With RoundLastShown 5, a tutorial shows again from round 8. RoundLastShown starts at
            // 0, so early rounds may be skipped.
            if (WorldController.Instance.Round - RoundLastShown >= 3 || !Tutorial)
            {
                RoundLastShown = WorldController.Instance.Round;
                string title = "Did you know...";
                if (Tutorial)
                    title = "Tutorial";
                Can_Popups_Code.CreatePopupAdvice(this, title);
            }
        }
    }
    
    public string Text;
    public string ID;
    public bool Hide;
    public bool Tutorial;
    public int RoundLastShown;
}
