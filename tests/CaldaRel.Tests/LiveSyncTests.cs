using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using CaldaRel.MagnetLive;
using CaldaRel.SSO;
using CaldaRel.Topics;
using Microsoft.Win32;
using TopicFormatNS;
using TopicSync = CaldaRel.MagnetLive.TopicSync;
using VdcModuleCollaboration;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// The Live token, the token cache, the Live topic API and the background topic sync, against the
    /// stand-in service that the registry value LiveUrl points at.
    /// </summary>
    public class LiveSyncTests : IClassFixture<LiveServiceFixture>, IDisposable
    {
        /// <summary>
        /// One service process serves every test of the class, through IClassFixture.
        /// </summary>
        private readonly LiveServiceFixture service;
        /// <summary>
        /// Field initializers run before the constructor body, so this is read before the
        /// constructor overwrites LiveUrl; if it is null, Dispose deletes the value instead of
        /// writing one.
        /// </summary>
        private readonly string oldLiveUrl = RegistryHelper.GetApplicationRegValue("LiveUrl");
        /// <summary>
        /// Null when TZ was unset; SetZone(null) then removes the variable again.
        /// </summary>
        private readonly string oldZone = Environment.GetEnvironmentVariable("TZ");
        /// <summary>
        /// Put back in Dispose only when StartSync replaced it.
        /// </summary>
        private readonly SynchronizationContext oldContext = SynchronizationContext.Current;
        private readonly LoopContext loop = new LoopContext();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test's topics sit under their own
        /// code on the shared service.
        /// </summary>
        private readonly string qr = "qr-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Set by StartSync; Dispose makes a new project and restores the context only when this is
        /// set.
        /// </summary>
        private bool syncStarted;
        /// <summary>
        /// Closed in Dispose; Close makes the listener thread's GetContext throw, which ends that
        /// thread.
        /// </summary>
        private readonly List<HttpListener> servers = new List<HttpListener>();
        /// <summary>
        /// Incremented from listener threads with Interlocked; tests poll it through PumpUntil.
        /// </summary>
        private int served;

        public LiveSyncTests(LiveServiceFixture service)
        {
            this.service = service;
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            // Without the trailing slash, which GetEndPointUrl adds.
            SetRegValue("LiveUrl", service.BaseUri.AbsoluteUri.TrimEnd('/'));
        }

        public void Dispose()
        {
            // The echo servers stop before LiveUrl goes back to the value saved at construction.
            servers.ForEach(server => server.Close());
            SetRegValue("LiveUrl", oldLiveUrl);
            SetZone(oldZone);
            if (syncStarted)
            {
                // The new project is made while LoopContext is still current, and only then is the
                // old context restored.
                VdcProject.Instance.NewProject();
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        private static void SetRegValue(string name, string value)
        {
            RegistryKey key = null;
            // The test fails outright if the application key cannot be opened.
            Assert.True(RegistryHelper.OpenApplicationRegKey(ref key));
            using (key)
            {
                if (value == null)
                {
                    // With throwOnMissingValue false, deleting an absent value does nothing.
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        /// <summary>
        /// Moves the local time of this process as a change of time zone would.
        /// </summary>
        private static void SetZone(string zone)
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            // TimeZoneInfo caches the local zone, so without clearing the cache the new TZ would
            // not change local times.
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Fails instead of hanging when a request does not come back.
        /// </summary>
        private static T Within<T>(Func<Task<T>> call)
        {
            // Task.Run starts the call with no synchronization context, so its awaits resume on
            // pool threads. Running it here would post them to LoopContext, which runs nothing
            // while this thread blocks in Wait.
            var task = Task.Run(call);
            Assert.True(task.Wait(10000), "no answer within 10 s");
            // A failure in the call surfaces here as an AggregateException.
            return task.Result;
        }

        /// <summary>
        /// A new project with Live sync on, its timer on this thread as on the host's UI thread.
        /// </summary>
        private VdcProject StartSync()
        {
            // Set first so that Dispose cleans up even if a later step throws.
            syncStarted = true;
            SynchronizationContext.SetSynchronizationContext(loop);
            // The host's message loop runs before the project is made; under Mono a WinForms timer
            // started on a thread without a message queue never ticks.
            Application.DoEvents();
            var project = VdcProject.Instance;
            project.NewProject();
            // The same code as the direct TopicSync calls use, so the sync sees the topics those
            // calls add.
            project.MagnetLiveProjectInfo.QrCode = qr;
            project.MagnetLiveProjectInfo.EnabledTopicsSync = true;
            return project;
        }

        /// <summary>
        /// Runs the message loop, with what is posted back to this thread, until done holds or the timeout passes.
        /// </summary>
        private bool PumpUntil(Func<bool> done, int seconds = 10)
        {
            // UtcNow keeps the deadline fixed while a test changes the time zone during the pump.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }

                // Lets the WinForms timer tick and run its handler on this thread.
                Application.DoEvents();
                // Work posted while draining is queued behind and run in the same pass.
                while (loop.Posted.TryDequeue(out var posted))
                {
                    posted();
                }

                Thread.Sleep(20);
            }

            return true;
        }

        /// <summary>
        /// The UI thread's context: awaits in the timer's handler go on on the thread that pumps. Mono's
        /// WindowsFormsSynchronizationContext posts to the thread that first made one, which need not be this one.
        /// </summary>
        private sealed class LoopContext : SynchronizationContext
        {
            /// <summary>
            /// A ConcurrentQueue, because Post may be called from pool threads while this thread
            /// dequeues.
            /// </summary>
            public readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));
        }

        /// <summary>
        /// Points LiveUrl at a server of the test's own that answers every request with the status and
        /// content type, its body the request's body, and counts the requests in served.
        /// </summary>
        private void ServeEcho(int status, string contentType)
        {
            int port = LiveServiceFixture.FreePort();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            servers.Add(server);
            // A background thread, so a server left open cannot keep the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = server.GetContext();
                        // Counted before the answer, so served > 0 means a request reached the
                        // server, whatever its status.
                        Interlocked.Increment(ref served);
                        context.Response.StatusCode = status;
                        context.Response.ContentType = contentType;
                        // The echoed body means AddTopicAsync gets back the very topic JSON it
                        // sent.
                        context.Request.InputStream.CopyTo(context.Response.OutputStream);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Close ends the wait.
                }
            }) { IsBackground = true }.Start();
            // No trailing slash, as in the constructor.
            SetRegValue("LiveUrl", $"http://127.0.0.1:{port}");
        }

        [Fact]
        public async Task LiveTokenFromTheSignInCode()
        {
            Assert.Equal(service.BaseUri.AbsoluteUri + "api/v1/models", MagnetLiveHelper.GetEndPointUrl("api/v1/models"));
            Assert.True(MagnetLiveHelper.ExportIsEnabled);

            // Signs in by password flow, then trades the access token for a code meant for the
            // Live client.
            var context = new AuthenticationContext { AuthenticationUri = new Uri(service.BaseUri, "oauth2/"), ClientId = Configuration.Current.ClientId, ClientSecret = Configuration.Current.ClientSecret };
            var signedIn = await context.PasswordFlowAsync(LiveServiceFixture.User, LiveServiceFixture.Password);
            string code = await context.TransferTokenAsync(signedIn.AccessToken, Configuration.Current.LiveServiceClientId);
            // The first exchange of the code yields a token.
            Assert.False(string.IsNullOrEmpty(await MagnetLiveHelper.GetLiveAccessToken(code)));
            // A refused code gives no token.
            Assert.Null(await MagnetLiveHelper.GetLiveAccessToken(code));
        }

        [Fact]
        public void TokenCacheStoreThenLoad()
        {
            string old = RegistryHelper.GetApplicationRegValue("TokenCache");
            try
            {
                TokenCache.SSORefreshToken = "sso refresh";
                TokenCache.MERefreshToken = "me refresh";
                TokenCache.Username = LiveServiceFixture.User;
                TokenCache.LiveAccesToken = "live";
                TokenCache.Store();
                // The stored registry value does not hold the refresh token in plain text.
                Assert.DoesNotContain("sso refresh", RegistryHelper.GetApplicationRegValue("TokenCache"));

                // Cleared so that only Load can bring the values back.
                TokenCache.SSORefreshToken = TokenCache.MERefreshToken = TokenCache.Username = TokenCache.LiveAccesToken = null;
                TokenCache.Load();
                // The Live access token comes back null, so it does not survive Store and Load.
                Assert.Equal(new[] { "sso refresh", "me refresh", LiveServiceFixture.User, null },
                    new[] { TokenCache.SSORefreshToken, TokenCache.MERefreshToken, TokenCache.Username, TokenCache.LiveAccesToken });
            }
            finally
            {
                // Puts the user's real token cache back even when an assertion failed.
                SetRegValue("TokenCache", old);
            }
        }

        [Fact]
        public void TopicsAddListUpdateDelete()
        {
            var topic = new Topic { Heading = "Leak", Text = "Pipe", Description = "Level 2" };
            topic.Comments.Add(new Comment { Text = "Seen on site" });
            var added = Within(() => TopicSync.AddTopicAsync(topic, qr));
            Assert.NotEqual(0, added.LiveDbId);
            // The round trip keeps the id, text, description, both times and the comment.
            Assert.Equal(new object[] { topic.Id, "Pipe", "Level 2", topic.Modified, topic.Posted, "Seen on site" },
                new object[] { added.Id, added.Text, added.Description, added.Modified, added.Posted, added.Comments.Single().Text });

            added.Heading = "Leak fixed";
            Assert.Equal("Leak fixed", Within(() => TopicSync.UpdateTopicAsync(added, qr)).Heading);
            // A Topic with no heading reaches the list as "New topic".
            var other = Within(() => TopicSync.AddTopicAsync(new Topic(), qr));
            Assert.Equal(new[] { "Leak fixed", "New topic" }, Within(() => TopicSync.GetAllTopicsAsync(qr)).Keys.Select(t => t.Heading));

            // Each delete gives its connection back, so the requests after them still get through.
            Assert.True(Within(() => TopicSync.DeleteTopicAsync(added, qr)));
            Assert.True(Within(() => TopicSync.DeleteTopicAsync(other, qr)));
            Assert.Empty(Within(() => TopicSync.GetAllTopicsAsync(qr)));
        }

        [Fact]
        public void AddAnsweredAsJsonWithACharsetSucceeds()
        {
            ServeEcho(201, "application/json; charset=utf-8");
            var topic = new Topic { Heading = "Leak" };
            // With status 201 and a charset parameter in the content type, the echoed topic still
            // parses, so its Id matches.
            Assert.Equal(topic.Id, Within(() => TopicSync.AddTopicAsync(topic, qr)).Id);
        }

        [Fact]
        public void SyncPushesPullsAndDeletes()
        {
            var project = StartSync();
            var local = new Topic { Heading = "Local" };
            project.Store.Add(local);
            // Tells the sync manager of the new topic; it has been pushed once the service has
            // assigned a LiveDbId.
            project.MagnetLiveSyncManager.TopicAdded(local);
            Assert.True(PumpUntil(() => local.LiveDbId != 0));
            Assert.Equal(local.Id, Within(() => TopicSync.GetAllTopicsAsync(qr)).Keys.Single().Id);

            var remote = Within(() => TopicSync.AddTopicAsync(new Topic { Heading = "Remote" }, qr));
            // Server side only: the next pull must drop the local copy and bring in the remote
            // topic.
            Assert.True(Within(() => TopicSync.DeleteTopicAsync(local, qr)));
            Assert.True(PumpUntil(() => project.Topics.Select(t => t.Id).SequenceEqual(new[] { remote.Id })));
        }

        [Fact]
        public void AttributeTypeNeitherNameNorJsonReadsAsText()
        {
            var model = TopicSync.TopicToDataModel(new Topic());
            model.Attributes = new[] { new TopicSync.TopicAttributeDataModel { Id = 1, Name = "Note", Type = "Memo", Value = "Call back" } };
            var attribute = TopicSync.DataModelToTopic(model).Attributes.Single();
            Assert.Equal(TopicAttribute.Types.Text, attribute.Type);
            Assert.Equal("Call back", attribute.StringValue);
        }

        [Fact]
        public void SyncTakesTheAttributeLayoutOfRemoteTopics()
        {
            var project = StartSync();
            // Another client whose topics carry a Cost column.
            var cost = new TopicAttributeFormat { columnName = "Cost", columnType = "Number", valueEnums = new List<EnumValueInfo>() };
            // The column is known only while the priced topic is sent, so its attribute is
            // serialized; removing it leaves the project without the column.
            project.TopicFormat.topicAttributeFormat.Add(cost);
            var priced = new Topic { Heading = "Priced" };
            priced.Attributes.Add(new TopicAttribute(priced) { Name = "Cost", Type = TopicAttribute.Types.Number, DoubleValue = 1.5 });
            Within(() => TopicSync.AddTopicAsync(priced, qr));
            project.TopicFormat.topicAttributeFormat.Remove(cost);

            Assert.True(PumpUntil(() => project.Topics.Any()));
            Assert.Equal(1.5, project.Topics.Single().Attributes.Single().DoubleValue);
            // The pull adds the remote column to the project's attributes as well as to its
            // format.
            Assert.Equal("Cost Number", string.Join(";", project.TopicAttributes.Select(a => a.Name + " " + a.Type)));
            Assert.Equal("Cost", project.TopicFormat.topicAttributeFormat.Single().columnName);
        }

        [Fact]
        public void FormatChangedLocallyIsPushedBeforeTheNextPull()
        {
            var project = StartSync();
            Within(() => TopicSync.AddTopicAsync(new Topic { Heading = "Leak" }, qr));
            Assert.True(PumpUntil(() => project.Topics.Any()));

            // The user adds a column while the service fails.
            ServeEcho(500, "application/json");
            // Both the attribute list and the format gain the column before the change is
            // signalled.
            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            project.TopicAttributes.SyncTopicFormat(false);
            project.MagnetLiveSyncManager.TopicFormatChanged();
            // At least one push reached the failing server.
            Assert.True(PumpUntil(() => served > 0));

            // With the service back, the topic goes out with the column, which is not taken back.
            SetRegValue("LiveUrl", service.BaseUri.AbsoluteUri.TrimEnd('/'));
            // Each check fetches the server's topics anew, until the topic there carries an
            // attribute.
            Assert.True(PumpUntil(() => Within(() => TopicSync.GetAllTopicsAsync(qr)).Keys.Single().Attributes.Any()));
            Assert.Equal("Cost", project.TopicFormat.topicAttributeFormat.Single().columnName);
        }

        [Fact]
        public void NewerCopyWinsAfterTheClockIsSetBack()
        {
            SetZone("UTC");
            var project = StartSync();
            // The server copy is stamped one hour ago. For A the local copy is stamped now, so it
            // is newer; for B it is two hours ago, so it is older.
            Action<string, int> pair = (name, localHoursAgo) =>
            {
                var onServer = new Topic { Heading = "Server " + name };
                onServer.UpdateModified(DateTime.UtcNow.AddHours(-1));
                var local = Within(() => TopicSync.AddTopicAsync(onServer, qr));
                local.Heading = "Local " + name;
                local.UpdateModified(DateTime.UtcNow.AddHours(-localHoursAgo));
                project.Store.Add(local);
            };
            pair("A", 0);
            pair("B", 2);

            // The local clock goes back five hours; the sync goes on and compares the times in UTC.
            SetZone("Etc/GMT+5");
            // The server copy of B replaces the older local one, while A keeps its local heading.
            Assert.True(PumpUntil(() => project.Topics.Any(t => t.Heading == "Server B")));
            Assert.Equal(new[] { "Local A", "Server B" }, project.Topics.Select(t => t.Heading).OrderBy(h => h));
        }

        [Fact]
        public void CollaborationCommentKeepsAuthorAndText()
        {
            // The author and text attributes of a Check element become the comment's Author and
            // Text.
            var comment = XElement.Parse("<Checks><Check id=\"7\" author=\"ann\" text=\"Pipe leaks\" /></Checks>").DeserializeToList<VdcInterfaces.Comment>().Single();
            Assert.Equal("ann Pipe leaks", comment.Author + " " + comment.Text);
        }
    }
}
