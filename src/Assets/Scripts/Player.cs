/*
 * Keeps the human player's state as a scene singleton: which nation is controlled, which contract
 * types from which nations are accepted automatically, and the strategic orders attached to the
 * same GameObject. Switching the controlled nation wipes the auto-accept table and destroys those
 * orders. ParseFromXML therefore sets the nation first and only then restores the auto-accept
 * entries, orders and tutorial state from the element that GetXMLElement writes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;

public class Player : MonoBehaviour, XMLManageable {

    /// <summary>
    /// Assigned in Awake; it stays null until this component has woken.
    /// </summary>
    public static Player Instance;
    public TutorialController Tutorials;

    private Nation _Controlling;
    //?Nation : String[] possible contracts that this nation can propose
    private Dictionary<Nation, HashSet<string>> ContractsAutoAccept;

    public void Awake() {
        Instance = this;
        ContractsAutoAccept = new Dictionary<Nation, HashSet<string>>();
        Tutorials = GetComponent<TutorialController>();
        // Called explicitly so the tutorial component is initialized by the end of this Awake,
        // whichever order Unity wakes the two components in.
        Tutorials.Awake();
    }

    public Nation Controlling {
        get {
            return _Controlling;
        }
        // Besides storing the nation, points the StrategicManager at it, starts an empty
        // auto-accept table and destroys every StrategicOrder on this GameObject. Code that
        // restores saved entries must therefore set this first.
        set {
            _Controlling = value;
            GetComponent<StrategicManager>().ParentNation = value;
            ContractsAutoAccept = new Dictionary<Nation, HashSet<string>>();
            foreach (StrategicOrder order in GetComponents<StrategicOrder>()) {
                Destroy(order);
            }
        }
    }

    /// <summary>
    /// Scans every corps in the world and keeps those that are selected and owned by the controlled
    /// nation; returns an empty list when none match.
    /// </summary>
    public List<Corps> GetSelectedCorps() {
        List<Corps> res = new List<Corps>();
        foreach (Corps c in WorldController.Instance.CorpsList) {
            if (c.OwnedBy == Player.Instance.Controlling && c.Selected) {
                res.Add(c);
            }
        }
        return res;
    }

    /// <summary>
    /// Creates the nation's set on first use; adding the same contract name twice has no effect
    /// because the set ignores duplicates.
    /// </summary>
    public void AddContractToAutoAccept(Nation sender, string contractName) {
        if (!ContractsAutoAccept.ContainsKey(sender)) {
            ContractsAutoAccept.Add(sender, new HashSet<string>());
        }
        ContractsAutoAccept[sender].Add(contractName);
    }

    public void RemoveContractFromAutoAccept(Nation sender, string contractName) {
        if (ContractsAutoAccept.ContainsKey(sender)) {
            ContractsAutoAccept[sender].Remove(contractName);
            // Drops a nation's entry once its set is empty, so every key kept through these
            // methods holds at least one contract.
            if(ContractsAutoAccept[sender].Count == 0) {
                ContractsAutoAccept.Remove(sender);
            }
        }
    }

    public void RemoveNationFromAutoAccept(Nation sender) {
        if (ContractsAutoAccept.ContainsKey(sender)) {
            ContractsAutoAccept.Remove(sender);
        }
    }

    /// <summary>
    /// Returns false for a nation without an entry instead of throwing on the missing key.
    /// </summary>
    public bool HasContractInAutoAccept(Nation sender, string contractName) {
        if (ContractsAutoAccept.ContainsKey(sender)) {
            return ContractsAutoAccept[sender].Contains(contractName);
        }
        return false;
    }

    /// <summary>
    /// Writes a player element with the controlling nation's UID (omitted when none), an autoAccept
    /// list of from elements with one contract child per name, the orders, and the tutorial
    /// element.
    /// </summary>
    public XmlElement GetXMLElement(XmlDocument document) {
        XmlElement res = document.CreateElement("player");
        if (Controlling != null) {
            res.SetAttribute("controlling", Controlling.GetComponent<UIDContainer>().UID);
        }
        XmlElement autoAcc = document.CreateElement("autoAccept");
        res.AppendChild(autoAcc);
        foreach(Nation nat in ContractsAutoAccept.Keys) {
            // Nations no longer in the world's nation list are left out, so their entries don't
            // survive a save and load.
            if (WorldController.Instance.Nations.Contains(nat)) {
                XmlElement el = document.CreateElement("from");
                autoAcc.AppendChild(el);
                el.SetAttribute("uid", nat.GetComponent<UIDContainer>().UID);
                foreach (string contract in ContractsAutoAccept[nat]) {
                    XmlElement cont = document.CreateElement("contract");
                    el.AppendChild(cont);
                    cont.SetAttribute("type", contract);
                }
            }
        }

        XmlElement orders = document.CreateElement("orders");
        res.AppendChild(orders);
        // ParseFromXML later rebuilds an order only when its element name equals one of the four
        // known order type names.
        foreach (StrategicOrder order in GetComponents<StrategicOrder>()) {
            orders.AppendChild(order.GetXMLElement(document));
        }

        res.AppendChild(Tutorials.GetXMLElement(document));

        return res;
    }

    /// <summary>
    /// Pay attention when selecting a nation to manage; cant be nation type variable
    /// </summary>
    /// <param name="element"></param>
    public void ParseFromXML(XmlElement element) {
        // Goes through the singleton rather than this, then refreshes the nation panel and map
        // mode for the loaded nation. It must come before the loops below, since the setter clears
        // both the auto-accept table and the orders.
        if (element.HasAttribute("controlling")) {
            Instance.Controlling = WorldController.Instance.GetNationByUID(element.GetAttribute("controlling"));
            Panel_Nation_Code.Instance.Show(Instance.Controlling);
            WorldController.Instance.UpdateCurrentMapmode(Instance.Controlling);
        }

        // Requires an autoAccept element: the lookup searches all descendants and takes the first
        // match, and every child of it and of its from elements is cast to XmlElement.
        foreach(XmlElement el in element.GetElementsByTagName("autoAccept")[0].ChildNodes) {
            Nation nat = WorldController.Instance.GetNationByUID(el.GetAttribute("uid"));
            foreach(XmlElement con in el.ChildNodes) {
                AddContractToAutoAccept(nat, con.GetAttribute("type"));
            }
        }

        // A throwaway GameObject carrying one instance of each restorable order type serves as the
        // list of candidate types for the saved element names.
        GameObject orderTemplates = new GameObject("temp");
        orderTemplates.AddComponent<OrderProtectBorders>();
        orderTemplates.AddComponent<OrderProtectBordersTo>();
        orderTemplates.AddComponent<OrderProtectBeaches>();
        orderTemplates.AddComponent<OrderCentralizeTroops>();

        foreach(XmlElement curOrd in element.GetElementsByTagName("orders")[0].ChildNodes) {
            foreach(StrategicOrder template in orderTemplates.GetComponents<StrategicOrder>()) {
                // GetType().ToString() gives the full type name, so an element matches only when
                // its name equals it exactly; unmatched elements are skipped silently.
                if (template.GetType().ToString() == curOrd.Name) {
                    // The new order lives on the player's own GameObject, where the Controlling
                    // setter finds it when the nation changes.
                    StrategicOrder newOrder = (StrategicOrder)gameObject.AddComponent(template.GetType());
                    newOrder.ParseFromXML(curOrd);
                    break;
                }
            }
        }

        Destroy(orderTemplates);

        // Expects a help element somewhere inside the player element for the tutorial component to
        // read.
        Tutorials.ParseFromXML((XmlElement)element.GetElementsByTagName("help")[0]);
    }
}
