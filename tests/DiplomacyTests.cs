/*
 * Covers the diplomacy screen and the contract rules: offering, inviting, answering and cancelling
 * contracts through the UI, plus the CanBeSent and CanBeInvite checks, war joining, expiry,
 * annexation, gifts and saving. Each test starts with Play and keeps the player's nation in me,
 * while other nations are picked by their index through N. The helpers drive the popups in a fixed
 * order: Select opens the screen if needed and picks a nation, and Offer presses an offer button
 * and confirms it. Agree makes a contract between two nations at once, without a round. Most
 * results show only after NextRound, when pending offers are answered and contracts counted down.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The diplomacy jobs J33-J39 and the rules of the contracts, played from the start's scene.
/// The AI's own steps (AIDiplomacy sends with Diplomacy.Send/Invite) are called as it calls them.
/// </summary>
public class DiplomacyTests : Game
{
	/// <summary>
	/// Set at the start of each test from what Play returns.
	/// </summary>
	Nation me;
	WorldController World { get { return WorldController.Instance; } }
	/// <summary>
	/// Nations by their position in the world's list. The tests rely on the scene's fixed order,
	/// such as N(4) seeking allies.
	/// </summary>
	Nation N(int i) { return World.Nations[i]; }

	/// <summary>Btn_Diplomacy_Click, then a click on the nation's entry.</summary>
	static PopupDiplomacy Select(Nation nation)
	{
		// The screen is opened only once. Later calls just switch the selected nation in the popup
		// that is already open.
		if (Popup<PopupDiplomacy>() == null)
		{
			Can_Game_UI_Code.Instance.Btn_Diplomacy_Click();
			Frames();
		}
		PopupDiplomacy popup = Popup<PopupDiplomacy>();
		// First fails if the nation has no entry in the list.
		popup.NationListEntries.First(e => e.Nation == nation).Click();
		Frames();
		return popup;
	}

	/// <summary>An offer button of the diplomacy screen, then Yes; returns the question asked.</summary>
	static string Offer(System.Action click)
	{
		click();
		Frames();
		PopupYesNo yesNo = Popup<PopupYesNo>();
		// The second text of the yes/no popup holds the question, and it is read before Yes closes
		// the popup.
		string question = Texts(yesNo)[1];
		yesNo.Btn_Yes_Click();
		Frames();
		return question;
	}

	static PopupPeace OpenPeace(Nation enemy)
	{
		Select(enemy).BtnContractPeace_Click();
		Frames();
		return Popup<PopupPeace>();
	}

	/// <summary>The player types the provinces claimed and the percent of resources taken.</summary>
	static PopupPeace Terms(PopupPeace peace, string provinces, string resources)
	{
		peace.ClaimProvinces.text = provinces;
		peace.TakeResources.text = resources;
		Frames();
		return peace;
	}

	static List<string> Shown(PopupDiplomacy popup)
	{
		// A button counts as shown when its parent object is active. The result keeps the popup's
		// button order, which some tests compare.
		return popup.ContractButtons.Where(b => b.transform.parent.gameObject.activeSelf).Select(b => b.name).ToList();
	}

	static void CloseDiplomacy()
	{
		// Info popups are closed first, so the diplomacy popup is the one found and closed.
		CloseInfos();
		Popup<PopupDiplomacy>().Close_Click();
		Frames();
	}

	/// <summary>Both nations in one new contract, as Send, the receiver's Accept and the round's clean-up of the offer make it.</summary>
	static T Agree<T>(GameObject prefab, Nation sender, Nation receiver) where T : ContractGeneral
	{
		sender.Diplomacy.Send(prefab, receiver);
		// Last picks the newest message from the sender, which is the one Send just added.
		DiplomaticMessage offer = receiver.Diplomacy.IncomingMessages.Last(m => m.Sender == sender);
		receiver.Diplomacy.Accept(offer);
		receiver.Diplomacy.IncomingMessages.Remove(offer);
		sender.Diplomacy.OutgoingMessages.Remove(offer);
		// The contract comes from the message and is cast to the type the caller asked for.
		return (T)offer.RelatedContract;
	}

	static List<string> InfoTexts()
	{
		// The texts of every open info popup are flattened into one list, so a test can check
		// several messages at once.
		return Can_Popups_Code.Instance.ActivePopups.OfType<PopupInfo>().SelectMany(p => Texts(p)).ToList();
	}

	static List<string> Requests()
	{
		return Panel_Requests.Instance.GetShownRequests().Select(e => e.Label.text).ToList();
	}

	[Fact]
	public void J33_DiplomacyScreen_ListsNationsByRelation_ShowsThreatRelationAndContracts()
	{
		me = Play();
		// friend gets the highest relation and rival the lowest. rival also declares a war, so it
		// has a contract to list.
		Nation friend = N(1), rival = N(2);
		RelationController.Instance.SetRelation(me, friend, 40);
		RelationController.Instance.SetRelation(me, rival, -30);
		Agree<ContractWar>(World.PrefabContractWar, rival, N(3));

		// Clicking the rival's land and then the side menu's flag opens the screen with that
		// nation already selected.
		Click(Land(rival));
		Panel_Sidemenu_Code.Instance.Flag_Click();
		Frames();
		PopupDiplomacy popup = Popup<PopupDiplomacy>();
		// Every nation is listed, sorted by relation: 40 first and -30 last.
		Assert.Equal(World.Nations.Count, popup.NationListEntries.Count);
		Assert.Equal(friend, popup.NationListEntries.First().Nation);
		Assert.Equal(rival, popup.NationListEntries.Last().Nation);
		Assert.Equal(new[] { "40", "-30" }, new[] { popup.NationListEntries.First().Caption.text, popup.NationListEntries.Last().Caption.text });
		Assert.Equal(rival, popup.GetSelectedNation());
		Assert.Equal("Threat level: 5", popup.SelectedNationAggro.text);
		Assert.Equal("-30%", popup.SelectedNationOurRelation.text);
		// Only the selected nation's contracts are listed here, which is the rival's war with
		// N(3).
		Assert.Equal(new[] { "War" }, popup.ContractListEntries.Select(e => e.Title.text));

		popup.NationListEntries.First().Click();
		Frames();
		Assert.Equal(friend, popup.GetSelectedNation());
		Assert.Equal(new[] { "Threat level: 0", "40%" }, new[] { popup.SelectedNationAggro.text, popup.SelectedNationOurRelation.text });
		Assert.Empty(popup.ContractListEntries);
	}

	[Fact]
	public void J34_Offers_ButtonsByCanBeSent_SentAndAnswered_LockedAfterwards()
	{
		me = Play();
		Nation ally = N(4), warned = N(2), enemy = N(3);   // N(4) seeks allies (AimAlliedState)
		RelationController.Instance.SetRelation(me, ally, 30);

		PopupDiplomacy popup = Select(ally);
		// With relation 30 and no contracts, these six offer buttons show, in this order.
		Assert.Equal(new[] { "BtnContractWar", "BtnContractAlliance", "BtnContractTradeEmbargo", "BtnContractNonAggression", "BtnContractWarning", "BtnContractGift" }, Shown(popup));
		Assert.Contains("Do you want to offer an alliance to this nation?", Offer(popup.BtnContractAlliance_Click));
		// The offer is listed as pending until a round answers it.
		Assert.Equal(new[] { "Alliance (pending)" }, popup.ContractListEntries.Select(e => e.Title.text));
		// A second offer while locked: the buttons are gone, the lock is told.
		Assert.False(popup.ButtonList.activeSelf);
		Assert.True(popup.TxtWarningForLock.gameObject.activeSelf);
		Assert.Equal("You have to wait 5 rounds until you can do any further diplomatic action with this nation.", popup.TxtWarningForLock.text);

		popup = Select(warned);
		// A warning states its length in the question.
		Assert.Contains("(Lasts 10 rounds)", Offer(popup.BtnContractWarning_Click));
		CloseDiplomacy();

		// After one round the warning is active, a contract the other side does not get to deny,
		// and N(4) has accepted the alliance.
		NextRound();
		Assert.True(me.Diplomacy.HasActive<ContractWarning>(me, warned));
		Assert.True(me.Diplomacy.HasActive<ContractAlliance>(me, ally));
		// A war sent by the enemy becomes active only after the next round.
		enemy.Diplomacy.Send(World.PrefabContractWar, me);
		NextRound();
		Assert.True(me.Diplomacy.HasActive<ContractWar>(me, enemy));
		// Both answers are read from info popups still open after the two rounds.
		Assert.Contains("They have accepted our diplomatic offer:\nAlliance", InfoTexts());
		Assert.Contains("The nation above has declared war on us!", InfoTexts());
	}

	[Fact]
	public void J35_AllianceInvitation_TheInvitedNationJoins()
	{
		me = Play();
		Nation joiner = N(4);   // seeks allies (AimAlliedState)
		// An alliance of N(1) and N(2) is built at once, and N(1) then invites the player into it.
		ContractAlliance alliance = Agree<ContractAlliance>(World.PrefabContractAlliance, N(1), N(2));
		N(1).Diplomacy.Invite(alliance.gameObject, me);
		NextRound();
		// The invitation appears as a request titled with the contract's name.
		Assert.Equal(new[] { "Alliance" }, Requests());
		Panel_Requests.Instance.GetShownRequests()[0].Click();
		Frames();
		Popup<PopupContractRequest>().Accept_Click();
		Frames();
		// Members are listed in the order they joined.
		Assert.Equal(new[] { N(1), N(2), me }, alliance.Members);

		RelationController.Instance.SetRelation(me, joiner, 30);
		PopupDiplomacy popup = Select(joiner);
		// Being in an alliance already, the player gets an invite button in place of the alliance
		// offer.
		Assert.Contains("BtnInviteToAlliance", Shown(popup));
		Assert.DoesNotContain("BtnContractAlliance", Shown(popup));
		Offer(popup.Btn_InviteToAlliance_Click);
		CloseDiplomacy();
		NextRound();
		// joiner accepts during the round and is added to the same contract, so it is also allied
		// with N(1).
		Assert.Equal(new[] { N(1), N(2), me, joiner }, alliance.Members);
		Assert.True(joiner.Diplomacy.HasActive<ContractAlliance>(joiner, N(1)));
	}

	[Fact]
	public void J36_Peace_WhiteWithConditionsAndOffered_WithinTheWarScore()
	{
		me = Play();
		Nation beaten = N(2), held = N(3), winner = N(4);   // two, two and three provinces
		Agree<ContractWar>(World.PrefabContractWar, me, beaten);
		Agree<ContractWar>(World.PrefabContractWar, me, held);
		// There are three wars: two declared by us and one by winner against us.
		Agree<ContractWar>(World.PrefabContractWar, winner, me);
		foreach (Province p in World.GetOwnedProvinces(beaten))
			World.SetProvinceController(p, me);
		// Controlling one of held's two provinces gives a war score of 50%.
		World.SetProvinceController(Land(held), me);

		PopupPeace peace = OpenPeace(held);
		Assert.Equal("Our war score: 50%", peace.WarscoreTxt.text);
		// Claiming 1 province and 20% of resources is refused below a 70% war score, so a white
		// peace is sent instead.
		Terms(peace, "1", "20").Send_Click();
		Frames();
		Assert.Contains("Your war score must be atleast 70% or higher.", InfoTexts());
		CloseInfos();
		peace.WhitePeace_Click();
		peace = OpenPeace(beaten);
		// All of beaten's provinces are ours, which gives 100%.
		Assert.Equal("Our war score: 100%", peace.WarscoreTxt.text);
		// The terms claim 1 of beaten's 2 provinces and half its resources.
		Terms(peace, "1", "50").Send_Click();
		Frames();
		CloseDiplomacy();
		// winner's own peace offer asks for 20% of our resources. This is set on an instance
		// before it is sent.
		ContractPeace offer = Object.Instantiate(World.PrefabContractPeace).GetComponent<ContractPeace>();
		offer.TakeResourcesPercent = 0.2f;
		winner.Diplomacy.Send(offer.gameObject, me);
		NextRound();

		Assert.False(me.Diplomacy.HasActive<ContractWar>(me, held));
		Assert.False(me.Diplomacy.HasActive<ContractWar>(me, beaten));
		// beaten keeps 1 of its 2 provinces and controls it again. After the white peace, held has
		// control of both of its provinces again. The claimed province becomes ours.
		Assert.Equal(new[] { 1, 1 }, new[] { World.CountOwnedProvinces(beaten), World.GetControlledProvinces_Internal(beaten).Count });
		Assert.Equal(new[] { 2, 2 }, new[] { World.CountOwnedProvinces(held), World.GetControlledProvinces_Internal(held).Count });
		Assert.Equal(2, World.CountOwnedProvinces(me));
		Assert.Equal(2f, me.Diplomacy.Aggressiveness);   // 2 wars (5 each), white peace -10, 1 province and 50% claimed +2

		Panel_Requests.Instance.GetShownRequests().Single(e => e.LinkedMessage.Sender == winner).Click();
		Frames();
		// The request text lists the conditions of the offer.
		Assert.Equal("They are offering us a diplomatic contract: Peace with the following conditions:\n20% of our resources.", Popup<PopupContractRequest>().Content.text);
		Popup<PopupContractRequest>().Accept_Click();
		// With the last war ended, no war is active at all.
		Assert.False(me.Diplomacy.HasActive<ContractWar>());
	}

	[Fact]
	public void J37_Requests_AcceptedDeclinedUnansweredAndAutoAccepted()
	{
		me = Play();
		Nation pact = N(1), alliance = N(2), unanswered = N(3), auto = N(4);
		// The auto-accept toggle for non-aggression pacts is set on N(4) before N(4) sends one.
		Select(auto).ToggleAutoAcceptNAP.isOn = true;
		CloseDiplomacy();
		pact.Diplomacy.Send(World.PrefabContractNonAggression, me);
		alliance.Diplomacy.Send(World.PrefabContractAlliance, me);
		unanswered.Diplomacy.Send(World.PrefabContractNonAggression, me);
		auto.Diplomacy.Send(World.PrefabContractNonAggression, me);
		NextRound();
		// auto's pact was accepted without a request, so only three requests show, in sending
		// order.
		Assert.Equal(new[] { "Non-Aggression Pact", "Alliance", "Non-Aggression Pact" }, Requests());
		Assert.True(me.Diplomacy.HasActive<ContractNonAggression>(me, auto));

		Panel_Requests.Instance.GetShownRequests()[0].Click();
		Frames();
		PopupContractRequest request = Popup<PopupContractRequest>();
		Assert.Equal("They are offering us a diplomatic contract: Non-Aggression Pact", request.Content.text);
		// Only the non-aggression request offers the auto-accept panel. The alliance request after
		// it does not.
		Assert.True(request.PanelAutoAccept.activeSelf);
		request.Accept_Click();
		Frames();
		// After the pact is accepted, the first request is the alliance, and it is declined.
		Panel_Requests.Instance.GetShownRequests()[0].Click();
		Frames();
		Assert.False(Popup<PopupContractRequest>().PanelAutoAccept.activeSelf);
		Popup<PopupContractRequest>().Decline_Click();
		Frames();
		// The unanswered pact stays listed until the round ends.
		Assert.Equal(new[] { "Non-Aggression Pact" }, Requests());
		NextRound();

		// The round clears the unanswered offer: it leaves the list and its sender's pending
		// offers, and no contract is made.
		Assert.Empty(Requests());
		Assert.True(me.Diplomacy.HasActive<ContractNonAggression>(me, pact));
		Assert.False(me.Diplomacy.HasActive<ContractAlliance>(me, alliance));
		Assert.False(me.Diplomacy.HasActive<ContractNonAggression>(me, unanswered));
		Assert.False(alliance.Diplomacy.HasSentOffer<ContractAlliance>(me));   // refused, no longer pending
		Assert.False(unanswered.Diplomacy.HasSentOffer<ContractNonAggression>(me));
	}

	[Fact]
	public void J38_ContractDetails_CancelWhereAllowed_OthersAreTold()
	{
		me = Play();
		Nation ally = N(1);
		Agree<ContractAlliance>(World.PrefabContractAlliance, ally, me);
		// We send one embargo and receive one. Both become active after the round.
		me.Diplomacy.Send(World.PrefabContractTradeEmbargo, N(2));
		N(3).Diplomacy.Send(World.PrefabContractTradeEmbargo, me);
		NextRound();

		Can_Game_UI_Code.Instance.Btn_Diplomacy_Click();
		Frames();
		PopupDiplomacy popup = Popup<PopupDiplomacy>();
		// Both embargoes show 9 rounds left after their first round.
		Assert.Equal(new[] { "Alliance", "Trade Embargo (9 rounds left)", "Trade Embargo (9 rounds left)" }, popup.ContractListEntries.Select(e => e.Title.text));
		GameObject cancel = Panel_Contract_Details.Instance.ButtonCancel.transform.parent.gameObject;
		popup.ContractListEntries[2].Click();   // theirs: only its sender can cancel it
		Assert.Equal("The nation cannot buy the sender's offers on the market.", Panel_Contract_Details.Instance.Description.text);
		Assert.False(cancel.activeSelf);
		// Our own embargo, sent by us, shows the cancel button.
		popup.ContractListEntries[1].Click();
		Assert.True(cancel.activeSelf);
		Panel_Contract_Details.Instance.Btn_Cancel_Click();
		Frames();
		Assert.Equal(new[] { "Alliance", "Trade Embargo (9 rounds left)" }, popup.ContractListEntries.Select(e => e.Title.text));
		Assert.False(me.Diplomacy.HasActive<ContractTradeEmbargo>(me, N(2)));
		// N(2) is told through a message marked as cancelled.
		Assert.Contains(N(2).Diplomacy.IncomingMessages, m => m.Canceled && m.RelatedContract is ContractTradeEmbargo);

		RelationController.Instance.SetRelation(me, ally, -10);   // the AI leaves an ally it dislikes
		CloseDiplomacy();
		NextRound();
		Assert.Contains("They canceled the following contract: Alliance", InfoTexts());
		Assert.False(me.Diplomacy.HasActive<ContractAlliance>());
	}

	[Fact]
	public void J39_ContractsEachRound_NotDeniableAccepted_DurationLockAndAggressivenessCountDown()
	{
		me = Play();
		Nation embargoed = N(2), warner = N(3);
		// The embargo and the gift to N(1) go through the UI, while warner's warning to us is sent
		// directly.
		PopupDiplomacy popup = Select(embargoed);
		Offer(popup.BtnContractTradeEmbargo_Click);
		popup = Select(N(1));
		Offer(popup.BtnContractGift_Click);
		CloseDiplomacy();
		warner.Diplomacy.Send(World.PrefabContractWarning, me);

		NextRound();
		ContractTradeEmbargo embargo = me.Diplomacy.GetActiveContracts<ContractTradeEmbargo>().Single();
		ContractWarning warning = me.Diplomacy.GetActiveContracts<ContractWarning>().Single();
		Assert.Equal(new[] { me, embargoed }, embargo.Members);
		Assert.Equal(new[] { warner, me }, warning.Members);
		// Both contracts have had one round counted off.
		Assert.Equal(new[] { 9, 9 }, new[] { embargo.Duration, warning.Duration });
		// Aggressiveness stands at 1 after this round and 0 after the next, counting down by one a
		// round.
		Assert.Equal(1f, me.Diplomacy.Aggressiveness);
		// The offer locks further actions towards embargoed: 4 rounds are left now and 3 after the
		// next round, as the text below shows.
		Assert.Equal(4, me.Diplomacy.GetLockDuration(embargoed));
		CloseInfos();
		NextRound();
		Assert.Equal(new[] { 8, 8 }, new[] { embargo.Duration, warning.Duration });
		Assert.Equal(0f, me.Diplomacy.Aggressiveness);
		Assert.DoesNotContain(World.GetAllContracts(), c => c is ContractGift && c.Initiator == me);   // a gift lasts one round
		Assert.Equal("You have to wait 3 rounds until you can do any further diplomatic action with this nation.", Select(embargoed).TxtWarningForLock.text);
	}

	[Fact]
	public void Rule_CanBeSent_War_NotToItselfNorUnderPactAllianceOrPendingWar()
	{
		me = Play();
		ContractWar war = World.PrefabContractWar.GetComponent<ContractWar>();
		Assert.True(war.CanBeSent(me, N(1)));
		Assert.False(war.CanBeSent(me, me));
		Agree<ContractNonAggression>(World.PrefabContractNonAggression, me, N(1));
		Agree<ContractAlliance>(World.PrefabContractAlliance, me, N(2));
		me.Diplomacy.Send(World.PrefabContractWar, N(3));
		// A pact, an alliance and a still pending war offer each block a war offer.
		Assert.Equal(new[] { false, false, false }, new[] { war.CanBeSent(me, N(1)), war.CanBeSent(me, N(2)), war.CanBeSent(me, N(3)) });
		// N(4), with none of these, can still be sent a war.
		Assert.True(war.CanBeSent(me, N(4)));
	}

	[Fact]
	public void Rule_CanBeSent_Alliance_OnlyBetweenNationsWithoutAlliance_InviteIntoOne()
	{
		me = Play();
		ContractAlliance alliance = World.PrefabContractAlliance.GetComponent<ContractAlliance>();
		Assert.True(alliance.CanBeSent(me, N(1)));
		// A nation outside any alliance has nothing to invite into, so it offers a new alliance
		// instead.
		Assert.False(alliance.CanBeInvite(me, N(1)));
		Agree<ContractAlliance>(World.PrefabContractAlliance, N(2), N(3));
		Agree<ContractWar>(World.PrefabContractWar, me, N(4));
		Agree<ContractWar>(World.PrefabContractWar, N(2), N(5));
		Assert.False(alliance.CanBeSent(me, N(2)));   // they have one
		Assert.False(alliance.CanBeSent(me, N(4)));   // at war
		Assert.False(alliance.CanBeSent(N(2), N(1)));   // a member invites instead
		Assert.True(alliance.CanBeInvite(N(2), N(1)));
		Assert.False(alliance.CanBeInvite(N(2), N(3)));   // already in
		Assert.False(alliance.CanBeInvite(N(2), N(5)));   // at war
		me.Diplomacy.Send(World.PrefabContractAlliance, N(1));
		Assert.False(alliance.CanBeSent(me, N(1)));   // pending
	}

	[Fact]
	public void Rule_CanBeSent_NonAggression_NotWithWarAllianceOrPact()
	{
		me = Play();
		ContractNonAggression pact = World.PrefabContractNonAggression.GetComponent<ContractNonAggression>();
		Assert.True(pact.CanBeSent(me, N(1)));
		Agree<ContractWar>(World.PrefabContractWar, me, N(1));
		Agree<ContractAlliance>(World.PrefabContractAlliance, me, N(2));
		Agree<ContractNonAggression>(World.PrefabContractNonAggression, me, N(3));
		me.Diplomacy.Send(World.PrefabContractNonAggression, N(4));
		// A war, an alliance, a pact and a pending pact each block a new pact.
		Assert.All(new[] { N(1), N(2), N(3), N(4) }, n => Assert.False(pact.CanBeSent(me, n)));
		Assert.True(pact.CanBeSent(me, N(5)));
	}

	[Fact]
	public void Rule_CanBeSent_Gift_NotAtWarNorTwiceAtOnce()
	{
		me = Play();
		ContractGift gift = World.PrefabContractGift.GetComponent<ContractGift>();
		Assert.True(gift.CanBeSent(me, N(1)));
		Agree<ContractWar>(World.PrefabContractWar, me, N(1));
		me.Diplomacy.Send(World.PrefabContractGift, N(2));
		// These are blocked by the war with N(1) and by the gift already on its way to N(2).
		Assert.False(gift.CanBeSent(me, N(1)));
		Assert.False(gift.CanBeSent(me, N(2)));
		Assert.True(gift.CanBeSent(me, N(3)));
	}

	[Fact]
	public void Rule_WarJoinsAllies_OnBothSides()
	{
		me = Play();
		Nation ally = N(1), enemy = N(3), enemyAlly = N(4);
		Agree<ContractAlliance>(World.PrefabContractAlliance, ally, me);
		Agree<ContractAlliance>(World.PrefabContractAlliance, enemy, enemyAlly);
		ally.Diplomacy.Send(World.PrefabContractWar, enemy);
		NextRound();
		// Each member of both alliances ends up at war with both members of the other.
		Assert.All(new[] { ally, me }, n => Assert.True(n.Diplomacy.HasActive<ContractWar>(n, enemy) && n.Diplomacy.HasActive<ContractWar>(n, enemyAlly)));
		Assert.Contains("Our whole alliance is now in a war against the nation shown above.", InfoTexts());
	}

	[Fact]
	public void Rule_ExpiredContract_IsCancelledForAllMembers()
	{
		me = Play();
		ContractNonAggression pact = Agree<ContractNonAggression>(World.PrefabContractNonAggression, N(1), me);
		// With 2 rounds left, the pact survives one round and ends in the second, for both
		// members.
		pact.Duration = 2;
		NextRound();
		Assert.True(me.Diplomacy.HasActive<ContractNonAggression>(me, N(1)));
		NextRound();
		Assert.False(me.Diplomacy.HasActive<ContractNonAggression>(me, N(1)));
		Assert.False(N(1).Diplomacy.HasActive<ContractNonAggression>());
		Frames();
		Assert.True(pact == null);   // destroyed by the round's clean-up
	}

	[Fact]
	public void Rule_Annexation_TakesEveryProvinceAndTheMoney_TheNationIsGone()
	{
		me = Play();
		Nation victor = N(4), victim = N(1);
		Province land = Land(victim);
		Agree<ContractWar>(World.PrefabContractWar, victor, victim);
		// victor controls the victim's land and then offers a peace with annexation.
		World.SetProvinceController(land, victor);
		ContractPeace annex = Object.Instantiate(World.PrefabContractPeace).GetComponent<ContractPeace>();
		annex.Annexation = true;
		victor.Diplomacy.Send(annex.gameObject, victim);
		Object.Destroy(annex.gameObject);
		NextRound();
		// The victim is gone from the nation list after the round.
		Assert.DoesNotContain(victim, World.Nations);
		Assert.False(World.PrefabContractGift.GetComponent<ContractGift>().CanBeSent(victor, victim));   // only to nations that still exist
		// The province goes to victor both as owner and as controller.
		Assert.Equal(new[] { victor, victor }, new[] { land.OwnedBy, land.ControlledBy });
		// The victim's money drops to 0.
		Assert.Equal(0f, victim.ResourceMoney.GetComponent<Resource>().Amount);
		Assert.False(victor.Diplomacy.HasActive<ContractWar>());
	}

	[Fact]
	public void Rule_Gift_HandsATenthOfEachResourceOver_AndRaisesTheRelation()
	{
		me = Play();
		Nation friend = N(1);
		friend.UpdateNationalResources();   // as each round does
		// These are snapshots of each tradable resource, in the same order the method lists them
		// afterwards.
		float[] mine = me.GetTradableResources_Internal().Select(r => r.Amount).ToArray();
		float[] theirs = friend.GetTradableResources_Internal().Select(r => r.Amount).ToArray();
		Agree<ContractGift>(World.PrefabContractGift, me, friend);
		// We keep 90% of each resource and the friend gains the other 10%. With 20 money we end at
		// 18 and they gain 2.
		Assert.Equal(mine.Select(a => a * 0.9f), me.GetTradableResources_Internal().Select(r => r.Amount));
		Assert.Equal(theirs.Zip(mine, (t, m) => t + m * 0.1f), friend.GetTradableResources_Internal().Select(r => r.Amount));
		// Afterwards, friend's relation to us reads 10.
		Assert.Equal(10f, RelationController.Instance.GetRelation(friend, me));
	}

	[Fact]
	public void Rule_Contracts_SurviveSaveAndLoad()
	{
		me = Play();
		Agree<ContractAlliance>(World.PrefabContractAlliance, N(1), me);
		Agree<ContractTradeEmbargo>(World.PrefabContractTradeEmbargo, N(2), me).Duration = 7;
		// Each contract is described by its name, duration, initiator UID and the UID of the
		// nation that can cancel it, or "-". It also lists each member with whether that member's
		// own contract list still holds it. Comparing this string before and after checks that
		// these links survive loading.
		System.Func<string> contracts = () => string.Join("; ", World.GetAllContracts().Select(c => c.ContractName + " " + c.Duration + " by " + c.Initiator.GetComponent<UIDContainer>().UID
			+ " cancel " + (c.CanBeCancelledBy == null ? "-" : c.CanBeCancelledBy.GetComponent<UIDContainer>().UID)
			+ " members " + string.Join(",", c.Members.Select(n => n.GetComponent<UIDContainer>().UID + ":" + n.Diplomacy.GetCurrentContracts_Internal().Contains(c)))));
		string saved = contracts();

		// Exit with Yes returns to the main menu. Continue then loads the saved game, and Settle
		// waits for it.
		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames(2);
		Popup<PopupMainmenu>().Continue_Click();
		Settle();
		Assert.Equal(saved, contracts());
		// After loading, the player's nation is found again through Player.
		Assert.True(Player.Instance.Controlling.Diplomacy.HasActive<ContractAlliance>());
	}
}
