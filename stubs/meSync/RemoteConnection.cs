// Stands in for the cloud storage plugin (meSync.dll) that LoginUserControl loads: its one
// IRemoteConnection. The storage is a folder of this machine named by connectUrl (a file: URL or a
// path). Only the user and password given in the environment variables MESYNC_USER and
// MESYNC_PASSWORD sign in; with either missing nobody does.
namespace meSync
{
    using CaldaRel;
    using FSUtilsNS;
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public class RemoteConnection : IRemoteConnection
    {
        public const string UserVariable = "MESYNC_USER";
        public const string PasswordVariable = "MESYNC_PASSWORD";

        private readonly object sync = new object();
        private readonly StringBuilder log = new StringBuilder();
        private string errors = string.Empty;
        private volatile bool logging;

        // The session: the signed-in user and the storage folder, both null when logged out.
        private string user;
        private string root;

        public override string connectUrl { get; set; }

        public override void asyncLogin(string login, string password, FuncReportLoginStatus funcReportLoginStatus)
        {
            this.Login(() => IsAccepted(login, password) ? login : null, "Wrong user name or password", funcReportLoginStatus);
        }

        public override void asyncLogin(string refreshToken, FuncReportLoginStatus funcReportLoginStatus)
        {
            this.Login(() => UserOfToken(refreshToken), "The login has expired, please enter the password", funcReportLoginStatus);
        }

        public override void logout()
        {
            lock (this.sync)
            {
                if (this.user != null)
                {
                    this.log.AppendLine($"{this.user} logged out");
                }

                this.user = null;
                this.root = null;
            }
        }

        public override bool isLogging()
        {
            return this.logging;
        }

        public override bool isLogged()
        {
            lock (this.sync)
            {
                return this.user != null;
            }
        }

        /// <summary>
        /// Derived from the user and the accepted password, so it signs in again from another
        /// process until the password changes.
        /// </summary>
        public override string RefreshToken
        {
            get
            {
                lock (this.sync)
                {
                    return this.user != null ? TokenFor(this.user) : null;
                }
            }
        }

        public override string LastErrorList
        {
            get
            {
                lock (this.sync)
                {
                    return this.errors;
                }
            }
        }

        public override string LastLog
        {
            get
            {
                lock (this.sync)
                {
                    return this.log.ToString();
                }
            }
        }

        public override FolderListingBase getRemoteFilesystem()
        {
            lock (this.sync)
            {
                if (this.user == null)
                {
                    throw new InvalidOperationException("Not logged in to the cloud storage");
                }

                return new RemoteFolder(this.root, this.user);
            }
        }

        /// <summary>
        /// The storage is written directly through the remote file system, so once a project is
        /// chosen nothing is left to send.
        /// </summary>
        public override bool asyncSynchronize(Control wndParent, Func<bool> selectProjectDialog)
        {
            if (!this.isLogged())
            {
                lock (this.sync)
                {
                    this.errors = "Not logged in to the cloud storage";
                }

                return false;
            }

            return selectProjectDialog();
        }

        /// <summary>
        /// Checks the storage folder and the user on a worker thread and reports there; a refused
        /// login leaves the connection logged out.
        /// </summary>
        private void Login(Func<string> checkUser, string refusal, FuncReportLoginStatus funcReportLoginStatus)
        {
            this.logging = true;
            string url = this.connectUrl;
            ThreadPool.QueueUserWorkItem(state =>
            {
                string folder = StorageFolder(url);
                string signedIn = folder != null ? checkUser() : null;
                string error = folder == null ? $"Cannot reach the cloud storage at '{url}'" : signedIn == null ? refusal : null;
                lock (this.sync)
                {
                    this.user = signedIn;
                    this.root = signedIn != null ? folder : null;
                    this.errors = error ?? string.Empty;
                    this.log.AppendLine(error ?? $"{signedIn} logged in to {folder}");
                }

                this.logging = false;
                funcReportLoginStatus(signedIn != null, error ?? "Logged in");
            });
        }

        private static string StorageFolder(string url)
        {
            Uri uri;
            if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsFile || !Directory.Exists(uri.LocalPath))
            {
                return null;
            }

            return uri.LocalPath;
        }

        private static bool IsAccepted(string login, string password)
        {
            string acceptedUser = Environment.GetEnvironmentVariable(UserVariable);
            string acceptedPassword = Environment.GetEnvironmentVariable(PasswordVariable);
            return !string.IsNullOrEmpty(acceptedUser) && !string.IsNullOrEmpty(acceptedPassword) &&
                login == acceptedUser && password == acceptedPassword;
        }

        private static string UserOfToken(string refreshToken)
        {
            string acceptedUser = Environment.GetEnvironmentVariable(UserVariable);
            string expected = string.IsNullOrEmpty(acceptedUser) ? null : TokenFor(acceptedUser);
            return expected != null && refreshToken == expected ? acceptedUser : null;
        }

        /// <summary>
        /// HMAC-SHA256 of the user keyed with the accepted password; null while no password is set.
        /// </summary>
        private static string TokenFor(string login)
        {
            string acceptedPassword = Environment.GetEnvironmentVariable(PasswordVariable);
            if (string.IsNullOrEmpty(acceptedPassword))
            {
                return null;
            }

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(acceptedPassword)))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(login))).Replace("-", string.Empty);
            }
        }
    }
}
