using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public abstract class ContractGeneral : MonoBehaviour, XMLManageable
{
    // Set on the prefab
    public string ContractName;
    public string Description;
    public string MessageForPopup;
    public int Duration;
    public bool Infinite;
    public bool NotDeniable;
    public bool PlayerAutoAcceptable;
    public bool CanBeCancelled;
    public bool CanBeCancelledBySenderOnly;
    public float AggroForSender;

    // Set at run time
    public List<Nation> Members = new List<Nation>();
    public Nation Initiator;
    public Nation CanBeCancelledBy;

    /// <summary>
    /// The rule of every contract: two different nations that still exist.
    /// </summary>
    public virtual bool CanBeSent(Nation sender, Nation receiver)
    {
        return sender != receiver && WorldController.Instance.Nations.Contains(sender) && WorldController.Instance.Nations.Contains(receiver);
    }

    public virtual void OnSend(Nation receiver)
    {
    }

    /// <summary>
    /// The acceptor is already in Members. The initiator pays the contract's aggressiveness now.
    /// </summary>
    public virtual void OnAccept(Nation acceptor)
    {
        Initiator.Diplomacy.Aggressiveness += AggroForSender;
    }

    /// <summary>
    /// For an invitation this is the existing alliance: it stays as it is.
    /// </summary>
    public virtual void OnRefuse(Nation refuser)
    {
    }

    /// <summary>
    /// The canceller has already left Members. If the contract goes on without its initiator, another member takes over its rounds.
    /// </summary>
    public virtual void OnCancel(Nation canceller)
    {
        if (canceller == Initiator && Members.Count > 1)
            Initiator = Members[0];
    }

    /// <summary>
    /// Called by the initiator each round, also while the offer is pending, from inside a loop over its contracts: must not change them.
    /// </summary>
    public virtual void OnNextRound(Nation initiator)
    {
    }

    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement contract = document.CreateElement("contract");
        contract.SetAttribute("name", ContractName.Replace(' ', '_'));
        contract.SetAttribute("initiator", Initiator.GetComponent<UIDContainer>().UID);
        contract.SetAttribute("duration", Duration.ToString());
        if (CanBeCancelledBy != null)
            contract.SetAttribute("canBeCancelledBy", CanBeCancelledBy.GetComponent<UIDContainer>().UID);

        foreach (Nation member in Members)
        {
            XmlElement memberElement = document.CreateElement("member");
            memberElement.SetAttribute("uid", member.GetComponent<UIDContainer>().UID);
            contract.AppendChild(memberElement);
        }
        return contract;
    }

    public void ParseFromXML(XmlElement element)
    {
        Members.Clear();
        foreach (XmlElement memberElement in element.GetElementsByTagName("member"))
            Members.Add(WorldController.Instance.GetNationByUID(memberElement.GetAttribute("uid")));

        Initiator = WorldController.Instance.GetNationByUID(element.GetAttribute("initiator"));
        Duration = int.Parse(element.GetAttribute("duration"));
        if (element.HasAttribute("canBeCancelledBy"))
            CanBeCancelledBy = WorldController.Instance.GetNationByUID(element.GetAttribute("canBeCancelledBy"));
    }
}
