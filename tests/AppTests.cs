/*
 * Drives the field-service app against the test server shared by the "server" collection. Some
 * tests launch the built app as a separate dotnet process, passing its local state folder and push
 * channel URI through environment variables. Others call the data source and the push channel
 * manager in-process. Appointment writes a service appointment and its activity party straight
 * into the server's in-memory tables, and Load has the data source read them through a cache file
 * name no earlier call used. Each test then checks the server's records, the grouped items, or the
 * settings and cache files the app wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CrmField.Win8App;
using CrmField.Win8App.Common;
using CrmField.Win8App.Data;
using Microsoft.Xrm.Sdk;
using Windows.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the server fixture with the other classes of the same collection, so xUnit runs those
    /// classes one after another rather than in parallel.
    /// </summary>
    [Collection("server")]
    public sealed class AppTests
    {
        /// <summary>
        /// Holds the test server whose tables the tests seed directly and read back after the app
        /// has talked to it.
        /// </summary>
        private readonly ServerFixture _fixture;

        public AppTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Reads the server's own copy of a record from its table rather than going through the
        /// app, so asserts see what a sync actually wrote.
        /// </summary>
        private Entity Record(string entityName, Guid id) => _fixture.Server.Table(entityName)[id];

        /// <summary>
        /// A service appointment in the CRM with Alice as its resource.
        /// </summary>
        private Guid Appointment(DateTime start, int state = 3)
        {
            // The appointment's id goes both into Id and into the activityid attribute, and the
            // party's activityid refers back to the same value.
            var appointment = new Entity("serviceappointment") { Id = Guid.NewGuid() };
            appointment["activityid"] = appointment.Id;
            appointment["scheduledstart"] = start;
            appointment["statecode"] = new OptionSetValue(state);
            var party = new Entity("activityparty") { Id = Guid.NewGuid() };
            party["activityid"] = appointment.Id;
            // The party points at the first user in the server's user list.
            party["partyid"] = new EntityReference("systemuser", _fixture.Server.Users[0].Id);
            party["participationtypemask"] = 10;
            // Both rows are added while holding the lock on the server's table collection, so
            // other code locking on that collection sees the appointment and its party together or
            // not at all.
            lock (_fixture.Server.Tables)
            {
                _fixture.Server.Table("serviceappointment")[appointment.Id] = appointment;
                _fixture.Server.Table("activityparty")[party.Id] = party;
            }
            return appointment.Id;
        }

        /// <summary>
        /// The fresh GUID in the file name means no cache file of that name exists yet. The result
        /// is taken from the static CurrentDataSource that the load sets.
        /// </summary>
        private static async Task<ActivityDataSource> Load()
        {
            await ActivityDataSource.LoadFromFileOrService("tests-" + Guid.NewGuid() + ".xml");
            return ActivityDataSource.CurrentDataSource;
        }

        /// <summary>
        /// Starts the app as a user would, waits until done(output) holds (3 s when null), then
        /// closes its window.
        /// </summary>
        private static async Task<string> Launch(string localState, Func<string, bool> done, string channelUri = null)
        {
            // Runs the app's own assembly under the dotnet host. Stdin is redirected so closing it
            // can end the app the way closing its window would, and stdout is redirected so dialog
            // text can be watched.
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(App).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["WINRT_LOCALSTATE"] = localState;
            start.Environment["WINRT_PUSH_CHANNEL_URI"] = channelUri ?? "https://push.stand-in.invalid/launch/1";
            var output = new System.Text.StringBuilder();
            using Process app = Process.Start(start);
            // Output lines arrive on another thread, so appends happen under a lock on the
            // builder.
            app.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            app.BeginOutputReadLine();
            // Polls every 100 ms. With done null it runs 30 rounds, about 3 s. Otherwise it runs
            // up to 300 rounds (30 s) and stops as soon as done returns true. Running out of time
            // does not fail here; the caller's later asserts do.
            for (int i = 0; i < (done == null ? 30 : 300) && (done == null || !done(output.ToString())); i++) await Task.Delay(100);
            app.StandardInput.Close();
            // WaitAsync throws a TimeoutException if the app has not exited 30 s after stdin
            // closed.
            await app.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(0, app.ExitCode);
            return output.ToString();
        }

        [Fact]
        public async Task LaunchesCacheAppointmentsAndRegisterThePushChannel()
        {
            // A new temporary folder means the first launch finds no settings file at all.
            string localState = Directory.CreateTempSubdirectory("crmfield-launch").FullName;
            // Without settings the app cannot reach the server and must report this through its
            // dialog text on stdout.
            string output = await Launch(localState, text => text.Contains("[MessageDialog]"));
            Assert.Contains("[MessageDialog] Could not load the appointments.", output);

            string settings = Path.Combine(localState, "settings.json");
            // Writes the app's settings so the next launch signs in to the server's federated
            // endpoint.
            File.WriteAllText(settings, "{\"CrmServerUrl\":\"" + _fixture.Server.OrganizationServiceUrl("fed") + "\",\"CrmUserName\":\"alice@contoso.com\",\"CrmPassword\":\"alice-pass\"}");
            string cache = Path.Combine(localState, "LocalState", "ActivityDataSource.xml");
            // The app's local settings live in settings.json. Waiting for the WnsChannel key to
            // appear there shows the channel registration has finished.
            await Launch(localState, text => File.ReadAllText(settings).Contains("WnsChannel"));
            string cached = File.ReadAllText(cache);
            // The cache must hold the appointment named Boiler service but not the one named
            // Finished repair, so the app caches only some of the server's appointments.
            Assert.Contains("Boiler service", cached);
            Assert.DoesNotContain("Finished repair", cached);
            // Exactly one channel record may carry the first launch's URI.
            Entity channel = Assert.Single(_fixture.Server.Table("fsapp_clientchannel").Values, c => (string)c["fsapp_uri"] == "https://push.stand-in.invalid/launch/1");

            // A plain 3 s launch with the same channel must leave the cache file byte for byte
            // unchanged.
            await Launch(localState, null);
            Assert.Equal(cached, File.ReadAllText(cache));

            await Launch(localState, text => File.ReadAllText(settings).Contains("launch/2"), "https://push.stand-in.invalid/launch/2");
            // Checks the entity instance found earlier, so this passes only if the existing record
            // was changed in place rather than a new one being created.
            Assert.Equal("https://push.stand-in.invalid/launch/2", channel["fsapp_uri"]);
            Assert.DoesNotContain(_fixture.Server.Table("fsapp_clientchannel").Values, c => (string)c["fsapp_uri"] == "https://push.stand-in.invalid/launch/1");
        }

        [Fact]
        public async Task MarkCompleteThenSyncClosesTheAppointment()
        {
            // Two appointments at 9:00 and 16:00 on the same UTC day must land in one group with
            // two items.
            Guid id = Appointment(new DateTime(2027, 2, 1, 9, 0, 0, DateTimeKind.Utc));
            Appointment(new DateTime(2027, 2, 1, 16, 0, 0, DateTimeKind.Utc));
            ActivityDataSource data = await Load();
            ActivityDataGroup day = data.GetGroup(new DateTime(2027, 2, 1, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal(2, day.Items.Count);
            // Guards against the day appearing as two groups.
            Assert.Equal(1, data.Groups.Count(g => g.Date == day.Date));

            // MarkComplete only changes local data; nothing reaches the server until
            // SyncWithService runs.
            data.MarkComplete(data.GetItem(id));
            await data.SyncWithService();

            // After the sync the server's record must hold these state and status option values.
            Assert.Equal(1, ((OptionSetValue)Record("serviceappointment", id)["statecode"]).Value);
            Assert.Equal(8, ((OptionSetValue)Record("serviceappointment", id)["statuscode"]).Value);
            // The completed item leaves the data source, while its day group stays with the other
            // appointment.
            Assert.Null(data.GetItem(id));
            Assert.Single(data.GetGroup(day.Date.Value).Items);
        }

        [Fact]
        public async Task RescheduleMovesBetweenGroupsThenSyncs()
        {
            // The appointment moves from one day at 9:00 to three days later at 11:00.
            Guid id = Appointment(new DateTime(2027, 3, 1, 9, 0, 0, DateTimeKind.Utc));
            ActivityDataSource data = await Load();
            ServiceAppointment appointment = data.GetItem(id);
            ActivityDataGroup oldDay = appointment.Group;
            var newStart = new DateTime(2027, 3, 4, 11, 0, 0, DateTimeKind.Utc);

            data.ReSchedule(appointment, newStart);
            // The old group is emptied but kept in Groups, and the item's Group and the new
            // group's Items must both be updated.
            Assert.Empty(oldDay.Items);
            Assert.Contains(oldDay, data.Groups);
            Assert.Same(data.GetGroup(newStart.Date), appointment.Group);
            Assert.Contains(appointment, appointment.Group.Items);

            await data.SyncWithService();
            // The server's value is converted to UTC before comparing, so a local-kind DateTime
            // from the server still matches.
            Assert.Equal(newStart, ((DateTime)Record("serviceappointment", id)["scheduledstart"]).ToUniversalTime());
            Assert.Equal(newStart.Date, data.GetItem(id).Group.Date);
        }

        [Fact]
        public async Task CacheRoundTripKeepsItemsLinkedToTheirGroups()
        {
            Appointment(new DateTime(2027, 4, 1, 9, 0, 0, DateTimeKind.Utc));
            ActivityDataSource data = await Load();
            // Rescheduling marks the single item dirty before it is saved.
            data.ReSchedule(data.Groups.First().Items.First(), new DateTime(2027, 4, 9, 9, 0, 0, DateTimeKind.Utc));
            await data.SaveToFile();

            // Reloading from the saved file replaces CurrentDataSource with a new instance.
            await ActivityDataSource.LoadFromFileOrService(data.LocalFileName);
            ActivityDataSource cached = ActivityDataSource.CurrentDataSource;
            Assert.NotSame(data, cached);
            Assert.Equal(data.Groups.Select(g => g.Items.Count), cached.Groups.Select(g => g.Items.Count));
            // After reading the file back, each item's Group must be the very group whose Items
            // list holds it.
            Assert.All(cached.Groups, g => Assert.All(g.Items, item => Assert.Same(g, item.Group)));
            // Only the rescheduled item may come back dirty, so the flag survives the file round
            // trip.
            Assert.Single(cached.Groups.SelectMany(g => g.Items), item => item.IsDirty);
        }

        [Fact]
        public async Task ChangedChannelRepointsOnlyTheOldUrisRecords()
        {
            // Works in-process through the app's own connection instead of writing to the tables
            // directly.
            var proxy = await CRMField.Win8App.Common.CrmContextManager.GetConnectionAsync();
            Guid[] ids = new Guid[2];
            for (int i = 0; i < 2; i++)
            {
                var channel = new Entity("fsapp_clientchannel");
                channel["fsapp_uri"] = i == 0 ? "https://push.stand-in.invalid/old" : "https://push.stand-in.invalid/other-device";
                // One record carries the URI stored as this device's channel and one carries
                // another device's URI.
                ids[i] = (await proxy.ExecuteAsync<Microsoft.Xrm.Sdk.Messages.CreateRequest, Microsoft.Xrm.Sdk.Messages.CreateResponse>(new Microsoft.Xrm.Sdk.Messages.CreateRequest { Target = channel })).id;
            }
            // Records the old URI as the channel this app last registered.
            ApplicationData.Current.LocalSettings.Values["WnsChannel"] = "https://push.stand-in.invalid/old";
            // The app reads its push channel URI from this variable, so the next setup sees a
            // changed channel.
            Environment.SetEnvironmentVariable("WINRT_PUSH_CHANNEL_URI", "https://push.stand-in.invalid/new");

            await WnsChannelManager.SetupChannel();

            // Only the record holding the old URI is repointed, the other device's record keeps
            // its URI, and the new URI is stored locally.
            Assert.Equal("https://push.stand-in.invalid/new", Record("fsapp_clientchannel", ids[0])["fsapp_uri"]);
            Assert.Equal("https://push.stand-in.invalid/other-device", Record("fsapp_clientchannel", ids[1])["fsapp_uri"]);
            Assert.Equal("https://push.stand-in.invalid/new", ApplicationData.Current.LocalSettings.Values["WnsChannel"]);
        }

        [Fact]
        public async Task OfflineLeavesTheChannelAndTheCrmAlone()
        {
            // Clears both the stored and the in-memory channel so any change afterwards would come
            // from this setup.
            ApplicationData.Current.LocalSettings.Values["WnsChannel"] = null;
            WnsChannelManager.Channel = null;
            int channels = _fixture.Server.Table("fsapp_clientchannel").Count;
            // This variable makes IsInternetAvailable report false, as the next assert checks.
            Environment.SetEnvironmentVariable("WINRT_OFFLINE", "1");
            try
            {
                Assert.False(App.IsInternetAvailable());
                await WnsChannelManager.SetupChannel();
            }
            finally
            {
                // Cleared in finally so later tests in the same process run online even if setup
                // throws.
                Environment.SetEnvironmentVariable("WINRT_OFFLINE", null);
            }

            Assert.Null(WnsChannelManager.Channel);
            Assert.Null(ApplicationData.Current.LocalSettings.Values["WnsChannel"]);
            // No channel record may be created while offline.
            Assert.Equal(channels, _fixture.Server.Table("fsapp_clientchannel").Count);
        }
    }
}
