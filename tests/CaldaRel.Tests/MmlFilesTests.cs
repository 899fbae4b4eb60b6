/*
 * Checks the cleanup of MmlFiles import sessions: a session folder with a sibling "<session>.txt"
 * marker is deleted along with that marker, while an unmarked session is left alone. NewSession
 * builds a session holding an import folder with its marker file and a texture. It can also add
 * stray files in subfolders, and it writes the sibling marker only when asked to.
 */
using System;
using System.IO;
using Xunit;

namespace CaldaRel.Tests
{
    public class MmlFilesTests
    {
        static string NewSession(bool marked, bool leftoverSubfolder)
        {
            string session = Path.Combine(Path.GetTempPath(), "CyvovoMmlImport", Guid.NewGuid().ToString());
            string import = Path.Combine(session, "import1");
            Directory.CreateDirectory(Path.Combine(import, "textures"));
            File.WriteAllText(Path.Combine(import, MmlFiles.cMarkerFileName), "");
            File.WriteAllText(Path.Combine(import, "textures", "t.png"), "");
            // The stray files lie under the import folder, under its textures folder, and in a
            // folder directly in the session that has no import marker.
            if (leftoverSubfolder)
                foreach (string left in new[] { Path.Combine(import, "left"), Path.Combine(import, "textures", "left"), Path.Combine(session, "unmarked") })
                    File.WriteAllText(Path.Combine(Directory.CreateDirectory(left).FullName, "x.txt"), "");
            if (marked)
                File.WriteAllText(session + ".txt", session);
            return session;
        }

        [Fact]
        public void SessionMarkedAndDeleted()
        {
            string session = MmlFiles.getMmlImportTempRootPathForSession();
            Directory.CreateDirectory(session);
            MmlFiles.markSessionDirectoryForDeleteOnExit();
            Assert.True(File.Exists(session + ".txt"));

            MmlFiles.deleteAllMMlFolders();
            Assert.False(Directory.Exists(session));
            Assert.False(File.Exists(session + ".txt"));
        }

        [Fact]
        public void LeftoverSubfolderDoesNotStopCleanup()
        {
            string withLeftover = NewSession(true, true);
            string other = NewSession(true, false);
            string running = NewSession(false, false);
            try
            {
                MmlFiles.deleteAllMMlFolders();
                Assert.False(Directory.Exists(withLeftover));
                Assert.False(Directory.Exists(other));
                // With no sibling marker, the session counts as still in use by a running process
                // and must survive cleanup.
                Assert.True(Directory.Exists(running));
            }
            finally
            {
                // Only the unmarked session is removed here, since the other two are expected to
                // be gone already.
                Directory.Delete(running, true);
            }
        }
    }
}
