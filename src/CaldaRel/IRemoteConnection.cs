/*
 * Abstract contract for a remote service connection. Login runs asynchronously, either with a
 * login and password or with a refresh token, and the result goes to the FuncReportLoginStatus
 * callback as a success flag plus short status text. Callers can query login state, read the
 * refresh token, error and log text, get a remote folder listing, and start a synchronization that
 * is given a parent control and a project-selection callback.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CaldaRel
{
    public abstract class IRemoteConnection
    {
        public abstract string connectUrl { get; set; }

        // @param funcReportLoginStatus: See "FuncReportLoginStatus" delegate-expression
        public delegate void FuncReportLoginStatus(bool bSucceeded, string quickStatusInfo);
        public abstract void asyncLogin(string login, string password, FuncReportLoginStatus funcReportLoginStatus);
        /// <summary>
        /// The overload used to log in again from a stored token, such as the one exposed by
        /// RefreshToken.
        /// </summary>
        public abstract void asyncLogin(string refreshToken, FuncReportLoginStatus funcReportLoginStatus);
        public abstract void logout();
        public abstract bool isLogging();
        public abstract bool isLogged();

        public abstract string RefreshToken { get; }
        public abstract string LastErrorList { get; }
        public abstract string LastLog { get; }

        public abstract FSUtilsNS.FolderListingBase getRemoteFilesystem();
        /// <summary>
        /// The bool result tells whether the synchronization was started.
        /// </summary>
        public abstract bool asyncSynchronize(System.Windows.Forms.Control wndParent, Func<bool> selectProjectDialog);
    }
}
