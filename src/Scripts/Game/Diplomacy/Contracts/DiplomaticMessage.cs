using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.Advertisements;

public class DiplomaticMessage
{
    /// <summary>
    /// The references are not written to XML. Only the status flags are.
    /// </summary>
    [XmlIgnore]
    public ContractGeneral RelatedContract;

    [XmlIgnore]
    public Nation Sender;
    [XmlIgnore]
    public Nation Receiver;

    public bool IsOffer;
    public bool Accepted;
    public bool Declined;
    public bool Canceled;
    public bool IsInvitation;

    public bool AlreadyProcessed; //Once this is set to true, the dipl. message is no longer needed and can be removed.

    public DiplomaticMessage()
    {
    }
}
