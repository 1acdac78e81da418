// Does the game's part, over the stand-in in stubs/: loads the mod as Bannerlord does, through SubModule.xml,
// and plays one captured fief. Usage: dotnet run --project example -- vassal|ruler <influence>
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

public class Host
{
  /// <summary>
  /// Field initializers run in declaration order before the constructor body, so LoadMod has
  /// already loaded the mod and run its two module hooks before any clan or settlement exists; the
  /// Campaign created next makes itself Campaign.Current in the stub.
  /// </summary>
  public readonly MBSubModuleBase Mod = LoadMod();
  public readonly Campaign Campaign = new Campaign();
  public readonly Kingdom Kingdom = new Kingdom();
  public readonly Clan Player, Second, Third, Enemy;
  public readonly Settlement Fief;
  public readonly MobileParty Party;
  public SettlementClaimantDecision Decision;

  public static void Main(string[] args)
  {
    // The first argument "ruler" makes the player's leader the kingdom's leader, and a second
    // argument sets the player's influence, otherwise 0; for example "ruler 600" plays the ruler
    // with 600 influence.
    var host = new Host(args.FirstOrDefault() == "ruler", args.Length > 1 ? float.Parse(args[1]) : 0);
    host.StartGame(host.Campaign);
    host.Capture(host.Party, host.Kingdom);
    host.Enter(host.Party);
    // The decision is still listed only if the answers given during the capture left the vote
    // open; it is then concluded and the party enters the fief once more after the vote has
    // closed.
    if (host.Campaign.Decisions.Contains(host.Decision))
    {
      host.Conclude();
      host.Enter(host.Party);
    }
    Console.WriteLine($"{host.Fief.Name} is owned by {host.Fief.OwnerClan.Name}; {host.Player.Name} has {host.Player.Influence} influence.");
  }

  // Reads SubModule.xml beside the mod's DLL, creates the class it names and loads it, as the game does.
  public static MBSubModuleBase LoadMod()
  {
    // Takes the first SubModule element at any depth; its DLLName and SubModuleClassType children
    // must each carry a value attribute.
    var subModule = XElement.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
    var dll = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
    var mod = (MBSubModuleBase)Activator.CreateInstance(dll.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value));
    // These hooks are protected internal, and this assembly may call them because the stub grants
    // InternalsVisibleTo to KeepOwnFief.Example; they run in this order, as at game load.
    mod.OnSubModuleLoad();
    mod.OnBeforeInitialModuleScreenSetAsRoot();
    return mod;
  }

  public Host(bool ruler, float influence)
  {
    Player = new Clan("Clan Aldric", "Vale", new Hero("Aldric"), Kingdom) { Influence = influence };
    Second = new Clan("Clan Berin", "Vale", new Hero("Berin"), Kingdom);
    Third = new Clan("Clan Cedra", "Coast", new Hero("Cedra"), Kingdom);
    Enemy = new Clan("Clan Dorn", "Steppe", new Hero("Dorn"), null);
    // Each settlement adds itself to its owner's list, giving Aldric 1 castle, Berin 1 town and 2
    // castles, Cedra 2 towns, and the enemy the town Dunmere.
    new Settlement("Ashford", false, Player);
    new Settlement("Brightwater", true, Second);
    new Settlement("Bramble Keep", false, Second);
    new Settlement("Birchholm", false, Second);
    new Settlement("Coldharbor", true, Third);
    new Settlement("Cliffport", true, Third);
    Fief = new Settlement("Dunmere", true, Enemy);
    // MainHero must be the player's leader so that the player's party leader counts as the player
    // character.
    Hero.MainHero = Player.Leader;
    Kingdom.Leader = ruler ? Player.Leader : Second.Leader;
    Party = new MobileParty(Player.Leader);
  }

  public void StartGame(GameType gameType)
  {
    Mod.OnGameStart(new Game(gameType), new CampaignGameStarter());
  }

  // The party takes the fief and the kingdom opens its vote on who gets it.
  public void Capture(MobileParty party, Kingdom kingdom)
  {
    Fief.LastAttackerParty = party;
    // The decision is created with 24 hours remaining and is listed in Campaign.Decisions before
    // the event fires, and the fief's attacker is set first, so listeners can see both.
    Decision = new SettlementClaimantDecision(kingdom, Fief, 24);
    Campaign.Decisions.Add(Decision);
    CampaignEvents.KingdomDecisionAdded.Invoke(Decision, false);
  }

  public void Enter(MobileParty party)
  {
    CampaignEvents.AfterSettlementEntered.Invoke(party, Fief, party.Leader.HeroObject);
  }

  public void Conclude()
  {
    // The decision leaves the list before the concluded event fires.
    Campaign.RemoveDecision(Decision);
    CampaignEvents.KingdomDecisionConcluded.Invoke(Decision, new DecisionOutcome(), false);
  }
}
