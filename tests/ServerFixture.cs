using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CrmServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The stand-in servers, started in-process on free ports with the README's sample data.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        public StandIn Server { get; private set; }

        public async Task InitializeAsync()
        {
            int[] ports = Enumerable.Range(0, 5).Select(_ =>
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }).ToArray();
            Server = await StandIn.StartAsync(Path.Combine(AppContext.BaseDirectory, "sample-data.json"), ports);
            // The app's settings and local folder, for the tests that run the app's classes in this process.
            Environment.SetEnvironmentVariable("WINRT_LOCALSTATE", Directory.CreateTempSubdirectory("crmfield-tests").FullName);
            var settings = Windows.Storage.ApplicationData.Current.LocalSettings.Values;
            settings["CrmServerUrl"] = Server.OrganizationServiceUrl("fed");
            settings["CrmUserName"] = "alice@contoso.com";
            settings["CrmPassword"] = "alice-pass";
            settings["GeocodeServiceUrl"] = Server.GeocodeServiceUrl;
            // The app's one connection is made as on its UI thread, where its metadata events follow its subscriptions.
            await Serially(CRMField.Win8App.Common.CrmContextManager.GetConnectionAsync).Unwrap();
        }

        public Task DisposeAsync() => Server.StopAsync();

        public Uri Url(string mode) => new Uri(Server.OrganizationServiceUrl(mode));

        private static readonly TaskScheduler OneAtATime = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;

        /// <summary>
        /// Runs the action as one work item of a serial scheduler, as on the app's UI thread: what
        /// it starts, such as a metadata load, continues only after it has subscribed.
        /// </summary>
        public static Task<T> Serially<T>(Func<T> action) => Task.Factory.StartNew(action, System.Threading.CancellationToken.None, TaskCreationOptions.None, OneAtATime);

        /// <summary>
        /// Subscribes, starts, and returns the first event's arguments.
        /// </summary>
        public static async Task<T> Event<T>(Action<EventHandler<T>> subscribe, Action start) => (await Events(subscribe, start, 1))[0];

        /// <summary>
        /// Subscribes, starts, and returns the first count events' arguments in the order raised.
        /// </summary>
        public static async Task<T[]> Events<T>(Action<EventHandler<T>> subscribe, Action start, int count)
        {
            var raised = new System.Collections.Concurrent.ConcurrentQueue<T>();
            var completion = new TaskCompletionSource<T[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((sender, e) =>
            {
                raised.Enqueue(e);
                if (raised.Count >= count)
                {
                    completion.TrySetResult(raised.Take(count).ToArray());
                }
            });
            start();
            return await completion.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
    }

    [CollectionDefinition("server")]
    public sealed class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
