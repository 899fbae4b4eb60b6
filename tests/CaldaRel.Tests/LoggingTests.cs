/*
 * Checks FileLogger.TraceLine against trace switches stored as registry values, and Logger.Error
 * against the Application event log. Lines sent to Debug listeners are captured in a StringWriter
 * through a listener that each test instance adds and Dispose removes.
 * ApplicationTests.ReopenSwitches runs after setup and again after Dispose deletes the test
 * values. The event log test points the runtime's event log at a temp folder through an
 * environment variable and clears that variable in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// FileLogger's traces switched in the registry, and Logger.Error. (The log file: HostStartUpTests.)
    /// </summary>
    public class LoggingTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        readonly StringWriter output = new StringWriter();
        readonly TextWriterTraceListener listener;

        public LoggingTests()
        {
            // The output window of the host is what the Debug listeners receive.
            listener = new TextWriterTraceListener(output);
            Debug.Listeners.Add(listener);
            ApplicationTests.ReopenSwitches();
        }

        public void Dispose()
        {
            Debug.Listeners.Remove(listener);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Garvetra VDC", true))
                foreach (string name in new[] { "tracetest_on", "tracetest_off" })
                    key.DeleteValue(name, false);
            ApplicationTests.ReopenSwitches();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TracesFollowTheirRegistrySwitch()
        {
            DevelopmentSpeedUpHelpers.SetValue("tracetest_on", "1");
            DevelopmentSpeedUpHelpers.SetValue("tracetest_off", "0");
            FileLogger.TraceLine("tracetest_on", "OnListChanged, type:", "ItemAdded");
            FileLogger.TraceLine("tracetest_on", "OnListChanged, type:", "Reset");
            FileLogger.TraceLine("tracetest_off", "switched off");
            FileLogger.TraceLine("tracetest_unset", "off by default");
            // Lines traced under the enabled switch carry a running number in brackets, 0 and then
            // 1.
            Assert.Matches(@"\(\d+\): \[0\] OnListChanged, type: ItemAdded", output.ToString());
            Assert.Matches(@"\(\d+\): \[1\] OnListChanged, type: Reset", output.ToString());
            // Neither the switch set to "0" nor the one never set writes anything, and the word
            // "off" appears only in those two messages.
            Assert.DoesNotContain("off", output.ToString());
        }

        [Fact]
        public void ErrorGoesToTheApplicationEventLog()
        {
            // The local: type makes mono keep event log entries as files under dir, so the entry
            // written can be read straight back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                Logger.Error("Error while storing token cache: denied");
                using (var log = new EventLog("Application"))
                {
                    // The newest entry is the last one enumerated.
                    var entry = log.Entries.Cast<EventLogEntry>().Last();
                    Assert.Equal("Error while storing token cache: denied", entry.Message);
                    Assert.Equal(EventLogEntryType.Error, entry.EntryType);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }
    }
}
