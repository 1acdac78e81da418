// Stand-in for the game's TaleWorlds.CampaignSystem: only what the mod calls, written from its calls. The host
// (the example, the tests) builds the world, starts a Campaign and fires its events.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
  public class Campaign : GameType
  {
    internal readonly CampaignEvents events = new CampaignEvents();

    public Campaign()
    {
      Current = this;
    }

    public static Campaign Current { get; private set; }
    public GameMenuManager GameMenuManager { get; } = new GameMenuManager();
    public List<KingdomDecision> Decisions { get; } = new List<KingdomDecision>();

    public void RemoveDecision(KingdomDecision decision)
    {
      Decisions.Remove(decision);
    }
  }

  public class GameMenuManager
  {
    public List<object> MenuLocations { get; } = new List<object>();
  }

  public class CampaignEvent<T> where T : Delegate
  {
    private readonly List<T> listeners = new List<T>();

    public void AddNonSerializedListener(object owner, T action)
    {
      // The owner is dropped here, whereas the game keeps it so that all of an owner's listeners
      // can be cleared.
      listeners.Add(action);
    }

    public void Invoke(params object[] args)
    {
      foreach (T listener in listeners.ToArray())
      {
        listener.DynamicInvoke(args);
      }
      // The game's event has no such step: here the console answers queued by the listeners run
      // after all listeners have returned.
      InformationManager.Answer();
    }
  }

  // The events of the Campaign that is Current.
  public class CampaignEvents
  {
    private readonly CampaignEvent<Action<KingdomDecision, bool>> kingdomDecisionAdded = new CampaignEvent<Action<KingdomDecision, bool>>();
    private readonly CampaignEvent<Action<MobileParty, Settlement, Hero>> afterSettlementEntered = new CampaignEvent<Action<MobileParty, Settlement, Hero>>();
    private readonly CampaignEvent<Action<KingdomDecision, DecisionOutcome, bool>> kingdomDecisionConcluded = new CampaignEvent<Action<KingdomDecision, DecisionOutcome, bool>>();

    public static CampaignEvent<Action<KingdomDecision, bool>> KingdomDecisionAdded => Campaign.Current.events.kingdomDecisionAdded;
    public static CampaignEvent<Action<MobileParty, Settlement, Hero>> AfterSettlementEntered => Campaign.Current.events.afterSettlementEntered;
    public static CampaignEvent<Action<KingdomDecision, DecisionOutcome, bool>> KingdomDecisionConcluded => Campaign.Current.events.kingdomDecisionConcluded;
  }

  public interface IDataStore
  { }

  public abstract class CampaignBehaviorBase
  {
    public abstract void RegisterEvents();
    public abstract void SyncData(IDataStore dataStore);
  }

  public class CampaignGameStarter : IGameStarter
  {
    public void AddBehavior(CampaignBehaviorBase behavior)
    {
      behavior.RegisterEvents();
    }
  }

  public interface IFaction
  {
    Hero Leader { get; }
  }

  public class Hero
  {
    public Hero(string name)
    {
      Name = name;
      CharacterObject = new CharacterObject(this);
    }

    public static Hero MainHero { get; set; }
    public string Name { get; }
    public Clan Clan { get; internal set; }
    public CharacterObject CharacterObject { get; }
    public IFaction MapFaction => (IFaction)Clan?.Kingdom ?? Clan;
    public bool IsFactionLeader => MapFaction?.Leader == this;
  }

  public class CharacterObject
  {
    internal CharacterObject(Hero hero)
    {
      HeroObject = hero;
    }

    public Hero HeroObject { get; }
    public bool IsPlayerCharacter => HeroObject == Hero.MainHero;
  }

  public class Kingdom : IFaction
  {
    public Hero Leader { get; set; }
    public List<Clan> Clans { get; } = new List<Clan>();
  }

  public class Clan : IFaction
  {
    public Clan(string name, string culture, Hero leader, Kingdom kingdom)
    {
      Name = name;
      Culture = culture;
      Leader = leader;
      Kingdom = kingdom;
      leader.Clan = this;
      kingdom?.Clans.Add(this);
    }

    public MBGUID Id { get; } = MBGUID.Next();
    public string Name { get; }
    public string Culture { get; }
    public Hero Leader { get; }
    public Kingdom Kingdom { get; }
    public Banner Banner { get; } = new Banner();
    public List<Settlement> Settlements { get; } = new List<Settlement>();
    public float Influence { get; set; }
  }

  public class Settlement
  {
    public Settlement(string name, bool isTown, Clan owner)
    {
      Name = name;
      IsTown = isTown;
      OwnerClan = owner;
      owner.Settlements.Add(this);
    }

    public MBGUID Id { get; } = MBGUID.Next();
    public string Name { get; }
    public bool IsTown { get; }
    public bool IsCastle => !IsTown;
    public Clan OwnerClan { get; internal set; }
    public MobileParty LastAttackerParty { get; set; }
  }

  public class MobileParty
  {
    public MobileParty(Hero leader)
    {
      Leader = leader.CharacterObject;
    }

    public CharacterObject Leader { get; }
  }
}

namespace TaleWorlds.CampaignSystem.Election
{
  public abstract class KingdomDecision
  {
    protected KingdomDecision(Kingdom kingdom)
    {
      Kingdom = kingdom;
    }

    public Kingdom Kingdom { get; }
  }

  public class SettlementClaimantDecision : KingdomDecision
  {
    public SettlementClaimantDecision(Kingdom kingdom, Settlement settlement, float remainingHours) : base(kingdom)
    {
      Settlement = settlement;
      RemainingHours = remainingHours;
    }

    public Settlement Settlement { get; }
    public float RemainingHours { get; }
  }

  public class DecisionOutcome
  { }
}

namespace TaleWorlds.CampaignSystem.Barterables
{
  public class FiefBarterable
  {
    private readonly Settlement settlement;
    private readonly Hero otherHero;

    public FiefBarterable(Settlement settlement, Hero originalOwner, Hero otherHero)
    {
      this.settlement = settlement;
      this.otherHero = otherHero;
    }

    // Gives the settlement to otherHero's clan.
    public void Apply()
    {
      // The game passes the change of owner to its settlement-ownership action, which raises its
      // own events; this stub only moves the settlement between the two clans' lists and ignores
      // originalOwner.
      settlement.OwnerClan.Settlements.Remove(settlement);
      settlement.OwnerClan = otherHero.Clan;
      otherHero.Clan.Settlements.Add(settlement);
    }
  }
}
