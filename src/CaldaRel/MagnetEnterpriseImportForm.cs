namespace CaldaRel
{
    public class MagnetEnterpriseImportForm
    {
        /// <summary>
        /// Maps an entry of MagnetEnterpriseProjectInfo.importedFiles (a remote path, "/" or "\\"
        /// separated) to the path of its local copy relative to the project's MagnetEnterprise
        /// folder.
        /// </summary>
        public static string remapRemoteToLocalPath(string remotePath)
        {
            return remotePath.Replace('/', '\\').TrimStart('\\');
        }
    }
}
