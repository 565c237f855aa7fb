/*
 * Keeps a list of request entries, each cloned from a template entry whose parent object serves as
 * the list container. An entry is linked to a placeable division, to a diplomatic message, or to
 * nothing. Each entry is both a child of the container and an item in Entries; creating one adds
 * it to both, and deleting one removes it from Entries and destroys its object. Update hides the
 * whole panel while the container has one child or none, and shows the container again once it has
 * more.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Panel_Requests : MonoBehaviour
{
    public static Panel_Requests Instance;
    public GameObject PrefabRequestEntry;
    public Text Title;
    private List<RequestEntry> Entries;
    private GameObject ListObject;


    void Awake()
    {
        Instance = this;
        // The template's parent is used as the container, so the template stays among its children
        // and every child scan below skips it by reference.
        ListObject = PrefabRequestEntry.transform.parent.gameObject;
        ListObject.SetActive(false);
        Entries = new List<RequestEntry>();
    }

    void Update()
    {
        // Destroy only takes effect at the end of the frame, so in the frame an entry is removed
        // the count still includes it.
        if (ListObject.transform.childCount <= 1)
        {
            if (this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!ListObject.activeSelf)
            {
                ListObject.SetActive(true);
            }
        }
    }

    public void ClearObsolete()
    {
        // Loops over a copy of Entries, so removing entries from Entries inside the loop does not
        // break the enumeration.
        foreach (RequestEntry e in GetShownRequests())
        {
            if (e.LinkedMessage != null)
            {
                // An alliance offer is refused and its entry removed while an alliance is already
                // active.
                if (e.LinkedMessage.RelatedContract is ContractAlliance &&
                    Player.Instance.Controlling.Diplomacy.HasActive<ContractAlliance>())
                {
                    Player.Instance.Controlling.Diplomacy.Refuse(e.LinkedMessage);
                    Entries.Remove(e.GetComponent<RequestEntry>());
                    Destroy(e.gameObject);
                }
                if (e.LinkedMessage.RelatedContract is ContractNonAggression)
                {
                    // A non-aggression offer is refused if the controlled side is at war with the
                    // sender or has sent the sender a war offer.
                    var hasWar = Player.Instance.Controlling.Diplomacy.HasActive<ContractWar>(Player.Instance.Controlling, e.LinkedMessage.Sender);
                    var sentWar = Player.Instance.Controlling.Diplomacy.HasSentOffer<ContractWar>(e.LinkedMessage.Sender);
                    if (hasWar || sentWar)
                    {
                        Player.Instance.Controlling.Diplomacy.Refuse(e.LinkedMessage);
                        Entries.Remove(e.GetComponent<RequestEntry>());
                        Destroy(e.gameObject);
                    }
                }
            }
        }
    }

    public void DeleteEntry(RequestEntry e)
    {
        Entries.Remove(e);
        Destroy(e.gameObject);
    }

    public void Clear()
    {
        // Destroying children while looping over the transform works because the objects stay in
        // place until the end of the frame.
        foreach (Transform child in this.ListObject.transform)
        {
            if (child.gameObject != this.PrefabRequestEntry)
            {
                Entries.Remove(child.GetComponent<RequestEntry>());
                Destroy(child.gameObject);
            }
        }
    }

    public void ClearMessageEntries()
    {
        foreach (Transform child in this.ListObject.transform)
        {
            // Entries that have no linked message are kept.
            if (child.gameObject != this.PrefabRequestEntry && child.GetComponent<RequestEntry>().LinkedMessage != null)
            {
                Entries.Remove(child.GetComponent<RequestEntry>());
                Destroy(child.gameObject);
            }
        }
    }

    public void ClearDivisionEntries()
    {
        foreach (Transform child in this.ListObject.transform)
        {
            // Entries that have no linked division are kept.
            if (child.gameObject != this.PrefabRequestEntry && child.GetComponent<RequestEntry>().LinkedPlacableDiv != null)
            {
                Entries.Remove(child.GetComponent<RequestEntry>());
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Compares by reference. With a null argument, this returns true if any entry has no linked
    /// division.
    /// </summary>
    public bool EntryExists(Division placable)
    {
        foreach (Transform child in this.ListObject.transform)
        {
            if (child.gameObject != this.PrefabRequestEntry && child.GetComponent<RequestEntry>().LinkedPlacableDiv == placable)
            {
                return true;
            }
        }
        return false;
    }

    public int CountEntriesWithDelegate()
    {
        int amnt = 0;
        foreach (Transform child in this.ListObject.transform)
        {
            // Counts only entries that have a LinkedClick set.
            if (child.gameObject != this.PrefabRequestEntry && child.GetComponent<RequestEntry>().LinkedClick != null)
            {
                amnt++;
            }
        }
        return amnt;
    }

    public void CreateEntry(Division placable)
    {
        GameObject entry = GameObject.Instantiate(this.PrefabRequestEntry);
        entry.GetComponent<RequestEntry>().LinkPlacableDivision(placable);
        // SetParent keeps the world position by default, which is why the local position and scale
        // are reset right after.
        entry.transform.SetParent(this.ListObject.transform);
        entry.transform.localPosition = Vector3.zero;
        entry.transform.localScale = Vector3.one;
        this.Entries.Add(entry.GetComponent<RequestEntry>());
        entry.SetActive(true);
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        // Turning the container off and on again makes Unity call OnDisable and OnEnable on it and
        // its components.
        ListObject.SetActive(false);
        ListObject.SetActive(true);
    }

    public void CreateEntry(DiplomaticMessage msg)
    {
        GameObject entry = GameObject.Instantiate(this.PrefabRequestEntry);
        entry.GetComponent<RequestEntry>().LinkMessage(msg);
        entry.transform.SetParent(this.ListObject.transform);
        entry.transform.localPosition = Vector3.zero;
        entry.transform.localScale = Vector3.one;
        this.Entries.Add(entry.GetComponent<RequestEntry>());

        entry.SetActive(true);
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        ListObject.SetActive(false);
        ListObject.SetActive(true);
    }

    /// <summary>
    /// Returns an entry with no division or message linked, for the caller to fill in.
    /// </summary>
    public RequestEntry CreateEntry()
    {
        GameObject entry = GameObject.Instantiate(this.PrefabRequestEntry);
        entry.transform.SetParent(this.ListObject.transform);
        entry.transform.localPosition = Vector3.zero;
        entry.transform.localScale = Vector3.one;
        this.Entries.Add(entry.GetComponent<RequestEntry>());
        entry.SetActive(true);
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        ListObject.SetActive(false);
        ListObject.SetActive(true);

        return entry.GetComponent<RequestEntry>();
    }

    /// <summary>
    /// Returns the first entry whose label text matches exactly, or null if there is none.
    /// </summary>
    public RequestEntry GetRequestByText(string txt)
    {
        foreach (RequestEntry e in this.Entries)
        {
            if (e.Label.text == txt)
            {
                return e;
            }
        }
        return null;
    }

    public int CountShownRequests()
    {
        return this.Entries.Count;
    }

    /// <summary>
    /// Returns a copy, so callers can change the list without affecting Entries.
    /// </summary>
    public List<RequestEntry> GetShownRequests()
    {
        return new List<RequestEntry>(this.Entries);
    }
}
