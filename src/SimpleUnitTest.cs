/*
 * Runs a minimal test harness in which each CheckResult call compares the text of an actual value
 * with an expected string. It counts outcomes and reports each one through the reportResult
 * delegate, which prints dots by default. If any argument contains "interactive", a mismatch is
 * shown and the user may accept it. SetResult then rewrites the expected literal of that call in
 * the test's source text, which is located from the caller's stack frame or the assembly
 * description. The finalizer prints the totals and, if anything was accepted, writes the source
 * back after copying it to a .bkp file.
 */
using System;
using System.Linq;
using System.Reflection;
using FSUtilsNS;
using SimpleTextParser;
using System.IO;

public class SimpleUnitTest
{
  public bool       bInteractive;

  /// <summary>
  /// Set only after an accepted result, and makes the finalizer write the edited text.
  /// </summary>
  bool              saveNeeded;
  /// <summary>
  /// Source text being edited, read lazily by the first SetResult call.
  /// </summary>
  string            file;
  public int        nExecutedCount;
  public int        nPassedCount;
  public int        nFailedCount;

  public delegate void delegateReportResult(bool isOk);
  public delegateReportResult reportResult;
  public string fileName = "";

  public SimpleUnitTest(string[] args, string fileName = null)
  {
    reportResult = ReportResultDot;

    // Frame 1 is the code that constructed this object, and its file name is available only when
    // debug symbols are present.
    if (fileName == null)
      fileName = new System.Diagnostics.StackTrace(true).GetFrame(1).GetFileName();

    if (fileName == null)
      fileName = (System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true).Cast<AssemblyDescriptionAttribute>()).First().Description;

    this.fileName = fileName;

    if (args != null)
      foreach (var a in args)
        if (a.IndexOf("interactive", StringComparison.InvariantCultureIgnoreCase) != -1)
          bInteractive = true;

    Console.Write("Testing " + Path.GetFileName(fileName) + " ... [");
  }

  ~SimpleUnitTest()
  {
    var nPassedPercent = 100;

    Console.WriteLine("]");

    // Guards against dividing by zero, and the division truncates, so 2 passed of 3 executed gives
    // 66.
    if (nExecutedCount != 0)
      nPassedPercent = (nPassedCount * 100) / nExecutedCount;

    Console.WriteLine();
    Console.WriteLine("Executed: " + nExecutedCount + " Passed: " + nPassedCount + " Failed: " + nFailedCount +" Pass rate: " + nPassedPercent + "%");
    Console.WriteLine();

    if (saveNeeded)
    {
      Console.WriteLine("- Saving file: '" + fileName + "'");

      // For example, C:\t\a.cs is backed up as C:\t\a.bkp, which is overwritten on each save.
      var backUpFileName = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".bkp";
      File.Copy(fileName, backUpFileName, true);
      File.WriteAllText(fileName, file, System.Text.Encoding.UTF8);
    }
  }

  public void CheckResult(object _actual, string expected1 = "")
  {
    // A null _actual throws here, outside the try, before anything is counted.
    var actual = _actual.ToString();

    try
    {
      nExecutedCount++;

      // Check if expected/actual
      if (actual == expected1)
      {
        nPassedCount++;
        reportResult(true);
        return;
      }

      if (!bInteractive)
      {
        nFailedCount++;
        reportResult(false);
        return;
      }

      Console.WriteLine();
      Console.WriteLine();
      Console.WriteLine("Test result mismatch - ");
      Console.WriteLine("--------------------------------------------------");
      Console.WriteLine("Expected test result:");
      Console.WriteLine("--------------------------------------------------");
      Console.WriteLine(expected1);
      Console.WriteLine("--------------------------------------------------");
      Console.WriteLine("Actual test result:");
      Console.WriteLine("--------------------------------------------------");
      Console.WriteLine(actual);
      Console.WriteLine();

      Console.Write("Accept test results ? [y/N] ");

      // Any key other than y or Y counts as a failure.
      if (char.ToLower(Console.ReadKey(false).KeyChar) == 'y')
      {
        nPassedCount++;
        Console.WriteLine();

        // nExecutedCount already includes this check, which is how SetResult finds the matching
        // call in the text.
        SetResult(actual);
        saveNeeded = true;
      }
      else
      {
        nFailedCount++;
      }
    }
    catch (Exception e)
    {
      Console.WriteLine();
      Console.WriteLine("Error: " + e.Message);
    }
  }

  public void ReportResultDot(bool isOk)
  {
    // Frame 0 is this method and frame 1 is CheckResult, so frame 2 is the test line that made the
    // failing check.
    var sf = new System.Diagnostics.StackTrace(true).GetFrame(2);

    if (isOk)
    {
      System.Console.Write(".");
      System.Console.Out.Flush();
    }
    else
    {
      System.Console.WriteLine();

      if (sf.GetFileName() != null)
        System.Console.Write(sf.GetFileName() + "(" + sf.GetFileLineNumber() + "): ");

      System.Console.WriteLine("Test failed.");
    }
  }

  public bool IsCurrentResult(int iExecutedTestCase)
  {
    // The index is zero-based, so the third executed check (count 3) matches index 2.
    return nExecutedCount == (iExecutedTestCase + 1);
  }

  /// <summary>
  /// Walks the tokens and pairs the n-th textual CheckResult( with the n-th executed check, so
  /// calls must appear in the text in the order they run.
  /// </summary>
  void SetResult(string newResult)
  {
    if (file == null)
      file = File.ReadAllText(fileName);

    var parser = new TextParser(file);

    var token = "";
    var iExecutedTestCase = 0;
    do
    {
      token = parser.GetToken();

      if (token == "CheckResult")
        if (parser.GetToken() == "(")
          if (IsCurrentResult(iExecutedTestCase))
          {
            var bPresent = false;

            // A call whose first token is "string", or whose first argument cannot be skipped, is
            // left unchanged and the search continues without advancing the counter.
            if (parser.PeekToken() != "string")
              if (parser.SkipTillNextParameter(ref bPresent))
              {
                // End of first parameter
                var iEndOfFirstParam = parser.pos;

                // If a second argument exists, its single token is consumed so that it falls
                // inside the replaced span, and bPresent decides whether a comma is inserted.
                if (parser.PeekToken() != ")")
                  parser.GetToken();

                var iEndOfSecondParam = parser.pos;

                // things are going to be put in, so let's go with verbatim string mode
                if (newResult.IndexOf("\"") != -1 || newResult.IndexOf("\n") != -1 || newResult.IndexOf("\\") != -1)
                {
                  newResult = newResult.Replace("\"", "\"\"");
                  newResult = "\n@" + "\"" + newResult + "\""; 
                }
                else
                  newResult = "\"" + newResult + "\"";


                file = file.Substring(0, iEndOfFirstParam) + (bPresent ? " , " : "") + newResult + file.Substring(iEndOfSecondParam, file.Length - iEndOfSecondParam);

                return;
              }
          }
          else
            iExecutedTestCase++;

    } while (token != TextParser.EndOfFileToken);

    // CheckResult catches this and prints it, so saveNeeded is not set even though the pass was
    // already counted.
    throw new Exception("Result not found");
  }

}
