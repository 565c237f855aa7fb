/*
 * Contract for objects saved to and restored from XML elements.
 */
using System.Xml;

public interface XMLManageable
{
	XmlElement GetXMLElement(XmlDocument document);

	void ParseFromXML(XmlElement element);
}
