// Stand-in for the game's TaleWorlds.Library, TaleWorlds.Core and TaleWorlds.MountAndBlade: only what the mod
// calls, written from its calls. The game's screen is the console: messages are printed, answers read.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("KeepOwnFief.Example")]

namespace TaleWorlds.Library
{
  public struct Color
  {
    public static Color FromUint(uint value)
    {
      // Always gives the default Color and ignores the value, whereas the game builds the colour
      // from the packed value.
      return new Color();
    }
  }
}

namespace TaleWorlds.Core
{
  public class GameType
  { }

  public interface IGameStarter
  { }

  public class Game
  {
    public Game(GameType gameType)
    {
      GameType = gameType;
    }

    public GameType GameType { get; }
  }

  public record struct MBGUID(uint Value)
  {
    private static uint last;

    public static MBGUID Next()
    {
      return new MBGUID(++last);
    }
  }

  public class Banner
  { }

  public class ImageIdentifier
  {
    public ImageIdentifier(Banner banner)
    { }
  }

  public class InquiryElement
  {
    /// <summary>
    /// The image, isEnabled and hint are dropped, so a disabled element can still be picked here.
    /// </summary>
    public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier, bool isEnabled, string hint)
    {
      Identifier = identifier;
      Title = title;
    }

    public object Identifier { get; }
    public string Title { get; }
  }

  public class InquiryData
  {
    internal readonly string title, text, affirmativeText, negativeText;
    internal readonly Action affirmativeAction, negativeAction;

    public InquiryData(string title, string text, bool isAffirmativeShown, bool isNegativeShown, string affirmativeText,
      string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath)
    {
      this.title = title;
      this.text = text;
      this.affirmativeText = affirmativeText;
      this.negativeText = negativeText;
      this.affirmativeAction = affirmativeAction;
      this.negativeAction = negativeAction;
    }
  }

  public class MultiSelectionInquiryData
  {
    internal readonly string title, text, affirmativeText, negativeText;
    internal readonly List<InquiryElement> elements;
    internal readonly Action<List<InquiryElement>> affirmativeAction, negativeAction;

    public MultiSelectionInquiryData(string title, string text, List<InquiryElement> elements, bool isAffirmativeShown,
      bool isNegativeShown, string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction,
      Action<List<InquiryElement>> negativeAction, string soundEventPath)
    {
      this.title = title;
      this.text = text;
      this.elements = elements;
      this.affirmativeText = affirmativeText;
      this.negativeText = negativeText;
      this.affirmativeAction = affirmativeAction;
      this.negativeAction = negativeAction;
    }
  }

  public class InformationMessage
  {
    public InformationMessage(string information)
    {
      Information = information;
    }

    public InformationMessage(string information, TaleWorlds.Library.Color color) : this(information)
    { }

    public string Information { get; }
  }

  // Like the game's screen, an inquiry is shown at once and answered after the campaign event that showed it.
  public static class InformationManager
  {
    private static readonly Queue<Action> answers = new Queue<Action>();

    internal static void Answer()
    {
      while (answers.Count > 0)
      {
        answers.Dequeue()();
      }
    }

    public static void DisplayMessage(InformationMessage message)
    {
      Console.WriteLine(message.Information);
    }

    public static void ShowInquiry(InquiryData data, bool pauseGameActiveState)
    {
      Console.WriteLine($"{data.title}\n{data.text}\n[{data.affirmativeText}] [{data.negativeText}]");
      // Unlike the game's dialog, the answer is one console line: only an exact match of the
      // trimmed line with the affirmative text picks that action, and anything else, including the
      // end of input, picks the negative one.
      answers.Enqueue(Console.ReadLine()?.Trim() == data.affirmativeText ? data.affirmativeAction : data.negativeAction);
    }

    public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState)
    {
      Console.WriteLine($"{data.title}\n{data.text}");
      for (int i = 0; i < data.elements.Count; i++)
      {
        Console.WriteLine($"{i + 1}. {data.elements[i].Title}");
      }
      Console.WriteLine($"[{data.affirmativeText}: a number, or none] [{data.negativeText}]");
      string answer = Console.ReadLine()?.Trim();
      // Only one element can be chosen here, by its listed number; the affirmative text alone
      // gives an empty selection, and any other line declines.
      if (int.TryParse(answer, out int n) && n >= 1 && n <= data.elements.Count)
      {
        answers.Enqueue(() => data.affirmativeAction(new List<InquiryElement> { data.elements[n - 1] }));
      }
      else if (answer == data.affirmativeText)
      {
        answers.Enqueue(() => data.affirmativeAction(new List<InquiryElement>()));
      }
      else
      {
        answers.Enqueue(() => data.negativeAction(new List<InquiryElement>()));
      }
    }
  }
}

namespace TaleWorlds.MountAndBlade
{
  public abstract class MBSubModuleBase
  {
    protected internal virtual void OnSubModuleLoad()
    { }

    protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
    { }

    protected internal virtual void OnGameStart(TaleWorlds.Core.Game game, TaleWorlds.Core.IGameStarter gameStarterObject)
    { }
  }
}
