/*
 * Intercepts settlement claimant votes in the player's kingdom for fiefs that the player's hero
 * last attacked, and lets the player settle them outside the vote. OnDecision records each such
 * decision in activeDecisions by settlement id and opens a dialog at once. OnAfterEnterSettlement
 * reopens it when the player's party enters a settlement that still has a recorded decision, and
 * OnConclusion drops the entry when the vote ends. Faction leaders get a list of clans to grant
 * the fief to, and other players can pay influence to keep it. The currentSettlement field carries
 * the decision from the event to the dialog callbacks, which end by clearing it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Barterables;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;

namespace KeepOwnFief
{
  internal class FiefHandler
  {
    /// <summary>
    /// Influence the player's clan pays in KeepOwn to take the fief; it is also shown in the keep
    /// dialog's text.
    /// </summary>
    private float influenceCost;

    /// <summary>
    /// Decision the open dialog acts on: set by OnDecision or OnAfterEnterSettlement, read by the
    /// dialog callbacks and reset to null by Clear. ShowKeepOption, Postpone and Grant's success
    /// path dereference it, so it must be non-null when they run.
    /// </summary>
    private SettlementClaimantDecision currentSettlement;
    /// <summary>
    /// Pending claimant decisions keyed by settlement id, one per settlement; entries leave when
    /// the vote concludes or Grant succeeds, but not on Postpone.
    /// </summary>
    private Dictionary<MBGUID, SettlementClaimantDecision> activeDecisions = new Dictionary<MBGUID, SettlementClaimantDecision>();

    public FiefHandler()
    {
      // A missing or non-numeric setting falls back to 500; GetSetting returns an empty string for
      // unknown keys, and the value is read only once, here.
      if (!float.TryParse(Helpers.GetSetting("influence"), out influenceCost))
      {
        influenceCost = 500f;
      }
    }

    public void OnAfterEnterSettlement(MobileParty party, Settlement settlement, Hero hero)
    {
      try
      {
        // Only the player's own party entering a settlement is handled.
        if (party == null || settlement == null || party.Leader == null || !party.Leader.IsPlayerCharacter)
        {
          return;
        }

        Helpers.Log($"KeepOwnFiefBehaviour.OnAfterEnterSettlement({settlement.Name}).");
        // TryGetValue assigns its out argument even on a miss, so entering a settlement with no
        // recorded decision sets currentSettlement to null.
        if (activeDecisions.TryGetValue(settlement.Id, out currentSettlement))
        {
          Helpers.Log($"KeepOwnFiefBehaviour.OnAfterEnterSettlement() has activeDecisions.");
          KeepOwnFief.ShowMessage($"{currentSettlement.Settlement.Name} has {currentSettlement.RemainingHours} hours before a vote is called.");
          // Same split as in OnDecision: leaders choose a recipient clan, and others are offered
          // the paid keep.
          if (Hero.MainHero != null && Hero.MainHero.IsFactionLeader)
          {
            ShowLordList();
          }
          else
          {
            ShowKeepOption();
          }
        }
      }
      catch (Exception ex)
      {
        Helpers.Log(ex.ToString());
      }
    }

    public void OnDecision(KingdomDecision decision, bool arg2)
    {
      try
      {
        if (decision is SettlementClaimantDecision)
        {
          Helpers.Log($"KeepOwnFiefBehaviour.OnDecision().");
          SettlementClaimantDecision sett = decision as SettlementClaimantDecision;
          // The fief counts as the player's when the decision belongs to the hero's kingdom and
          // the settlement's last attacking party is led by a hero whose name text equals the main
          // hero's; names are compared, not hero objects.
          if (sett.Settlement.LastAttackerParty != null && Hero.MainHero != null && Hero.MainHero.MapFaction is Kingdom
          && sett.Kingdom == Hero.MainHero.MapFaction && sett.Settlement.LastAttackerParty.Leader.HeroObject != null
          && sett.Settlement.LastAttackerParty.Leader.HeroObject.Name.ToString() == Hero.MainHero.Name.ToString())
          {
            currentSettlement = sett;
            Helpers.Log($"KeepOwnFiefBehaviour.OnDecision({currentSettlement.Settlement.Name}).");
            // Add throws if the settlement already has an entry; the catch below then logs it and
            // no dialog opens.
            activeDecisions.Add(sett.Settlement.Id, sett);
            if (Hero.MainHero.IsFactionLeader)
            {
              ShowLordList();
            }
            else
            {
              ShowKeepOption();
            }
          }
        }
      }
      catch (Exception ex)
      {
        Helpers.Log(ex.ToString());
      }
    }

    public void OnConclusion(KingdomDecision decision, DecisionOutcome outcome, bool force)
    {
      try
      {
        if (decision is SettlementClaimantDecision)
        {
          Helpers.Log($"KeepOwnFiefBehaviour.OnConclusion().");
          SettlementClaimantDecision sett = decision as SettlementClaimantDecision;
          // Removing the entry here covers votes that end normally, so a later entry into the
          // settlement no longer reopens the dialog.
          if (activeDecisions.ContainsKey(sett.Settlement.Id))
          {
            Helpers.Log($"KeepOwnFiefBehaviour.OnConclusion({sett.Settlement.Name}) - Concluded.");
            activeDecisions.Remove(sett.Settlement.Id);
          }
        }
      }
      catch (Exception ex)
      {
        Helpers.Log(ex.ToString());
      }
    }
    
    private void ShowLordList()
    {
      // Null means no decision is pending, for example after Clear, so there is nothing to offer.
      if (currentSettlement == null)
      {
        return;
      }
      
      List<InquiryElement> list = new List<InquiryElement>();
      try
      {
        Helpers.Log($"KeepOwnFiefBehaviour.ShowLordList().");
        if (Hero.MainHero.Clan != null && Hero.MainHero.Clan.Kingdom != null && Hero.MainHero.Clan.Kingdom.Clans != null)
        {
          ClansList clanMain = new ClansList();
          List<ClansList> clanOthers = new List<ClansList>();
          // The player's clan is found by its leader's name and kept apart so that it heads the
          // list; every other clan goes into clanOthers.
          foreach (var c in Hero.MainHero.Clan.Kingdom.Clans.ToList())
          {
            if (Hero.MainHero != null && c.Leader.Name.ToString() == Hero.MainHero.Name.ToString())
            {
              clanMain = new ClansList { 
                clan = c, 
                towns = c.Settlements.Where(s => s.IsTown).Count(), 
                castles = c.Settlements.Where(s => s.IsCastle).Count(), 
                message = c.Culture.ToString() + "  " + c.Leader.Name.ToString() 
              };
            }
            else
            {
              clanOthers.Add(new ClansList { 
                clan = c, 
                towns = c.Settlements.Where(s => s.IsTown).Count(), 
                castles = c.Settlements.Where(s => s.IsCastle).Count(), 
                message = c.Culture.ToString() + "  " + c.Leader.Name.ToString() 
              });                
            }
          }

          // clan stays null in the default struct when no leader's name matched, and then no
          // player row is added.
          if(clanMain.clan != null)
          {
            list.Add(new InquiryElement(
                clanMain.clan.Id, 
                clanMain.message + " - " + clanMain.towns + " / " + clanMain.castles, 
                new ImageIdentifier(clanMain.clan.Banner), 
                true, 
                null));
          }

          if (clanOthers.Count > 0)
          {
            // Sorted by towns, then castles, both descending: clans with (towns, castles) of
            // (2,1), (2,3) and (3,0) appear as (3,0), (2,3), (2,1). Each row reads culture, two
            // spaces, leader name, then " - towns / castles".
            foreach (var clan in clanOthers.OrderByDescending(clan => clan.towns).ThenByDescending(clan => clan.castles))
            {
              list.Add(new InquiryElement(clan.clan.Id, clan.message + " - " + clan.towns + " / " + clan.castles, new ImageIdentifier(clan.clan.Banner), true, null));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A failure partway through keeps whatever rows were already added, and those are still
        // shown below.
        Helpers.Log(ex.ToString());
      }
 
      // An empty list, as when the hero's clan has no kingdom, falls through to the paid keep
      // dialog.
      if (list.Count > 0)
      {
        MultiSelectionInquiryData data = new MultiSelectionInquiryData(
          "New Fief Captured",
          "Grant " + currentSettlement.Settlement.Name + " to...\n \nBanner            Culture            Name        -        Towns / Castles",
          list,
          true,
          true,
          "Grant",
          "Vote",
          (List<InquiryElement> grant) => 
          {
            // Only the first selected element counts. Its Identifier is the clan Id set above and
            // is used to find the clan in the kingdom again. With nothing selected the id is null,
            // no clan matches and nothing is granted.
            MBGUID? id = (MBGUID?)grant.FirstOrDefault()?.Identifier;
            Clan clan = Hero.MainHero.Clan.Kingdom.Clans.Where(c => c.Id == id).FirstOrDefault();
            if (clan != null)
            {
              Grant(clan);
            }
          },
          (List<InquiryElement> reject) => 
          {
            // Vote leaves the decision to the kingdom and keeps its activeDecisions entry.
            Postpone();
          },
          ""
          );

        InformationManager.ShowMultiSelectionInquiry(data, false);
        return;
      }

      Helpers.Log($"KeepOwnFiefBehaviour.ShowLordList() - empty !");
      ShowKeepOption();
    }
    
    private void ShowKeepOption()
    {
      Helpers.Log($"KeepOwnFiefBehaviour.ShowKeepOption()");
      // Keep calls KeepOwn and Vote calls Postpone.
      InquiryData data = new InquiryData(
        "New Fief Captured",
        "It will cost " + influenceCost + " to keep " + currentSettlement.Settlement.Name,
        true,
        true,
        "Keep",
        "Vote",
        new Action(KeepOwn),
        new Action(Postpone),
        ""
        );
      InformationManager.ShowInquiry(data, false);
    }
    
    private void KeepOwn()
    {
      if (Hero.MainHero.Clan != null)
      {
        Helpers.Log($"KeepOwnFiefBehaviour.KeepOwn()");
        // Example with a cost of 500: a clan with 499 influence is postponed, and one with 600
        // gets the fief and keeps 100.
        if (Hero.MainHero.Clan.Influence < influenceCost)
        {
          Helpers.Log($"KeepOwnFiefBehaviour.KeepOwn() - Not Enough Influence to KeepOwnFief.");
          KeepOwnFief.ShowMessage("Not Enough Influence to KeepOwnFief.");
          Postpone();
          return;
        }

        // Influence is taken only if Grant reports success, so a failed transfer costs nothing.
        if (Grant(Hero.MainHero.Clan))
        {
          Hero.MainHero.Clan.Influence = Hero.MainHero.Clan.Influence - influenceCost;
        }
      }
    }
    
    /// <summary>
    /// Transfers currentSettlement's settlement to the clan's leader through a FiefBarterable from
    /// the faction leader, withdraws the campaign decision and its activeDecisions entry, and
    /// returns true on success. Clear runs after both success and failure, but a null clan returns
    /// before reaching it.
    /// </summary>
    private bool Grant(Clan clan)
    {
      bool ret = false;
      if (clan == null)
      {
        return ret;
      }
      
      try
      {
        Helpers.Log($"KeepOwnFiefBehaviour.Grant()");
        // Without a faction leader there is no giver for the barterable, so nothing is transferred
        // and false is returned.
        if (Hero.MainHero.MapFaction.Leader == null)
        {
          Helpers.Log($"FiefHandler.Grant() - MapFaction.Leader is NULL");
        }
        else
        {
          new FiefBarterable(currentSettlement.Settlement, Hero.MainHero.MapFaction.Leader, clan.Leader).Apply();
          // The decision is withdrawn from the campaign once the fief has changed hands.
          Campaign.Current.RemoveDecision(currentSettlement);
          if (activeDecisions.ContainsKey(currentSettlement.Settlement.Id))
          {
            activeDecisions.Remove(currentSettlement.Settlement.Id);
          }

          KeepOwnFief.ShowMessage($"{currentSettlement.Settlement.Name} was given to {clan.Name}");
          Helpers.Log($"KeepOwnFiefBehaviour.Grant({currentSettlement.Settlement.Name}) - Completed.");
          ret = true;
        }
      }
      catch (Exception ex)
      {
        Helpers.Log("KeepOwnFief: Grant Failed.\n" + ex.ToString());
      }
      Clear();
      return ret;
    }
    
    /// <summary>
    /// Leaves the decision pending: its activeDecisions entry stays, so entering that settlement
    /// again reopens the dialog.
    /// </summary>
    private void Postpone()
    {
      Helpers.Log($"KeepOwnFiefBehaviour.Postpone({currentSettlement.Settlement.Name}).");
      Clear();
    }
    
    /// <summary>
    /// Ends a dialog round by emptying the game menu manager's MenuLocations and forgetting
    /// currentSettlement.
    /// </summary>
    private void Clear()
    {
      Campaign.Current.GameMenuManager.MenuLocations.Clear();
      currentSettlement = null;
    }

  }
}
