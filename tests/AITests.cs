/*
 * Plays short games against the AI nations and checks what they do on their own: placing and
 * moving corps, setting industry and research, declaring war, offering peace, answering and
 * sending offers, and trading on the market. Most tests start with Play and then drive whole
 * rounds through Until, which watches while the AI acts. Others call one AI part, such as
 * AIProduction, AIDiplomacy or AIMain, directly on one nation after changing its state. Warscore,
 * local aims and neighbour lists are checked against values the test works out itself from
 * province ownership and control.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AITests : Game
{
	static WorldController World { get { return WorldController.Instance; } }

	/// <summary>
	/// A nation counts as AI-run exactly when the player is not controlling it.
	/// </summary>
	static bool IsAI(Nation n) { return n != Player.Instance.Controlling; }

	/// <summary>
	/// Rounds, at most max, until the condition holds right after a round; between rounds the player only watches
	/// (closes the popups, declines offers).
	/// </summary>
	static bool Until(int max, System.Func<bool> condition)
	{
		for (int i = 0; i < max; i++)
		{
			// The condition is checked before any popup is closed, so a test can still read the
			// popup that this round opened.
			NextRound();
			if (condition()) return true;
			while (Can_Popups_Code.Instance.ActivePopups.Count > 0)
			{
				// The newest popup is handled first, and offers are declined so the player agrees
				// to nothing. One frame passes after each close before the count is read again.
				PopupGeneral p = Can_Popups_Code.Instance.ActivePopups.Last();
				if (p is PopupContractRequest) ((PopupContractRequest)p).Decline_Click(); else p.Close();
				Frames();
			}
		}
		return false;
	}

	/// <summary>An unanswered offer of the given contract from sender to the player.</summary>
	static DiplomaticMessage Offer<T>(Nation sender)
	{
		// AlreadyProcessed leaves out offers that were already answered. FirstOrDefault gives null
		// while none is waiting, which the tests poll for.
		return Player.Instance.Controlling.Diplomacy.IncomingMessages.FirstOrDefault(m => m.Sender == sender && m.IsOffer && m.RelatedContract is T && !m.AlreadyProcessed);
	}

	[Fact]
	public void J45_AINationsPlaceAndMoveCorps_SetTheirIndustry_Research()
	{
		Play(10, 0.06f);
		// This baseline is the total technology level over all AI nations, compared again after
		// the rounds to show that research went on.
		int levels = World.Nations.Where(IsAI).Sum(n => n.Research.Technologies.Sum(t => t.GetComponent<Technology>().Level));
		Dictionary<Corps, Province> places = new Dictionary<Corps, Province>();
		Assert.True(Until(20, () =>
		{
			// Each round is compared with the previous round's snapshot. On the first call the
			// dictionary is empty, so the first round never counts as a move. Entries whose corps
			// now compares equal to null are skipped.
			bool moved = places.Any(p => p.Key != null && p.Key.GetPlace() != p.Value);
			// The snapshot is refreshed after the check, so the next round compares against this
			// round's places.
			places = World.CorpsList.ToDictionary(c => c, c => c.GetPlace());
			return moved;
		}), "no AI corps moved");
		Assert.NotEmpty(World.CorpsList);
		// The player builds nothing here, so every corps on the map has to be AI-owned.
		Assert.All(World.CorpsList, c => Assert.True(IsAI(c.OwnedBy)));
		Assert.Contains(World.Nations.Where(IsAI), n => n.Industry.SliderCivilEco > 0);
		Assert.True(World.Nations.Where(IsAI).Sum(n => n.Research.Technologies.Sum(t => t.GetComponent<Technology>().Level)) > levels);
	}

	[Fact]
	public void J45_AINationDeclaresWarOnUs_ItsPeaceOfferEndsTheWar()
	{
		Nation player = Play(10, 0.06f);
		Assert.True(Until(40, () => Popup<PopupInfo>() != null && Texts(Popup<PopupInfo>()).Contains("The nation above has declared war on us!")), "no war on us");
		// Single fails unless the player is in exactly one war. The war's initiator is the nation
		// that declared it.
		Nation enemy = player.Diplomacy.GetActiveContracts<ContractWar>().Single().Initiator;
		Assert.True(IsAI(enemy));
		Assert.True(Until(30, () => Offer<ContractPeace>(enemy) != null), "no peace offer");
		// If the offer popup is not open yet, the request entry linked to that very message is
		// clicked to open it.
		if (Popup<PopupContractRequest>() == null)
			Panel_Requests.Instance.GetShownRequests().Single(e => e.LinkedMessage == Offer<ContractPeace>(enemy)).Click();
		Popup<PopupContractRequest>().Accept_Click();
		Assert.False(player.Diplomacy.HasActive<ContractWar>(player, enemy));
		Assert.True(player.Diplomacy.HasActive<ContractPeace>(player, enemy));
	}

	[Fact]
	public void J45_AINationLosingAWar_KeepsOnePeaceOfferForUs_NoneLeftOver()
	{
		Nation player = Play(10, 0.06f);
		Nation ai = player.GetComponent<AIMain>().LandNeighbours.First();
		ai.Diplomacy.Send(World.PrefabContractWar, player);
		NextRound(); // the war starts
		// The player now controls one of the AI's provinces, so the AI stands behind in this war.
		World.SetProvinceController(World.GetOwnedProvinces_Internal(ai).First(), player); // a white peace each round
		// Three AI diplomacy steps run without the player answering. The assertion then expects a
		// single ContractPeace under the AI, so repeated offers must not pile up.
		for (int i = 0; i < 3; i++)
			ai.GetComponent<AIDiplomacy>().DoNextRound();
		Frames();
		Assert.Single(ai.GetComponentsInChildren<ContractPeace>());
	}

	[Fact]
	public void J45_PeacePopupShowsOurWarScore_NegativeWhileTheAIHoldsOurLand()
	{
		Nation player = Play(10, 0.06f);
		int owned = World.CountOwnedProvinces(player);
		// Up to 60 rounds are played until the player controls fewer provinces than it owned at
		// the start.
		Assert.True(Until(60, () => World.GetControlledProvinces_Internal(player).Count < owned), "the AI took none of our land");
		Nation enemy = player.Diplomacy.GetActiveContracts<ContractWar>().Single().Initiator;
		// Only provinces the player still owns but the enemy controls count as taken.
		int taken = World.GetOwnedProvinces_Internal(player).Count(p => p.ControlledBy == enemy);
		CloseInfos();
		Can_Game_UI_Code.Instance.Btn_Diplomacy_Click(enemy);
		Frames();
		Popup<PopupDiplomacy>().BtnContractPeace_Click();
		Frames();
		// Integer division truncates toward zero. With 1 province taken of 3 owned, -100 * 1 / 3
		// gives -33, shown as "Our war score: -33%".
		Assert.Equal("Our war score: " + (-100 * taken / owned) + "%", Popup<PopupPeace>().WarscoreTxt.text);
	}

	[Fact]
	public void J45_AINationsAnswerOurOffer_AndSendUsTheirs()
	{
		Nation player = Play(10, 0.06f);
		Nation neighbour = player.GetComponent<AIMain>().LandNeighbours.First();
		Can_Game_UI_Code.Instance.Btn_Diplomacy_Click(neighbour);
		Frames();
		Popup<PopupDiplomacy>().BtnContractNonAggression_Click();
		// Yes confirms the non-aggression offer, and the diplomacy screen is closed before the
		// rounds start.
		Popup<PopupYesNo>().Btn_Yes_Click();
		Popup<PopupDiplomacy>().Close_Click();
		Frames();
		string[] answers = { "They have accepted our diplomatic offer:\nNon-Aggression Pact", "They refused our diplomatic offer:\nNon-Aggression Pact" };
		// Either answer passes, but it has to arrive within two rounds.
		Assert.True(Until(2, () => Popup<PopupInfo>() != null && answers.Intersect(Texts(Popup<PopupInfo>())).Any()), "no answer");
		// A shown request whose message was sent by an AI nation proves that the AI sends offers
		// of its own.
		Assert.True(Until(20, () => Panel_Requests.Instance.GetShownRequests().Any(e => e.LinkedMessage != null && IsAI(e.LinkedMessage.Sender))), "no offer to us");
	}

	[Fact]
	public void J45_AINationsTrade_TheyOfferOnTheMarketAndBuyOurOffer()
	{
		Play(10, 0.06f);
		Can_Game_UI_Code.Instance.Btn_Trade_Click();
		Frames();
		Popup<PopupMarket>().Btn_CreateOffer_Click();
		Frames();
		PopupOfferCreate create = Popup<PopupOfferCreate>(); // metal for money, unless chosen otherwise
		// The Material price toggle sets what we ask in return, and two units are put up for sale.
		create.TogglesPriceList.Single(t => Texts(t)[0] == "Material").isOn = true;
		create.InputAmountToSell.text = "2";
		create.Create_Click();
		Popup<PopupMarket>().Close_Click();
		Frames();
		MarketOffer ours = MarketController.Instance.Offers.Single();
		// ours is captured before the rounds. The check passes once it compares equal to null,
		// which for a Unity object means it was destroyed; the test takes this as bought.
		Assert.True(Until(5, () => ours == null), "nobody bought our offer");
		// Apart from buying, at least one AI nation must have an offer of its own on the market.
		Assert.Contains(MarketController.Instance.Offers, o => IsAI(o.Seller));
	}

	[Fact]
	public void AIProduction_QueuesDivisionsUntilTheMoneyIsSpent()
	{
		Play(10, 0.06f);
		Nation ai = World.Nations.First(IsAI);
		// Every resource in the AI's provinces is raised to 1000, so money alone limits how many
		// divisions get queued.
		foreach (Province p in World.GetControlledProvinces_Internal(ai))
			foreach (Resource r in p.AllResources)
				r.Amount = 1000;
		ai.ResourceMoney.GetComponent<Resource>().Amount = 20; // 4 infantry divisions
		// The infantry preference is forced so that the queued divisions, and so their count, are
		// predictable.
		ai.GetComponent<AIMain>().Char_ArmyType_Infanterist = true;
		ai.GetComponent<AIProduction>().DoNextRound();
		// Only queued items with a Division component count, so any other build in the queue is
		// ignored.
		Assert.Equal(4, ai.Production.CurrentlyBuilding.Count(g => g.GetComponent<Division>() != null));
	}

	[Fact]
	public void NonAggressionPact_OfferedByTheStrongerAlliance_IsAccepted()
	{
		Nation player = Play(10, 0.06f);
		Nation ai = player.GetComponent<AIMain>().LandNeighbours.First();
		// The AI's global aims are removed so they cannot sway its answer. The corps placed for
		// the player is then what tips the strength comparison.
		foreach (GlobalAim aim in ai.GetComponents<GlobalAim>())
			Object.DestroyImmediate(aim);
		RelationController.Instance.SetRelation(player, ai, 0f);
		MilitaryController.Instance.PlaceNewCorps(Object.Instantiate(player.Production.BuildableDivisions[0]).GetComponent<Division>(), Land(player));
		player.Diplomacy.Send(World.PrefabContractNonAggression, ai);
		// Pending offers are answered right away instead of waiting for a round.
		ai.GetComponent<AIDiplomacy>().CheckIncomingContracts();
		Assert.True(player.Diplomacy.HasActive<ContractNonAggression>(player, ai));
	}

	[Fact]
	public void GetWarpoints_OurShareOfTheirLandLessTheirShareOfOurs_FromMinus100To100()
	{
		Nation us = Play(10, 0.06f);
		Nation them = us.GetComponent<AIMain>().LandNeighbours.First();
		AIMain our = us.GetComponent<AIMain>(), their = them.GetComponent<AIMain>();
		List<Province> ours = World.GetOwnedProvinces_Internal(us).ToList(), theirs = World.GetOwnedProvinces_Internal(them).ToList();
		// With no province changing hands, both sides score 0.
		Assert.Equal(new[] { 0, 0 }, new[] { our.GetWarpoints(them), their.GetWarpoints(us) });
		World.SetProvinceController(theirs[0], us);
		// With one of their provinces under our control and 3 provinces on their side, 100 / 3
		// gives 33 for us and -33 for them in integer division.
		Assert.Equal(new[] { 100 / theirs.Count, -100 / theirs.Count }, new[] { our.GetWarpoints(them), their.GetWarpoints(us) });
		World.SetProvinceController(ours[0], them);
		// Both shares count. With 3 of theirs and 2 of ours, (1/3 - 1/2) * 100 is about -16.7, and
		// the cast gives -16.
		Assert.Equal((int)((1f / theirs.Count - 1f / ours.Count) * 100), our.GetWarpoints(them));
		foreach (Province p in theirs)
			World.SetProvinceController(p, us);
		// Once all their land is held, the score reaches its bounds: 100 for us and -100 for them.
		Assert.Equal(new[] { 100, -100 }, new[] { our.GetWarpoints(them), their.GetWarpoints(us) });
	}

	[Fact]
	public void LocalAims_AtMostTheMaximumTowardsNeighbours_ObsoleteOnesRemoved()
	{
		Play(10, 0.15f);
		// The AI with the most land neighbours gives the aims the most targets to pick from.
		Nation ai = World.Nations.Where(IsAI).OrderByDescending(n => n.GetComponent<AIMain>().LandNeighbours.Count).First();
		foreach (AIAbstract part in ai.GetComponents<AIAbstract>())
			part.enabled = part is AIMain; // only the aims
		AIMain main = ai.GetComponent<AIMain>();
		main.DoNextRound();
		// The first aim made in the first round is kept so its duration can be watched counting
		// down.
		LocalAim old = ai.GetComponents<LocalAim>()[0];
		for (int i = 0; i < 3; i++)
		{
			LocalAim[] aims = ai.GetComponents<LocalAim>();
			// After each round there is at least one aim and at most the setting's maximum.
			Assert.InRange(aims.Length, 1, WorldSettings.Instance.AI_MaxLocalAims);
			Assert.All(aims, a => Assert.Contains(a.TargetNation, main.GetNeighbours_Internal()));
			main.DoNextRound();
		}
		Assert.Equal(17, old.Duration); // 20 rounds, counted down each round
		// With one round left, the next round removes the aim. The reference then compares equal
		// to null, as a destroyed component does.
		old.Duration = 1;
		main.DoNextRound();
		Assert.True(old == null);
	}

	[Fact]
	public void Neighbours_OwnersOfAdjacentLand_PlusOwnersOfBeachesAtOurOceans_NeverItself_UpdatedWhenLandChangesHands()
	{
		Nation us = Play(10, 0.06f);
		AIMain main = us.GetComponent<AIMain>();
		// The expected land neighbours are the owners of provinces bordering ours, leaving out
		// unowned land and ourselves.
		HashSet<Nation> land = new HashSet<Nation>(World.GetOwnedProvinces_Internal(us).SelectMany(p => p.Neighbours)
			.Select(n => n.OwnedBy).Where(n => n != null && n != us));
		// These are the oceans touched by our beach provinces. A nation is a sea neighbour if any
		// of its beaches touches one of them.
		HashSet<Ocean> oceans = new HashSet<Ocean>(World.GetOwnedProvinces_Internal(us).Where(p => p.IsBeach()).SelectMany(p => p.ConnectedOceans));
		HashSet<Nation> sea = new HashSet<Nation>(World.Nations.Where(n => n != us && World.GetOwnedProvinces_Internal(n).Any(p => p.IsBeach() && p.ConnectedOceans.Overlaps(oceans))));
		Assert.Equal(land, main.LandNeighbours);
		// GetNeighbours_Internal must equal the union of land and sea neighbours. Both are
		// compared as sets, so order and duplicates do not matter.
		Assert.Equal(new HashSet<Nation>(land.Union(sea)), new HashSet<Nation>(main.GetNeighbours_Internal()));

		// A nation that is not yet a land neighbour is given a province bordering ours.
		// LandNeighbours must pick up the change without a round being played.
		Nation far = World.Nations.First(n => n != us && !land.Contains(n));
		Province border = World.GetOwnedProvinces_Internal(land.First()).First(p => p.Neighbours.Any(n => n.OwnedBy == us));
		World.SetProvinceOwner(border, far);
		Assert.Contains(far, main.LandNeighbours);
	}
}
