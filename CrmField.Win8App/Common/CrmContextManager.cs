/*
 * Builds and caches the app's CRM proxy from three local settings. GetConnectionAsync waits for
 * the service metadata to load, then signs in with the stored user name and password, and wraps
 * the configuration and the returned credentials in an OrganizationServiceProxy held in a static
 * field. Later calls return that same proxy without reading the settings again, so changed
 * settings take effect only in a new process.
 */
using System;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Windows.Storage;

namespace CRMField.Win8App.Common
{
    /// <summary>
    /// The app's one connection to the CRM, from the CrmServerUrl, CrmUserName and CrmPassword
    /// settings: metadata, then sign-in, then a proxy that is kept for later calls.
    /// </summary>
    public static class CrmContextManager
    {
        /// <summary>
        /// Null until one GetConnectionAsync call finishes both steps; a failure in either step
        /// leaves it null, so the next call starts over.
        /// </summary>
        private static OrganizationServiceProxy _connection;

        public static bool IsValid()
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            // A value that is not a string becomes null through the as cast and fails the check,
            // just as an empty one does.
            return !string.IsNullOrEmpty(values["CrmServerUrl"] as string)
                && !string.IsNullOrEmpty(values["CrmUserName"] as string)
                && !string.IsNullOrEmpty(values["CrmPassword"] as string);
        }

        public static async Task<OrganizationServiceProxy> GetConnectionAsync()
        {
            if (_connection != null) return _connection;
            if (!IsValid()) throw new InvalidOperationException("The CRM connection settings CrmServerUrl, CrmUserName and CrmPassword are not set.");

            var values = ApplicationData.Current.LocalSettings.Values;
            var loaded = new TaskCompletionSource<bool>();
            IServiceManagement<IOrganizationService> management = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(
                new Uri((string)values["CrmServerUrl"]), (s, e) => loaded.TrySetResult(true));
            management.MetadataLoadFailure += (s, e) => loaded.TrySetException(e.Error);
            await loaded.Task;

            var signedIn = new TaskCompletionSource<AuthenticationCredentials>();
            management.AuthenticationComplete += (s, e) =>
            {
                if (e.Error != null) signedIn.TrySetException(e.Error);
                else signedIn.TrySetResult(e.Result);
            };
            var credentials = new AuthenticationCredentials { ClientCredentials = new ClientCredentials() };
            credentials.ClientCredentials.UserName.UserName = (string)values["CrmUserName"];
            credentials.ClientCredentials.UserName.Password = (string)values["CrmPassword"];
            // The handler above is attached before this call, so a completion raised at any point
            // afterwards still reaches signedIn.
            management.Authenticate(credentials);
            _connection = new OrganizationServiceProxy(management, await signedIn.Task);
            return _connection;
        }
    }
}
