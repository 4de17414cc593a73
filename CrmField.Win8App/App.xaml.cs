using System;
using CrmField.Win8App.Common;
using CrmField.Win8App.Data;
using Windows.ApplicationModel.Activation;
using Windows.Networking.Connectivity;
using Windows.UI.Popups;
using Windows.UI.Xaml;

namespace CrmField.Win8App
{
    /// <summary>
    /// The application: on launch it loads the appointments (from the cache file, else from the
    /// CRM) and registers the push channel with the CRM.
    /// </summary>
    public sealed partial class App : Application
    {
        public App()
        {
            // The key of the Bing Maps account the map control geocodes with.
            this.Resources["BingMapsApiKey"] = "your-bing-maps-key";
        }

        public static bool IsInternetAvailable()
        {
            ConnectionProfile profile = NetworkInformation.GetInternetConnectionProfile();
            return profile != null && profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
        }

        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            try
            {
                await ActivityDataSource.LoadFromFileOrService("ActivityDataSource.xml");
            }
            catch (Exception ex)
            {
                Exception cause = ex.InnerException ?? ex;
                await new MessageDialog(string.Format("Could not load the appointments. \n{0}", cause.Message)).ShowAsync();
            }

            await WnsChannelManager.SetupChannel();
        }
    }
}
