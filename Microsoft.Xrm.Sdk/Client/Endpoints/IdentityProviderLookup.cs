/*
 * Looks up a user's realm with one HTTP GET and reports the result through an event rather than a
 * return value. The response's NameSpaceType picks the provider: Managed gives OrgId at the given
 * orgIdServiceUrl, and Federated gives ADFS at the root of the realm's STSAuthURL. Each call
 * raises identityProvidersLoaded once if it has subscribers, carrying either a provider or an
 * error.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Microsoft.Xrm.Sdk.Client.Endpoints
{
    /// <summary>
    /// Asks the online provider's home-realm lookup who signs a user in: the online provider
    /// itself for a managed user, the STS of the user's own realm for a federated one.
    /// </summary>
    internal sealed class IdentityProviderLookup
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// One shared instance, so every subscriber sees the outcome of every caller's lookup.
        /// </summary>
        internal static readonly IdentityProviderLookup Instance = new IdentityProviderLookup();

        internal event EventHandler<IdentityProvidersLoadCompletedEventArgs> identityProvidersLoaded;

        internal async Task GetIdentityProviderAsync(Uri lookupRoot, Uri orgIdServiceUrl, string userPrincipalName)
        {
            IdentityProvider identityProvider = null;
            Exception error = null;
            try
            {
                // The relative path resolves against lookupRoot and replaces its last segment
                // unless the root ends in a slash; the login is escaped, so x@y is sent as x%40y.
                XElement realm = XElement.Parse(await Http.GetStringAsync(new Uri(lookupRoot, "GetUserRealm?login=" + Uri.EscapeDataString(userPrincipalName))));
                switch ((string)realm.Element("NameSpaceType"))
                {
                    case "Managed":
                        identityProvider = new IdentityProvider { IdentityProviderType = IdentityProviderType.OrgId, ServiceUrl = orgIdServiceUrl };
                        break;
                    case "Federated":
                        identityProvider = new IdentityProvider { IdentityProviderType = IdentityProviderType.ADFS, ServiceUrl = new Uri((string)realm.Element("STSAuthURL")).GetServiceRoot() };
                        break;
                    default:
                        throw new InvalidOperationException("No identity provider is known for " + userPrincipalName);
                }
            }
            catch (Exception e)
            {
                // Network, parse and unknown-type failures all end here and reach the handler as
                // Error with a null Result.
                error = e;
            }

            EventHandler<IdentityProvidersLoadCompletedEventArgs> handler = this.identityProvidersLoaded;
            if (handler != null)
            {
                handler(this, new IdentityProvidersLoadCompletedEventArgs(error, false, null, identityProvider, userPrincipalName));
            }
        }
    }
}
