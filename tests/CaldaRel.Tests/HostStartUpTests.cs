/*
 * Compiles a small host program and a plugin assembly at run time and lays them out in a temp
 * folder beside two profile files. It then runs the host once under mono with a /profile switch, a
 * product-name argument and a shifted time zone. The host writes what it finds to host.log.
 * HostRun keeps that log text and the console output. HostStartUpTests shares the one HostRun
 * through a class fixture, so the process runs once for all three tests, which only match regular
 * expressions against the captured text.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// A host program, compiled here and started as the desktop program is: its folder holds its
    /// ApplicationFeatures*.xml profiles and a plugins folder, it takes /profile and PRODUCTNAME=
    /// on its command line and finds the library through MONO_PATH.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        /// <summary>
        /// Dir is the app folder inside a fresh GUID-named temp folder. Dispose deletes that
        /// parent, so nothing the run creates outlives the fixture.
        /// </summary>
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "app")).FullName;
        public readonly string Log, Output;

        /// <summary>
        /// The host sets both search paths before any plugin type is needed, then enables the log
        /// and logs the profile it loaded. It clears the Instance singleton so LoadProfile(null)
        /// reads the profile again from the command line, and finally calls the plugin both
        /// directly and through PluginInvoke.
        /// </summary>
        const string HostSource = @"using System.IO;
using System.Runtime.CompilerServices;
using CaldaRel;
static class Host
{
    static void Main()
    {
        string dir = Path.GetDirectoryName(typeof(Host).Assembly.Location);
        SetupDllResolver.SetupDllSearchPath(dir);
        SetupDllResolver.SetupDllSearchPath(Path.Combine(dir, ""plugins""), true);
        FileLogger.logger.EnableLog(Path.Combine(dir, ""host.log""));
        ApplicationFeatures f = ApplicationFeatures.Instance;
        FileLogger.LogLine(""profile"", f.ProfileName, f.ApplicationName, f.GetProjectFileExtension(), f.version);
        ApplicationFeatures.Instance = null;
        FileLogger.LogLine(""command line"", ApplicationFeatures.LoadProfile(null).GetProjectFileExtension());
        FileLogger.LogLine(""lib"", Lib());
        FileLogger.LogLine(""plugin"", PluginInvoke.Invoke(""Plug"", ""Twice"", 21), PluginInvoke.Invoke(""Plug"", ""Missing"") == null);
        FileLogger.logger.CloseLogFile(false);
    }

    // Not inlined into Main: Plug is resolved when Lib is compiled, after the search path is set.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Lib()
    {
        return Plug.Plug.Twice(2);
    }
}";

        public HostRun()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The default profile and the one named on the command line hold different attributes,
            // so the logged values show which file was read.
            File.WriteAllText(Path.Combine(Dir, "ApplicationFeatures.xml"), "<ApplicationFeatures ApplicationName=\"VDC Sketch3D\" />");
            File.WriteAllText(Path.Combine(Dir, "ApplicationFeaturesInspect.xml"), "<ApplicationFeatures ApplicationManufacturer=\"Magnet VDC\" />");
            string plug = Path.Combine(Directory.CreateDirectory(Path.Combine(Dir, "plugins")).FullName, "Plug.dll");
            // Plug.dll is compiled into the plugins folder, not beside host.exe, so loading it at
            // run time depends on the search path the host sets.
            Compile(plug, "namespace Plug { public static class Plug { public static int Twice(int x) { return 2 * x; } } }");
            // host.exe references Plug.dll at compile time. Only the copy in plugins exists, so
            // the run must resolve it from there.
            Compile(Path.Combine(Dir, "host.exe"), HostSource, plug, Path.Combine(bin, "CaldaRel.dll"));

            // Run at 15 o'clock local time, by the zone given to it.
            int h = (15 - DateTime.UtcNow.Hour + 24) % 24;
            // h is the UTC offset that makes local time 15:00, folded into -11..12. For example,
            // at 20 UTC, (15 - 20 + 24) % 24 = 19, which becomes 19 - 24 = -5.
            h = h > 12 ? h - 24 : h;
            var start = new ProcessStartInfo("mono", "--debug host.exe /profile ApplicationFeaturesInspect.xml \"PRODUCTNAME=Magnet Inspection\"")
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_PATH"] = bin;
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            // Etc/GMT zone names have inverted signs: an offset of +5 hours is written Etc/GMT-5,
            // hence the minus sign for positive h.
            start.EnvironmentVariables["TZ"] = "Etc/GMT" + (h > 0 ? "-" + h : "+" + -h);
            using (Process process = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, so a full pipe buffer
                // cannot block the child while the parent waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // After 60 s the process is killed. The parameterless WaitForExit then lets the
                // exit code and the stream reads complete.
                if (!process.WaitForExit(60000))
                    process.Kill();
                process.WaitForExit();
                Output = output.Result;
                // A non-zero exit code fails the test and puts stdout and stderr in the failure
                // message.
                Assert.True(process.ExitCode == 0, Output + error.Result);
            }
            Log = File.ReadAllText(Path.Combine(Dir, "host.log"));
        }

        internal static void Compile(string output, string source, params string[] references)
        {
            string file = Path.ChangeExtension(output, ".cs");
            File.WriteAllText(file, source);
            // The third argument includes debug information, which lets log lines name host.cs and
            // a line number. An .exe name produces an executable; any other name produces a
            // library.
            var parameters = new CompilerParameters(references, output, true) { GenerateExecutable = output.EndsWith(".exe") };
            parameters.ReferencedAssemblies.Add("System.dll");
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(parameters, file);
            // Compiler output is joined into the assertion message, so a failed build shows its
            // errors.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
        }

        public void Dispose()
        {
            // Deletes the GUID folder above Dir, not just the app folder.
            Directory.Delete(Path.GetDirectoryName(Dir), true);
        }
    }

    public class HostStartUpTests : IClassFixture<HostRun>
    {
        readonly HostRun host;

        public HostStartUpTests(HostRun host)
        {
            this.host = host;
        }

        [Fact]
        public void ProfileNamedOnTheCommandLineAndProductNameInInspectionMode()
        {
            // The first line shows the profile named by /profile together with its project
            // extension and version. The second shows LoadProfile(null) reaching the same profile
            // from the command line.
            Assert.Matches(@"host\.cs\(\d+\): profile Inspect magnet Inspection \.inspproj 1\.0\.0\r\n", host.Log);
            Assert.Matches(@"host\.cs\(\d+\): command line \.inspproj\r\n", host.Log);
        }

        [Fact]
        public void LogFileAndOutputWindowLines()
        {
            // The start and end stamps must show hour 15 or 16, which proves the TZ given to mono
            // was applied. Hour 16 allows for a run that crosses the hour.
            Assert.Matches(@"^Application: \S+host\.exe\r\nLogging started at: \d\d-\d\d-\d{4} 1[56]:\d\d:\d\d \(Utc Time: \S+\)\r\n", host.Log);
            Assert.Matches(@"\r\n\r\nLogging ended at: \d\d-\d\d-\d{4} 1[56]:\d\d:\d\d \(Utc Time: \S+\)\r\n$", host.Log);
            // The output window gets each line once, with the caller's file and line before it.
            Assert.Single(Regex.Matches(host.Output, @"host\.cs\(\d+\): profile Inspect"));
            // No line may carry two file-and-line prefixes, which would appear if an already
            // prefixed line were prefixed again.
            Assert.DoesNotMatch(@"\.cs\(\d+\): [^\n]*\.cs\(\d+\)", host.Output);
        }

        [Fact]
        public void DllsAndPluginsFoundThroughTheSearchPath()
        {
            // Plug.dll is found for the program in a folder given to SetupDllSearchPath.
            Assert.Matches(@"\): lib 4\r\n", host.Log);
            // 42 is Twice(21) called through PluginInvoke. True shows that an unknown method name
            // returns null.
            Assert.Matches(@"\): plugin 42 True\r\n", host.Log);
        }
    }
}
