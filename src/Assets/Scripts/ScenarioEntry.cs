/*
 * Holds one entry in the scenario list. ParseFromXML fills it from a scenario XML element: the
 * caption, the map file names, optional flags and text, and an optional embedded nations block.
 * GetNationsXMLElements later returns that block's nation elements. Selecting the entry swaps its
 * background colour.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.UI;

public class ScenarioEntry : MonoBehaviour, XMLManageable
{
    /// <summary>
    /// Can be parsed from XML
    /// </summary>
    public Text Caption;
    public string NationsMapFile;
    public string TerrainMapFile;
    public string CompressMapFile;
    public string Description;
    public bool WorldEffect;
    public bool EdgeMode;
    public bool InDemoAvailable;

	/// <summary>
	/// Colors to show if the entry is selected.
	/// </summary>
	public Color UnselectedColor;
	public Color SelectedColor;

    /// <summary>
    /// Wether this entry is currently selected
    /// </summary>
    bool selected;
	/// <summary>
	/// Setting this property tints the Image on the same object, so that component must exist.
	/// </summary>
	public bool Selected
	{
		get { return selected; }
		set {
			selected = value; 

			// Change color
			if (value == true) {
				GetComponent<Image> ().color = SelectedColor;
			} else {
				GetComponent<Image> ().color = UnselectedColor;
			}
		}
	}

    System.Xml.XmlElement NationsXML;

    #region XMLManageable
    public System.Xml.XmlElement GetXMLElement(System.Xml.XmlDocument document)
    {
        // This type builds no XML element and returns null, so entries are only read from XML.
        return null;
    }

    public void ParseFromXML(System.Xml.XmlElement element)
    {
        Caption.text = element.GetAttribute("name");
        // When an attribute is missing, GetAttribute returns an empty string, so the required map
        // names become empty rather than null.
        NationsMapFile = element.GetAttribute("nationsMap");
        TerrainMapFile = element.GetAttribute("terrainMap");
        if(element.HasAttribute("compressMap"))
        {
            CompressMapFile = element.GetAttribute("compressMap");
        }
        if (element.HasAttribute("worldEffect"))
        {
            // bool.Parse accepts only "true" or "false" in any letter case and throws on any other
            // value, such as "1" or "yes".
            WorldEffect = bool.Parse(element.GetAttribute("worldEffect"));
        }
        else
        {
            WorldEffect = false;
        }
        if (element.HasAttribute("inDemo"))
        {
            InDemoAvailable = bool.Parse(element.GetAttribute("inDemo"));
        }
        else
        {
            InDemoAvailable = false;
        }

        if(element.HasAttribute("txt"))
        {
            // Description and CompressMapFile keep their previous values when their attributes are
            // absent.
            Description = element.GetAttribute("txt");
        }

        // Check for embedded nations
        if (element.GetElementsByTagName("nations").Count > 0)
        {
            // GetElementsByTagName searches descendants at any depth, and only the first nations
            // element found is kept.
            NationsXML = (System.Xml.XmlElement)element.GetElementsByTagName("nations")[0];
        }
    }

    /// <summary>
    /// Returns all nation elements
    /// </summary>
    public List<System.Xml.XmlElement> GetNationsXMLElements()
    {
        // Returns an empty list when no nations block was parsed. Nation elements are collected
        // from any depth within the block.
        List<System.Xml.XmlElement> list = new List<System.Xml.XmlElement>();

        if(NationsXML != null)
        {
            foreach (System.Xml.XmlElement entry in NationsXML.GetElementsByTagName("nation"))
            {
                list.Add(entry);
            }
        }

        return list;
    }

    #endregion
}
