/*
 * Module entry point. At submodule load it deletes the previous log, loads the config and turns
 * logging on only when the log setting is exactly "true". When a campaign game starts, it adds
 * FiefRegister. The ShowMessage overloads print text in the game's message feed, optionally
 * coloured.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace KeepOwnFief
{
  public class KeepOwnFief : MBSubModuleBase
  {
    public KeepOwnFief()
    { }

    protected override void OnBeforeInitialModuleScreenSetAsRoot()
    {
      base.OnBeforeInitialModuleScreenSetAsRoot();
      ShowMessage("Loaded KeepOwnFief!", Color.FromUint(4282569842U));
      Helpers.Log($"KeepOwnFief: Loaded !");
    }

    protected override void OnSubModuleLoad()
    {
      // LoadConfig runs while writeLog still has its default of true, so its own entries are
      // logged whatever the setting says.
      Helpers.RemoveFile(Helpers.logFile);
      Helpers.LoadConfig();
      Helpers.writeLog = Helpers.GetSetting("log") == "true";
    }

    protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
    {
      try
      {
        // Non-campaign games get no behavior, and the cast below relies on this check.
        if (game.GameType is Campaign)
        {
          Helpers.Log($"Adding KeepOwnFiefBehaviour to CampaignGameStarter.");
          ((CampaignGameStarter)gameStarterObject).AddBehavior(new FiefRegister());
        }
      }
      catch (Exception ex)
      {
        Helpers.Log(ex.ToString());
      }
    }

    /// <summary>
    /// See also: Helpers.Log();
    /// </summary>
    internal static void ShowMessage(string message)
    {
      InformationManager.DisplayMessage(new InformationMessage(message));
    }

    /// <summary>
    /// See also: Helpers.Log();
    /// </summary>
    internal static void ShowMessage(string message, Color color)
    {
      InformationManager.DisplayMessage(new InformationMessage(message, color));
    }
  }
}
