/*
 * Runs the KeepOwnFief mod through the example's Host under xUnit and checks what it prints, what
 * it writes to its log and how the clans, influence and decisions end up. The log path is read by
 * reflection from the mod's private static Helpers.logFile, and the config file sits beside it
 * with the .config extension. Load writes the config and queues the console answers before it
 * constructs a Host, because constructing a Host loads the mod; Start then fires OnGameStart with
 * the campaign. Each test then captures the fief or enters it and reads the captured screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using Xunit;

// Each test plays the mod as the game joins it (SubModule.xml, OnGameStart, the campaign events), answers its
// offers on standard input and reads the screen on standard output. The mod's settings and files are shared,
// so the tests stay in this one class, which runs them one after another.
public class KeepOwnFiefTests
{
  /// <summary>
  /// Log off and a cost of 500 influence; the tests that use these defaults expect "It will cost
  /// 500".
  /// </summary>
  private const string Defaults = "<setting log=\"false\" /><setting influence=\"500\" />";
  private static readonly string logFile = (string)Type.GetType("KeepOwnFief.Helpers, KeepOwnFief")
    .GetField("logFile", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
  private static readonly string configFile = Path.ChangeExtension(logFile, "config");
  private readonly StringWriter screen = new StringWriter();

  public KeepOwnFiefTests()
  {
    // xUnit creates a new instance for each test, so screen holds only the output of the running
    // test.
    Console.SetOut(screen);
  }

  // Writes the config, gives the answers and loads the mod beside a campaign in which the player has this influence.
  private static Host Load(bool ruler, float influence, string answers, string settings = Defaults)
  {
    // Must come before the Host is constructed, since its field initializer loads the mod, which
    // reads this file.
    File.WriteAllText(configFile, $"<KeepOwnFief>{settings}</KeepOwnFief>");
    // Each inquiry the mod shows reads one line of these answers, in order.
    Console.SetIn(new StringReader(answers));
    return new Host(ruler, influence);
  }

  private static Host Start(bool ruler, float influence, string answers, string settings = Defaults)
  {
    var host = Load(ruler, influence, answers, settings);
    host.StartGame(host.Campaign);
    return host;
  }

  private static string Log()
  {
    return File.Exists(logFile) ? File.ReadAllText(logFile) : "";
  }

  [Fact]
  public void ModuleLoadWritesTheDefaultConfigWhenMissingAndRemovesTheOldLog()
  {
    Load(false, 0, ""); // the settings are static: back to those of a new game
    // With the config removed, LoadMod has to write the defaults itself, and the old log written
    // next must be gone afterwards.
    File.Delete(configFile);
    File.WriteAllText(logFile, "old run");
    Host.LoadMod();
    var settings = XElement.Load(configFile).Elements("setting").Select(s => s.FirstAttribute.ToString());
    // The order of the settings counts: log comes first, then influence.
    Assert.Equal(new[] { "log=\"false\"", "influence=\"500\"" }, settings);
    Assert.DoesNotContain("old run", Log());
  }

  [Fact]
  public void MainMenuShowsLoaded()
  {
    Host.LoadMod();
    Assert.Contains("Loaded KeepOwnFief!", screen.ToString());
  }

  [Fact]
  public void GameStartListensInACampaignOnly()
  {
    var host = Load(false, 600, "Vote\n");
    // Starting with a plain GameType must show no offer on capture; only after a start with the
    // Campaign does the same capture show one, using the single "Vote" answer.
    host.StartGame(new GameType());
    host.Capture(host.Party, host.Kingdom);
    Assert.DoesNotContain("New Fief Captured", screen.ToString());
    host.StartGame(host.Campaign);
    host.Capture(host.Party, host.Kingdom);
    Assert.Contains("New Fief Captured", screen.ToString());
  }

  [Fact]
  public void VassalKeepsTheCapturedFiefForInfluence()
  {
    // 600 - 500 leaves the 100 influence checked below, and keeping the fief also closes the vote.
    var host = Start(false, 600, "Keep\n");
    host.Capture(host.Party, host.Kingdom);
    Assert.Contains("It will cost 500 to keep Dunmere", screen.ToString());
    Assert.Contains("Dunmere was given to Clan Aldric", screen.ToString());
    Assert.Same(host.Player, host.Fief.OwnerClan);
    Assert.Equal(100, host.Player.Influence);
    Assert.Empty(host.Campaign.Decisions);
  }

  [Fact]
  public void RulerVotesThenGrantsTheFiefToAClanOfTheList()
  {
    // The answers are used in turn: "Vote" at the capture, "Grant" with no number at the first
    // entry, then "2" at the second entry, which picks the second listed clan, Cedra.
    var host = Start(true, 0, "Vote\nGrant\n2\n");
    host.Capture(host.Party, host.Kingdom);
    Assert.Same(host.Enemy, host.Fief.OwnerClan);
    Assert.Single(host.Campaign.Decisions);
    host.Enter(host.Party); // Grant with no clan selected gives nothing, and the vote goes on
    Assert.Same(host.Enemy, host.Fief.OwnerClan);
    host.Enter(host.Party);
    // Each line shows a clan's culture and leader with its towns / castles from the world Host
    // builds, for example Berin with 1 town and 2 castles.
    Assert.Contains("1. Vale  Aldric - 0 / 1\n2. Coast  Cedra - 2 / 0\n3. Vale  Berin - 1 / 2\n", screen.ToString());
    Assert.Contains("Dunmere was given to Clan Cedra", screen.ToString());
    Assert.Same(host.Third, host.Fief.OwnerClan);
    Assert.Empty(host.Campaign.Decisions);
  }

  [Fact]
  public void EnteringAPendingFiefShowsTheHoursLeftAndTheOfferAgain()
  {
    // "Vote" defers the offer at the capture; on entering, the hours left are printed and the
    // offer is shown again, and this time it is answered "Keep".
    var host = Start(false, 600, "Vote\nKeep\n");
    host.Capture(host.Party, host.Kingdom);
    Assert.Same(host.Enemy, host.Fief.OwnerClan);
    host.Enter(host.Party);
    Assert.Contains("Dunmere has 24 hours before a vote is called.\nNew Fief Captured\nIt will cost 500", screen.ToString());
    Assert.Same(host.Player, host.Fief.OwnerClan);
  }

  [Fact]
  public void ConcludedVoteDropsTheFief()
  {
    var host = Start(false, 600, "Vote\nKeep\n");
    host.Capture(host.Party, host.Kingdom);
    host.Conclude();
    // Clearing the screen leaves only the output of the entry made after the vote closed, which
    // must be empty.
    screen.GetStringBuilder().Clear();
    host.Enter(host.Party);
    Assert.Equal("", screen.ToString());
  }

  [Fact]
  public void LogWritesEachStepTimeStampedOnlyWhenTurnedOn()
  {
    var host = Start(false, 600, "Keep\n", "<setting log=\"true\" /><setting influence=\"500\" />");
    host.Capture(host.Party, host.Kingdom);
    Assert.Matches(@"\[[^\]]+\] Adding KeepOwnFiefBehaviour to CampaignGameStarter\.", Log());
    Assert.Matches(@"\[[^\]]+\] KeepOwnFiefBehaviour\.OnDecision\(Dunmere\)\.", Log());
    Assert.Matches(@"\[[^\]]+\] KeepOwnFiefBehaviour\.Grant\(Dunmere\) - Completed\.", Log());
    // A second Start writes the config with log off and reloads the mod, which removes the
    // previous log (see the first test), so the check sees only this run.
    host = Start(false, 600, "Keep\n");
    host.Capture(host.Party, host.Kingdom);
    Assert.DoesNotContain("KeepOwnFiefBehaviour", Log());
  }

  [Fact]
  public void TooLittleInfluenceKeepsNothingAndTheVoteGoesOn()
  {
    // One short of the 500 cost: the offer fails, and neither the owner, the influence nor the
    // open vote changes.
    var host = Start(false, 499, "Keep\n");
    host.Capture(host.Party, host.Kingdom);
    Assert.Contains("Not Enough Influence to KeepOwnFief.", screen.ToString());
    Assert.Same(host.Enemy, host.Fief.OwnerClan);
    Assert.Equal(499, host.Player.Influence);
    Assert.Single(host.Campaign.Decisions);
  }

  [Fact]
  public void NothingIsOfferedForWhatThePlayerDidNotCaptureOrEnter()
  {
    var host = Start(false, 600, "Vote\n");
    // A capture by another clan's party and a capture for a different kingdom must both show no
    // offer, so the one "Vote" answer is left for the player's own capture below.
    host.Capture(new MobileParty(host.Second.Leader), host.Kingdom);
    host.Capture(host.Party, new Kingdom());
    host.Enter(host.Party);
    Assert.DoesNotContain("New Fief Captured", screen.ToString());
    host.Capture(host.Party, host.Kingdom);
    screen.GetStringBuilder().Clear();
    host.Enter(new MobileParty(host.Second.Leader));
    Assert.Equal("", screen.ToString());
  }

  [Fact]
  public void ConfigWithAnUnknownSettingAndAnotherInfluenceIsRead()
  {
    // The unknown colour setting is skipped, and an influence of exactly 300 is enough to pay a
    // cost of 300, leaving 0.
    var host = Start(false, 300, "Keep\n", "<setting colour=\"red\" /><setting log=\"false\" /><setting influence=\"300\" />");
    host.Capture(host.Party, host.Kingdom);
    Assert.Contains("It will cost 300 to keep Dunmere", screen.ToString());
    Assert.Equal(0, host.Player.Influence);
  }
}
