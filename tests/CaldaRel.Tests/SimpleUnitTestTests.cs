/*
 * Tests SimpleUnitTest's result checks in two modes. In a plain run a reportResult callback
 * receives one bool per check, and the test counts passes and failures. In an interactive run the
 * user accepts new results, and the expected literals in the caller's source are rewritten. That
 * run needs a real terminal, so the test compiles a small program with mcs, runs it under mono
 * inside script, and feeds it key presses. Run starts each tool and fails the test on a timeout or
 * a non-zero exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CaldaRel.Tests
{
    public class SimpleUnitTestTests
    {
        [Fact]
        public void CheckCountsResults()
        {
            var results = new List<bool>();
            // A null argument list makes the run non-interactive.
            var t = new SimpleUnitTest(null, "Sample.cs") { reportResult = ok => results.Add(ok) };
            // The result 2 matches the expected text "2"; the next check expects "3" and fails.
            t.CheckResult(1 + 1, "2");
            t.CheckResult(1 + 1, "3");
            Assert.Equal(new[] { true, false }, results);
            Assert.Equal(1, t.nPassedCount);
            Assert.Equal(1, t.nFailedCount);
        }

        // The accept key is read from a console, so a small program runs the check under a
        // pseudo terminal (script) and answers 'y'; it rewrites the copy of its own source.
        [Fact]
        public void InteractiveAcceptRewritesExpectedLiteral()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                string source = Path.Combine(dir, "Sample.cs");
                // Three checks: one that passes, one that fails, and one whose expected text is
                // empty; the two 'y' keys accept the new results of the last two.
                File.WriteAllText(source,
                    "static class Sample\n{\n    static void Main(string[] args)\n    {\n" +
                    "        var t = new SimpleUnitTest(new[] { \"interactive\" }, args[0]);\n" +
                    "        t.CheckResult(\"ok\", \"ok\");\n" +
                    "        t.CheckResult(1 + 1, \"3\");\n" +
                    "        t.CheckResult(@\"C:\\temp\", \"\");\n    }\n}\n");
                // The library is copied beside the program so that mcs can reference it and mono
                // can load it from the same folder.
                File.Copy(typeof(SimpleUnitTest).Assembly.Location, Path.Combine(dir, "CaldaRel.dll"));
                Run(dir, "mcs", "-r:CaldaRel.dll -out:Sample.exe Sample.cs");
                // script runs mono in a pseudo terminal and sends its transcript to /dev/null; the
                // one-second sleep sends the keys only after the program has started.
                Run(dir, "bash", "-c \"(sleep 1; printf yy) | script -qec 'mono Sample.exe " + source + "' /dev/null\"");

                string text = File.ReadAllText(source);
                Assert.Contains("t.CheckResult(\"ok\", \"ok\");", text);
                // A rewritten call has no space after the comma, so the exact text shows that the
                // line was replaced.
                Assert.Contains("t.CheckResult(1 + 1,\"2\");", text);
                // A result with a backslash is written as a verbatim literal.
                Assert.Contains("t.CheckResult(@\"C:\\temp\",\n@\"C:\\temp\");", text);
                // A backup of the source with the .bkp extension is left beside it.
                Assert.True(File.Exists(Path.Combine(dir, "Sample.bkp")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static void Run(string dir, string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            // TERM is set so the child sees a known terminal type even if the test host has none.
            psi.EnvironmentVariables["TERM"] = "xterm";
            using (var p = Process.Start(psi))
            {
                // Output is read asynchronously and dropped, so a full stdout pipe cannot block
                // the child before it exits.
                p.OutputDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                // Waits up to 60 seconds; a child that hangs is killed and the test fails.
                bool done = p.WaitForExit(60000);
                if (!done)
                    p.Kill();
                Assert.True(done && p.ExitCode == 0, file + " failed");
            }
        }
    }
}
