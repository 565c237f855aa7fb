/*
 * Holds one nation's diplomatic state: the contracts it belongs to, the messages it has received
 * and sent, and for each receiver a countdown of rounds that blocks new offers to that receiver.
 * Send, Invite, Accept, Refuse and Cancel all go through SendDiplomaticMessage, which puts one
 * message object into both the receiver's incoming list and this nation's outgoing list.
 * DoNextRound is meant to run once per round. In order, it lowers aggressiveness, auto-accepts
 * undeniable offers, ticks and expires the contracts this nation initiated, then counts down the
 * locks. Only Aggressiveness is written to and read from XML.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class Diplomacy : MonoBehaviour, XMLManageable
{
	/// <summary>
	/// Contracts this nation has joined through Send or Accept. They are removed by Cancel,
	/// CancelSilent, expiry in DoNextRound or UndoSend.
	/// </summary>
	private List<ContractGeneral> CurrentContracts;

	/// <summary>
	/// Each message instance is shared between sender and receiver, so flags set on it are visible
	/// to both. Handled messages stay in the lists and are only marked AlreadyProcessed.
	/// </summary>
	public List<DiplomaticMessage> IncomingMessages;
	public List<DiplomaticMessage> OutgoingMessages;

	/// <summary>
	/// Rounds left before this nation may offer to the keyed nation. Entries are set by Send or
	/// Invite, decremented in DoNextRound and removed when they reach zero.
	/// </summary>
	private Dictionary<Nation, int> LockForContracts;

	/// <summary>
	/// The Aggressiveness of this nation in a range from 0.0 to 10.0
	/// </summary>
	public float Aggressiveness;

	/// <summary>
	/// Creates every collection up front, because no method checks them for null.
	/// </summary>
	private void Awake()
	{
		CurrentContracts = new List<ContractGeneral>();
		IncomingMessages = new List<DiplomaticMessage>();
		OutgoingMessages = new List<DiplomaticMessage>();
		LockForContracts = new Dictionary<Nation, int>();
	}

	public void DoNextRound()
	{
		ReduceAggro();

		// Loops over a copy so that changes to IncomingMessages during Accept cannot break the
		// enumeration.
		foreach(DiplomaticMessage incoming in new List<DiplomaticMessage>(IncomingMessages))
		{
			// An undeniable offer or invitation is accepted once. A message without a sender
			// cannot be answered, because the reply needs receiver.Diplomacy, so it is only marked
			// processed.
			if((incoming.IsOffer || incoming.IsInvitation) && incoming.RelatedContract.NotDeniable && !incoming.AlreadyProcessed)
			{
				if(incoming.Sender != null)
				{
					Accept(incoming);
				}
				else
				{
					incoming.AlreadyProcessed = true;
				}
			}
		}

		// Expired contracts are collected and cancelled after the loop, because Cancel removes
		// them from CurrentContracts while it is being enumerated.
		List<ContractGeneral> cancelContracts = null;
		foreach(ContractGeneral contract in CurrentContracts)
		{
			// Only the initiator ticks a contract, so it advances once per round, not once per
			// member. Example: Duration 3 goes 2, 1, 0 and is cancelled in the initiator's third
			// round.
			if (this.GetComponent<Nation>() == contract.Initiator)
			{
				contract.OnNextRound(this.GetComponent<Nation>());
				if(!contract.Infinite)
				{
					contract.Duration--;
					if(contract.Duration <= 0)
					{
						if(cancelContracts == null)
						{
							cancelContracts = new List<ContractGeneral>();
						}
						cancelContracts.Add(contract);
					}
				}
			}
		}
		if(cancelContracts != null)
		{
			foreach(ContractGeneral contract in cancelContracts)
			{
				Cancel(contract);
			}
		}

		// Lower Lock duration for making contracts, remove if the lock is now over
		List<Nation> removeList = null;
		// The keys are copied because the indexer assignment below changes the dictionary during
		// enumeration. Example: a lock of 2 becomes 1, then 0, and is removed in the second round.
		foreach(Nation nation in new List<Nation>(LockForContracts.Keys))
		{
			if(LockForContracts.ContainsKey(nation))
			{
				LockForContracts[nation]--;
				if(LockForContracts[nation] <= 0)
				{
					if(removeList == null)
						removeList = new List<Nation>();
					
					removeList.Add(nation);
				}
			}
		}
		if(removeList != null)
		{
			foreach(Nation nation in removeList)
			{
				LockForContracts.Remove(nation);
			}
		}
	}
	
	/// <summary>
	/// Returns the rounds remaining, or 0 when no lock exists for the receiver.
	/// </summary>
	public int GetLockDuration(Nation receiver)
	{
		if (LockForContracts.ContainsKey(receiver))
		{
			return LockForContracts[receiver];
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// True when there is no entry, or when the count is not positive.
	/// </summary>
	public bool CanOfferSomething(Nation receiver)
	{
		if (LockForContracts.ContainsKey(receiver))
		{
			return LockForContracts[receiver] <= 0;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Resets the lock to the configured value instead of adding to it. The template is cloned so
	/// the passed object stays unchanged. The clone lists only this nation as a member and
	/// initiator, and the receiver joins only through Accept.
	/// </summary>
	public void Send(GameObject contract, Nation receiver)
	{
		if(!LockForContracts.ContainsKey(receiver))
		{
			LockForContracts.Add(receiver, WorldSettings.Instance.LockForDiplomaticActions);
		}
		else
		{
			LockForContracts[receiver] = WorldSettings.Instance.LockForDiplomaticActions;
		}

		GameObject newContract = Instantiate(contract);

		newContract.transform.SetParent(WorldController.Instance.ContainerContracts.transform);

		CurrentContracts.Add(newContract.GetComponent<ContractGeneral>());

		newContract.GetComponent<ContractGeneral>().Members.Clear();
		newContract.GetComponent<ContractGeneral>().Members.Add(this.GetComponent<Nation>());

		if(newContract.GetComponent<ContractGeneral>().CanBeCancelledBySenderOnly)
		{
			newContract.GetComponent<ContractGeneral>().CanBeCancelledBy = this.GetComponent<Nation>();
		}

		newContract.GetComponent<ContractGeneral>().Initiator = this.GetComponent<Nation>();

		DiplomaticMessage msg = SendDiplomaticMessage(receiver, newContract.GetComponent<ContractGeneral>());
		msg.IsOffer = true;

		msg.RelatedContract.OnSend(receiver);
	}

	/// <summary>
	/// Sends the given contract object itself, not a copy. It is not added to CurrentContracts and
	/// its initiator is not set here, so an acceptance adds the receiver to that same contract.
	/// </summary>
	public void Invite(GameObject contract, Nation receiver)
	{
		if(!LockForContracts.ContainsKey(receiver))
		{
			LockForContracts.Add(receiver, WorldSettings.Instance.LockForDiplomaticActions);
		}
		else
		{
			LockForContracts[receiver] = WorldSettings.Instance.LockForDiplomaticActions;
		}

		DiplomaticMessage msg = SendDiplomaticMessage(receiver, contract.GetComponent<ContractGeneral>());

		msg.IsInvitation = true;
	}

	/// <summary>
	/// Adds this nation to the contract and to CurrentContracts, marks the original message
	/// handled, and replies to its sender with an Accepted message.
	/// </summary>
	public void Accept(DiplomaticMessage msgWithContract)
	{
		msgWithContract.RelatedContract.Members.Add(this.GetComponent<Nation>());
		msgWithContract.AlreadyProcessed = true;
		CurrentContracts.Add(msgWithContract.RelatedContract);

		msgWithContract.RelatedContract.OnAccept(this.GetComponent<Nation>());

		DiplomaticMessage msg = SendDiplomaticMessage(msgWithContract.Sender, msgWithContract.RelatedContract);

		msg.Accepted = true;
	}

	/// <summary>
	/// The contract is not removed or destroyed here. Only OnRefuse is told, after the Declined
	/// reply is sent.
	/// </summary>
	public void Refuse(DiplomaticMessage msgWithContract)
	{
		DiplomaticMessage msg = SendDiplomaticMessage(msgWithContract.Sender, msgWithContract.RelatedContract);

		msg.Declined = true;

		msgWithContract.AlreadyProcessed = true;
		msgWithContract.RelatedContract.OnRefuse(this.GetComponent<Nation>());
	}

	/// <summary>
	/// This nation leaves first, then every remaining member receives a Canceled message. The
	/// contract object stays with them.
	/// </summary>
	public void Cancel(ContractGeneral contract)
	{
		CurrentContracts.Remove(contract);
		contract.Members.Remove(this.GetComponent<Nation>());

		foreach (Nation t in contract.Members)
		{
			DiplomaticMessage msg = SendDiplomaticMessage(t, contract);
			msg.Canceled = true;
		}
		
		contract.OnCancel(this.GetComponent<Nation>());
	}

	/// <summary>
	/// Same as Cancel, but the remaining members get no message.
	/// </summary>
	public void CancelSilent(ContractGeneral contract)
	{
		CurrentContracts.Remove(contract);
		contract.Members.Remove(this.GetComponent<Nation>());
		
		contract.OnCancel(this.GetComponent<Nation>());
	}

	/// <summary>
	/// Undoes the send.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void UndoSend(DiplomaticMessage msg)
	{
		// First: Remove this message from all nations' incoming messages

		foreach (Nation n in WorldController.Instance.Nations)
		{
			// Takes back the message from every other nation's inbox, from the AI plans, from the
			// contract and from OutgoingMessages.
			if(n != this.GetComponent<Nation>() && n.Diplomacy.IncomingMessages.Contains(msg))
			{
				n.Diplomacy.IncomingMessages.Remove(msg);
			}
		}

		// Second: Remove this message from planned AI offers
		if (this.GetComponent<AIMain>().enabled)
		{
			// Queue has no remove, so each queue is drained into a list, filtered by ContractName
			// and re-enqueued in its original order. The keys are copied because queue[n] is
			// reassigned.
			Dictionary<Nation, Queue<GameObject>> queue = this.GetComponent<AIDiplomacy>().SendQueue; 
			foreach (Nation n in new List<Nation>(queue.Keys))
			{
				List<GameObject> plannedContracts = new List<GameObject>();
				while (queue[n].Count > 0)
				{
					plannedContracts.Add(queue[n].Dequeue());
				}

				foreach (GameObject plannedContract in new List<GameObject>(plannedContracts))
				{
					if (plannedContract.GetComponent<ContractGeneral>().ContractName == msg.RelatedContract.ContractName)
					{
						plannedContracts.Remove(plannedContract);
					}
				}

				Queue<GameObject> newQueue = new Queue<GameObject>();
				foreach (GameObject g in plannedContracts)
				{
					newQueue.Enqueue(g);	
				}

				queue[n] = newQueue;
			}
		}

		// Third: Remove the sender nation from contract members, destroy contract if necessary

		if(msg.RelatedContract.Members.Contains(this.GetComponent<Nation>()))
		{
			msg.RelatedContract.Members.Remove(this.GetComponent<Nation>());
		}

		// With one member or none left, the contract has no counterpart. Example: a just-sent
		// contract with members [sender] drops to 0 and is destroyed.
		if(msg.RelatedContract.Members.Count <= 1)
		{
			if(CurrentContracts.Contains(msg.RelatedContract))
			{
				CurrentContracts.Remove(msg.RelatedContract);
			}

			if(msg.RelatedContract != null)
			{
				Destroy(msg.RelatedContract.gameObject);
			}
		}

		// At last: Remove this message from this nation's outgoing messages
		if(OutgoingMessages.Contains(msg))
		{
			OutgoingMessages.Remove(msg);
		}
	}

	/// <summary>
	/// Returns the live list, so changes made by callers alter this nation's state.
	/// </summary>
	public List<ContractGeneral> GetCurrentContracts_Internal()
	{
		return CurrentContracts;
	}

	/// <summary>
	/// Counts only incoming offers, not invitations. Messages already processed are included
	/// because they stay in the list.
	/// </summary>
	public List<ContractGeneral> GetAllRequestedContracts()
	{
		List<ContractGeneral> contracts = new List<ContractGeneral>();
		foreach(DiplomaticMessage msg in IncomingMessages)
		{
			if(msg.IsOffer)
			{
				contracts.Add(msg.RelatedContract);
			}
		}

		return contracts;
	}

	/// <summary>
	/// Counterpart of GetAllRequestedContracts for this nation's outgoing offers.
	/// </summary>
	public List<ContractGeneral> GetAllSentContracts()
	{
		List<ContractGeneral> contracts = new List<ContractGeneral>();
		foreach(DiplomaticMessage msg in OutgoingMessages)
		{
			if(msg.IsOffer)
			{
				contracts.Add(msg.RelatedContract);
			}
		}
		
		return contracts;
	}

	public bool HasPendingOrActive<ContractType>(params Nation[] between)
	{
		return HasActive<ContractType>(between) || HasPending<ContractType>(between);
	}

	/// <summary>
	/// A message matches when every nation in between is a member, the sender or the receiver. With
	/// an empty between, the first offer or invitation of the type matches. AlreadyProcessed is not
	/// checked.
	/// </summary>
	public bool HasPending<ContractType>(params Nation[] between)
	{
		bool foundAllMembers = false;

		// We have to iterate over both lists or we will cause problems: We could be able to send a contract to ourselves, but this is needless and could cause exceptions
		foreach (DiplomaticMessage msg in OutgoingMessages)
		{
			if(msg.RelatedContract is ContractType)
			{
				if(msg.IsOffer || msg.IsInvitation)
				{
					foundAllMembers = true;

					foreach(Nation n in between)
					{
						// We check whether the nation (n) is neither in the contract members nor sender/receiver directly
						// If this is the case, we did not found all members of the contract
						if (!msg.RelatedContract.Members.Contains(n) && msg.Sender != n && msg.Receiver != n)
						{
							foundAllMembers = false;
							break;
						}
					}

					if (foundAllMembers)
					{
						return true;
					}
				}
			}
		}

		foreach (DiplomaticMessage msg in IncomingMessages)
		{
			if(msg.RelatedContract is ContractType)
			{
				if(msg.IsOffer || msg.IsInvitation)
				{
					foundAllMembers = true;
					
					foreach(Nation n in between)
					{
						if (!msg.RelatedContract.Members.Contains(n) && msg.Sender != n && msg.Receiver != n)
						{
							foundAllMembers = false;
							break;
						}
					}
					
					if (foundAllMembers)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// A contract counts as active when it has more than one member and contains every listed
	/// nation. An empty between matches any active contract of the type.
	/// </summary>
	public bool HasActive<ContractType>(params Nation[] between)
	{
		foreach (ContractGeneral c in CurrentContracts)
		{
			if(c.Members.Count > 1 && c is ContractType) // contract of correct type and with at least one member
			{
				bool foundAll = true;
				foreach(Nation n in between)
				{
					if (!c.Members.Contains(n))
					{
						foundAll = false;
						break;
					}
				}

				if (foundAll)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns whether the nation has any active contract of this type
	/// </summary>
	/// <returns><c>true</c> if this instance has an active contract of this type; otherwise, <c>false</c>.</returns>
	public bool HasActive<ContractType>()
	{
		foreach (ContractGeneral c in CurrentContracts)
		{
			if(c.Members.Count > 1 && c is ContractType) // contract of correct type and with at least one member
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Looks only at CurrentContracts and accepts a single member. A contract just sent, with the
	/// sender as its only member, therefore counts, while messages are not consulted.
	/// </summary>
	public bool HasPendingOrActive<ContractType>()
	{
		foreach (ContractGeneral c in CurrentContracts)
		{
			if(c is ContractType && c.Members.Count > 0) // contract of correct type and with at least one member
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Matches by contract type. The overload below matches by ContractName instead.
	/// </summary>
	public bool HasSentOffer<ContractType>(Nation receiver)
	{
		foreach(DiplomaticMessage msg in OutgoingMessages)
		{
			if(msg.RelatedContract is ContractType)
			{
				if(msg.IsOffer || msg.IsInvitation)
				{
					if(msg.Receiver == receiver)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public bool HasSentOffer(ContractGeneral similar, Nation receiver)
	{
		foreach(DiplomaticMessage msg in OutgoingMessages)
		{
			if(msg.RelatedContract.ContractName == similar.ContractName)
			{
				if(msg.IsOffer || msg.IsInvitation)
				{
					if(msg.Receiver == receiver)
					{
						return true;
					}
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// The cast goes through object because ContractType is unconstrained, and C# does not allow a
	/// direct cast from ContractGeneral to it.
	/// </summary>
	public List<ContractType> GetActiveContracts<ContractType>()
	{
		List<ContractType> contracts = new List<ContractType>();
		foreach (ContractGeneral c in CurrentContracts)
		{
			if(c is ContractType && c.Members.Count > 1)
			{
				contracts.Add((ContractType) (object) c);
			}
		}

		return contracts;
	}

	public int CountActiveContracts<ContractType>()
	{
		int count = 0;
		foreach (ContractGeneral c in CurrentContracts)
		{
			if(c is ContractType && c.Members.Count > 1)
			{
				count++;
			}
		}
		
		return count;
	}

	public int CountActiveOrPendingContracts<ContractType>()
	{
		int count = 0;
		foreach (ContractGeneral c in CurrentContracts)
		{
			if(c is ContractType && c.Members.Count > 0)
			{
				count++;
			}
		}
		
		return count;
	}

	/// <summary>
	/// The same contract can appear more than once if several messages refer to it.
	/// </summary>
	public List<ContractType> GetPendingContracts<ContractType>()
	{
		List<ContractType> contracts = new List<ContractType>();
		foreach(DiplomaticMessage msg in OutgoingMessages)
		{
			if(msg.IsOffer || msg.IsInvitation)
			{
				if(msg.RelatedContract is ContractType)
				{
					contracts.Add((ContractType) (object) msg.RelatedContract);
				}
			}
		}

		foreach(DiplomaticMessage msg in IncomingMessages)
		{
			if(msg.IsOffer || msg.IsInvitation)
			{
				if(msg.RelatedContract is ContractType)
				{
					contracts.Add((ContractType) (object) msg.RelatedContract);
				}
			}
		}

		return contracts;
	}

	public List<ContractType> GetActiveOrPendingContracts<ContractType>()
	{
		List<ContractType> contracts = new List<ContractType>();
		if(CountActiveContracts<ContractType>() > 0)
		{
			contracts.AddRange(GetActiveContracts<ContractType>());
		}

		// The Contains check removes duplicates between the active and pending results and within
		// the pending results.
		foreach(ContractType contract in GetPendingContracts<ContractType>())
		{
			if(!contracts.Contains(contract))
			{
				contracts.Add(contract);
			}
		}

		return contracts;
	}

	/// <summary>
	/// Creates one message and adds it to both lists, so the caller can set its flags afterwards
	/// for both sides.
	/// </summary>
	private DiplomaticMessage SendDiplomaticMessage(Nation receiver, ContractGeneral relatedContract)
	{
		DiplomaticMessage message = new DiplomaticMessage();

		message.Sender = this.GetComponent<Nation>();
		message.Receiver = receiver;
		message.RelatedContract = relatedContract;

		receiver.Diplomacy.IncomingMessages.Add(message);
		OutgoingMessages.Add(message);

		return message;
	}

	/// <summary>
	/// Lowers aggressiveness by 1 per round unless this nation initiated an active war, and clamps
	/// it at 0. Example: 2.5 becomes 1.5, then 0.5, then 0.
	/// </summary>
	private void ReduceAggro()
	{
		if(Aggressiveness > 0f)
		{
			bool reduce = true;

			if(HasActive<ContractWar>())
			{
				Nation thisNation = this.GetComponent<Nation>();
				foreach(ContractWar war in GetActiveContracts<ContractWar>())
				{
					if(war.Initiator == thisNation)
					{
						reduce = false;
						break;
					}
				}
			}

			if(reduce)
			{
				Aggressiveness--;

				if(Aggressiveness < 0f)
				{
					Aggressiveness = 0f;
				}
			}
		}
	}

	/// <summary>
	/// Uses the invariant culture so that the number round-trips through ParseFromXML regardless of
	/// the system locale.
	/// </summary>
	public XmlElement GetXMLElement(XmlDocument document)
	{
		XmlElement element = document.CreateElement("diplomacy");

		element.SetAttribute("aggro", Aggressiveness.ToString(CultureInfo.InvariantCulture));

		return element;
	}

	public void ParseFromXML(XmlElement element)
	{
		// Throws if the attribute is missing or does not hold a number.
		Aggressiveness = float.Parse(element.GetAttribute("aggro"), CultureInfo.InvariantCulture);
	}
}
