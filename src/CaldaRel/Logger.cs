/*
 * Writes to the Windows Application event log; the static constructor logs a Started entry before
 * the first Error write.
 */
using System.Diagnostics;

namespace CaldaRel
{
	static public class Logger
	{
	    static Logger()
	    {
	        EventLog.WriteEntry("Application", "Started", EventLogEntryType.Information);
	    }

	    public static void Error(string message)
	    {
	        EventLog.WriteEntry("Application", message, EventLogEntryType.Error);
	    }
	}
}
