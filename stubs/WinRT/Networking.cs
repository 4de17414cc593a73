// Stand-in for the Windows Runtime host, not the real platform: the push channel (its URI from
// WINRT_PUSH_CHANNEL_URI) and the connectivity profile (online unless WINRT_OFFLINE=1).
using System;
using System.Threading.Tasks;

namespace Windows.Networking.PushNotifications
{
    public sealed class PushNotificationChannel
    {
        internal PushNotificationChannel(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public static class PushNotificationChannelManager
    {
        public static Task<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync() =>
            Task.FromResult(new PushNotificationChannel(Environment.GetEnvironmentVariable("WINRT_PUSH_CHANNEL_URI") ?? "https://push.stand-in.invalid/channel/1"));
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        None = 0,
        LocalAccess = 1,
        ConstrainedInternetAccess = 2,
        InternetAccess = 3,
    }

    public sealed class ConnectionProfile
    {
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() => NetworkConnectivityLevel.InternetAccess;
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// Null when offline, as on Windows with no connection.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile() =>
            Environment.GetEnvironmentVariable("WINRT_OFFLINE") == "1" ? null : new ConnectionProfile();
    }
}
