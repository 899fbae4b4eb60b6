/*
 * Writes log messages to an optional UTF-8 log file and to the debugger output window through one
 * lazily created shared FileLogger. The static Log and LogLine entry points and the IFileLogger
 * methods all end in the private Log. That method prefixes the caller's file and line, writes and
 * flushes the file under a lock, then prints to the output window. Output-window printing and
 * TraceLine are gated per event type by IsLogEnabledFor, which caches a setting from
 * DevelopmentSpeedUpHelpers for about a second. EnableLog opens the file and writes a header;
 * CloseLogFile writes a trailer, closes the file and can reveal it in Explorer.
 */
using FlexibleMessageBoxNS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CaldaRel
{
  public class FileLogger : IFileLogger
  {
    /// <summary>
    /// Starts true, so messages reach the output window even before EnableLog is called.
    /// </summary>
    private bool bLogOutputWindowAlso = true;

    /// <summary>
    /// Static and kept after CloseLogFile, so Filename and ShowInExplorer still refer to the last
    /// opened file.
    /// </summary>
    private static string logfilename;
    public bool DoBrowse = true;
    private readonly object _lock = new object();

    /// <summary>
    /// Null whenever no file is open; Log skips the file write in that case.
    /// </summary>
    private FileStream logh = null;

    public FileLogger()
    {
    }

    private static FileLogger _logger = null;

    /// <summary>
    /// Created on first access; every static entry point goes through this instance.
    /// </summary>
    public static FileLogger logger
    {
      get
      {
        if (_logger == null)
        {
          _logger = new FileLogger();
        }
        return _logger;
      }
    }

    public static string Filename
    {
      get { return logfilename; }
    }

    /// <summary>
    /// Returns early only when neither the output window nor a file would receive the message.
    /// </summary>
    public  static void Log(params string[] args)
    {
      if (!logger.bLogOutputWindowAlso && logger.logh == null)
      {
        return;
      }

      logger.Log(2, args);
    }

    public static bool IsLogEnabled()
    {
      if (logger.bLogOutputWindowAlso || logger.logh != null)
      {
        return true;
      }
      return false;
    }

    public static void LogLine(params object[] args)
    {
      if (!logger.bLogOutputWindowAlso && logger.logh == null)
      {
        return;
      }
      logger.Log(2, MakeTraceLine(args) + "\r\n");
    }

    /// <summary>
    /// Maps an event type to (tick count of the last setting read, hit counter, enabled flag).
    /// </summary>
    private static Dictionary<string, Triple<int,int, bool>> enabledTraces;
    /// <summary>
    /// Synchronized locks on the type, which serializes access to the shared enabledTraces
    /// dictionary.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private static bool IsLogEnabledFor(string eventType, out int counter, bool bByDefaultEnabled = false)
    {
      if (eventType == "")
        eventType = "defaulttrace";

      if (enabledTraces == null)
        enabledTraces = new Dictionary<string, Triple<int, int, bool>>();

      int now = Environment.TickCount;
      counter = 0;
      if (enabledTraces.ContainsKey(eventType))
      {
        var item = enabledTraces[eventType];
        // Triple is a reference type, so this bumps the counter stored in the dictionary; a
        // disabled entry resets it to 0.
        if(item.Item3) item.Item2++; else item.Item2 = 0;
        counter = item.Item2;
        
        // Item1 is the time of the last setting read, not of the last call, so the setting is
        // re-read at most about once per second. Example: read at tick 5000, then calls at 5400
        // and 5900 use the cache, while a call at 6100 re-reads.
        if (Math.Abs(now - item.Item1) < 1000)
        {
          return item.Item3;
        }
      }

      var newEnabledProp = DevelopmentSpeedUpHelpers.GetString(eventType);

      bool bTracesEnabled;
      // An unset value falls back to the caller's default and restarts the counter; "0" disables
      // the trace; any other value enables it.
      if (string.IsNullOrEmpty(newEnabledProp))
      {
        counter = 0;
        bTracesEnabled = bByDefaultEnabled;
      }
      else if (newEnabledProp == "0")
      {
        bTracesEnabled = false;
      }
      else
      {
        bTracesEnabled = true;
      }

      // Replaces the entry with the fresh time, so the next second is served from the cache again.
      enabledTraces[eventType] = Triple.Create(now, counter, bTracesEnabled);
      return bTracesEnabled;
    }

    /// <summary>
    /// Writes the message with the caller's file and line and the hit counter to the output window.
    /// </summary>
    public static void TraceLine(string eventType, params object[] args)
    {
      int counter;
      if (!IsLogEnabledFor(eventType, out counter)) return;

      string message = MakeTraceLine(args) + "\r\n"; // make one line of all elements in array

      // Frame 1 is the method that called TraceLine.
      var stackFrame = new StackTrace(true/*fNeedLineNumberAndFiles Required for file number stuff(?)*/).GetFrame(1);

      message = stackFrame.GetFileName() + "(" + stackFrame.GetFileLineNumber() + "): [" + counter + "] " + message;
      Debug.Print(message);
    }

    public bool EnableLog(string _logfilename, bool _bLogOutputWindowAlso=true, bool _bLogFileLineInfo = true)
    {
      // If a file is already open, this returns true and leaves every setting unchanged.
      if (logh != null) return true;
      try
      {
        logh = File.Create(_logfilename);
      }
      catch (Exception e)
      {
        FlexibleMessageBox.ShowError("Could not create log file '" + _logfilename + "': " + e.Message);
        return false;
      }


      logfilename = _logfilename;
      String application_filename = Assembly.GetEntryAssembly().Location;
      // Comparison mode drops the directory and the start timestamp, so logs from different runs
      // can be diffed line by line.
      if (bLogSuitableForComparison) application_filename = Path.GetFileName(application_filename);
      LogLine("Application: " + application_filename);

      if (!bLogSuitableForComparison)
        LogLine("Logging started at: " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " (Utc Time: " + DateTime.UtcNow.ToString("s") + ")");

      // These are set after the header lines, so the header is written with the previous settings.
      this.bLogFileLineInfo = _bLogFileLineInfo;
      this.bLogOutputWindowAlso = _bLogOutputWindowAlso;
      return true;
    }

    public bool bLogFileLineInfo;

    public static bool bLogSuitableForComparison = false;

    void IFileLogger.LogLine(params object[] args)
    {
      Log(2, MakeTraceLine(args) + "\r\n");
    }
    void IFileLogger.Log(params object[] args)
    {
      Log(2, args);
    }
    static readonly Regex lfReplacer = new Regex("\r\n|\r|\n", RegexOptions.Singleline);
    /// <summary>
    /// iFrame 2 skips this method and the public wrapper, so the reported file and line belong to
    /// the wrapper's caller.
    /// </summary>
    private void Log(int iFrame, params object[] args)
    {
      string message = string.Empty;
      if (bLogFileLineInfo)
      {
        var stackFrame = new StackTrace(true/*fNeedLineNumberAndFiles Required for file number stuff(?)*/).GetFrame(iFrame);
        message = stackFrame.GetFileName() + "(" + stackFrame.GetFileLineNumber() + "): ";
      }

      message += string.Join(" ", args);

      if (logh != null)
        try
        {
          byte[] messageBytes = UTF8Encoding.UTF8.GetBytes(message);
          // The lock keeps concurrent messages from interleaving; each write is flushed so the
          // file stays current.
          lock (_lock)
          {
            logh.Write(messageBytes, 0, messageBytes.Length);
            logh.Flush();
          }
        }
        catch
        {
          // On a write failure the file is closed without a trailer or Explorer window, and later
          // messages go only to the output window.
          CloseLogFile(false, false);
        }


      if (bLogOutputWindowAlso)
      {
        int counter;
        // The default for "defaulttrace" is bLogOutputWindowAlso, which is true here, so
        // output-window printing stays on unless that setting is "0".
        if (!IsLogEnabledFor("defaulttrace", out counter, bLogOutputWindowAlso)) return;
        var stackFrame = new StackTrace(true/*fNeedLineNumberAndFiles Required for file number stuff(?)*/).GetFrame(iFrame);
        // Adds the file and line only when they were not already put in front of the message.
        if (!bLogFileLineInfo)
          message = stackFrame.GetFileName() + "(" + stackFrame.GetFileLineNumber() + "): " + message;
        Debug.Print(message);
      }
    }

    public void CloseLogFile(bool bBrowse, bool bLogLastInfo = true)
    {
      if (bLogLastInfo)
      {
        // The trailer lines carry no file and line prefix; this stays off for later messages too.
        bLogFileLineInfo = false;
        // With no arguments this writes an empty line before the end marker.
        LogLine();
        if (bLogSuitableForComparison)
        {
          LogLine("Logging ended");
        }
        else
        {
          LogLine("Logging ended at: " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " (Utc Time: " + DateTime.UtcNow.ToString("s") + ")");
        }
      }

      if (logh == null)
        return;
      try
      {
        logh.Close();
        logh.Dispose();
      }
      catch
      {
      }
      logh = null;

      if (bBrowse && DoBrowse) ShowInExplorer();
    }

    public void ShowInExplorer()
    {
      if (logfilename == null) return;

      String argument = "/select,\"" + logfilename + "\"";
      // Explorer's /select switch opens the containing folder with the log file highlighted.
      Process.Start("explorer.exe", argument);
    }


    private static string MakeTraceLine(params object[] args)
    {
      string message = string.Join(" ", args); // make one line of all elements in array
      // The CRLF alternative is tried first, so an existing CRLF is kept as it is rather than
      // doubled. Example: "a\nb\r\nc" becomes "a\r\nb\r\nc".
      message = lfReplacer.Replace(message, "\r\n");
      return message;
    }
  }

  // Similar as a Tuple, but can have items set later
  public static class Triple
  {
    public static Triple<A, B, C> Create<A, B, C>(A a, B b, C c)
    {
      return new Triple<A, B, C>(a, b, c);
    }
  }

  /// <summary>
  /// A mutable three-item holder; IsLogEnabledFor relies on setting Item2 in place.
  /// </summary>
  public class Triple<A, B, C>
  {
    public Triple()
    {
    }
    public Triple(A a, B b, C c)
    {
      this.Item1 = a;
      this.Item2 = b;
      this.Item3 = c;
    }
    public A Item1 { get; set; }
    public B Item2 { get; set; }
    public C Item3 { get; set; }
  }
}
