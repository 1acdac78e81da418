/*
 * Shared helpers for a timestamped log file and an XML config of string settings, both kept beside
 * the module's DLL. LoadConfig overwrites the in-memory defaults from the file, or writes the
 * defaults out when the file is missing. GetSetting then reads the current values.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;

namespace KeepOwnFief
{
  internal static class Helpers
  {
    /// <summary>
    /// Maps the game's client binary folder to this module's folder, so
    /// X\bin\Win64_Shipping_Client\ becomes X\Modules\KeepOwnFief\. A base directory without that
    /// segment is left unchanged.
    /// </summary>
    private static readonly string moduleDir = AppDomain.CurrentDomain.BaseDirectory.Replace("\\bin\\Win64_Shipping_Client\\", "\\Modules\\KeepOwnFief\\");
    private static readonly string dllDir = $"{moduleDir}\\bin\\Win64_Shipping_Client\\";
    
    private static readonly string configFile = dllDir + "KeepOwnFeif.config";
    internal static readonly string logFile = dllDir + "KeepOwnFeif.log";
    /// <summary>
    /// Starts true, so entries are logged until the config's log setting is applied.
    /// </summary>
    internal static bool writeLog = true;
    
    /// <summary>
    /// See also: KeepOwnFief.ShowMessage();
    /// </summary>
    internal static void Log(string message)
    {
      if (!writeLog) return;

      // The first entry creates the file, and its folder if absent, with no leading newline; later
      // entries are appended after a newline, giving one entry per line.
      if (!File.Exists(logFile))
      {
        var dir = Directory.GetParent(logFile);
        if (Directory.Exists(dir.ToString()))
        {
          File.WriteAllText(logFile, $"[{DateTime.Now}] {message}");
        }
        else
        {
          CreateDir(dir.ToString());
          File.WriteAllText(logFile, $"[{DateTime.Now}] {message}");
        }
      }
      else
      {
        File.AppendAllText(logFile, $"{Environment.NewLine}[{DateTime.Now}] {message}");
      }
    }
    
    /// <summary>
    /// Defaults, and the only keys LoadConfig accepts.
    /// </summary>
    private static Dictionary<string, string> settings = new Dictionary<string, string>()
    {
      {"log", "false"},
      {"influence", "500"},
    };
    internal static string GetSetting(string name)
    {
      if (settings.ContainsKey(name))
      {
        return settings[name];
      }
      else
      {
        return string.Empty;
      }
    }
    
    private static void CreateConfig()
    {
      if (!File.Exists(configFile))
      {
        Log($"Helpers.CreateConfig().");
        File.AppendAllText(configFile, "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + Environment.NewLine);
        File.AppendAllText(configFile, "<KeepOwnFief>" + Environment.NewLine);
        foreach (var s in settings)
        {
          // Each setting is written as an attribute named after its key with the default as its
          // value, such as influence="500", which is the form LoadConfig reads back.
          File.AppendAllText(configFile, "\t<setting " + s.Key + "=\"" + s.Value + "\" />" + Environment.NewLine);
        }
        File.AppendAllText(configFile, "</KeepOwnFief>" + Environment.NewLine);
      }
    }
    
    internal static void LoadConfig()
    {
      if (File.Exists(configFile))
      {
        try
        {
          Log($"Helpers.LoadConfig().");
          XElement el = XDocument.Load(configFile).Element("KeepOwnFief");
          if (el == null)
          {
            Log($"Helpers.LoadConfig() - Null.");
            return;
          }

          foreach (var s in el.Elements("setting"))
          {
            // Only the first attribute of each setting element is used: its name picks the key,
            // and its value replaces the default as text.
            var name = s.FirstAttribute.Name.LocalName;
            if (settings.ContainsKey(name))
            {
              settings[name] = s.FirstAttribute.Value;
              Log($"Helpers.LoadConfig({name}) = {settings[name]}");
            }
            else
            {
              Log($"Helpers.LoadConfig({name}) - is not a valid Key.");
            }
          }
        }
        catch (ArgumentNullException ex)
        {
          Log($"Helpers.LoadConfig() - {ex.ToString()}");
          return;
        }
      }
      else
      {
        CreateConfig();
      }
    }
    
    private static void CreateDir(string dir)
    {
      // Creates missing ancestors first: for a\b\c with only a present, b is created, then c on
      // the retry.
      var parent = Directory.GetParent(dir);
      if (!Directory.Exists(parent.ToString()))
      {
        CreateDir(parent.ToString());
        if (Directory.Exists(parent.ToString()))
        {
          CreateDir(dir);
        }
      }
      else
      {
        Directory.CreateDirectory(dir);
      }
    }

    internal static void RemoveFile(string _file)
    {
      if (File.Exists(_file))
      {
        File.Delete(_file);
      }
    }
  }
}
