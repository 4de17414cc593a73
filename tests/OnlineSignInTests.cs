/*
 * Runs the sign-in flows of OrganizationServiceConfiguration against the test server's LiveId and
 * online-federation modes. Configurations come from MetadataTests.Configuration. Each operation is
 * started and its completion event awaited through the statically imported Event and Events
 * helpers, which also supply Credentials and Issuer. The tests cover device-then-user sign-in,
 * identity-provider lookup by user domain, managed, federated and token-exchange sign-in, and the
 * errors reported for wrong passwords or unknown domains.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Xunit;
using static Tests.ServerFixture;
using static Tests.SignInTests;

namespace Tests
{
    [Collection("server")]
    public sealed class OnlineSignInTests
    {
        private readonly ServerFixture _fixture;

        public OnlineSignInTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Cast to the concrete type to reach its sign-in methods and completion events.
        /// </summary>
        private async Task<OrganizationServiceConfiguration> Configuration(string mode) =>
            (OrganizationServiceConfiguration)await MetadataTests.Configuration<IOrganizationService>(_fixture.Url(mode));

        /// <summary>
        /// Subscribes the helper's handler to AuthenticationComplete first, then starts the
        /// sign-in, and resolves with the raised event's arguments.
        /// </summary>
        private static Task<AuthenticationCompletedEventArgs> Authenticate(OrganizationServiceConfiguration configuration, AuthenticationCredentials credentials) =>
            Event<AuthenticationCompletedEventArgs>(h => configuration.AuthenticationComplete += h, () => configuration.Authenticate(credentials));

        [Fact]
        public async Task LiveIdDeviceThenUserSignIn()
        {
            OrganizationServiceConfiguration configuration = await Configuration("live");
            // The device signs in first with its own credentials, and its token must come from the
            // LiveId root.
            SignOnCompletedEventArgs device = await Event<SignOnCompletedEventArgs>(h => configuration.DeviceSignInComplete += h,
                () => configuration.AuthenticateDevice(Credentials("11standindevice", "device-pass")));
            Assert.Equal(_fixture.Server.LiveIdRoot, Issuer(device.Result));

            // The user sign-in is given the device token from the previous step.
            SignOnCompletedEventArgs user = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.Authenticate(Credentials("alice@contoso.com", "alice-pass"), device.Result));
            // The user name is read from the last descendant element of the returned token XML.
            Assert.Equal("alice@contoso.com", user.Result.RequestedSecurityToken.SecurityTokenXml.Descendants().Last().Value);
        }

        [Fact]
        public async Task LiveIdAuthenticateSignsTheDeviceInFirst()
        {
            OrganizationServiceConfiguration configuration = await Configuration("live");
            var device = new AuthenticationCredentials { ClientCredentials = Credentials("11standindevice", "device-pass") };

            // With device credentials as supporting credentials, a single Authenticate call must
            // sign the device in as well.
            AuthenticationCompletedEventArgs completed = await Authenticate(configuration, new AuthenticationCredentials { ClientCredentials = Credentials("alice@contoso.com", "alice-pass"), SupportingCredentials = device });
            Assert.Equal(_fixture.Server.LiveIdRoot, Issuer(completed.Result.SecurityTokenResponse));
            var proxy = new OrganizationServiceProxy(configuration, completed.Result);
            // The issued token must be accepted by the server for an update through a proxy.
            await proxy.UpdateAsync(new Entity("serviceappointment") { Id = new Guid("5a000000-0000-0000-0000-000000000001") });

            // A wrong password is reported through the event as a FaultException with no result,
            // not thrown.
            AuthenticationCompletedEventArgs wrong = await Authenticate(configuration, new AuthenticationCredentials { ClientCredentials = Credentials("alice@contoso.com", "wrong"), SupportingCredentials = device });
            Assert.IsType<FaultException>(wrong.Error);
            Assert.Null(wrong.Result);
        }

        [Theory]
        [InlineData("alice@contoso.com", IdentityProviderType.OrgId)]
        [InlineData("bob@fabrikam.com", IdentityProviderType.ADFS)]
        public async Task IdentityProviderByDomain(string user, IdentityProviderType expected)
        {
            OrganizationServiceConfiguration configuration = await Configuration("online");
            // The identity provider is chosen by the domain of the user name.
            IdentityProvidersLoadCompletedEventArgs loaded = await Event<IdentityProvidersLoadCompletedEventArgs>(h => configuration.IdentityProviderLoaded += h, () => configuration.GetIdentityProvider(user));

            Assert.Equal(expected, loaded.Result.IdentityProviderType);
            // OrgId users are served by the OrgId root, and ADFS users by their home STS root.
            Assert.Equal(new Uri(expected == IdentityProviderType.OrgId ? _fixture.Server.OrgIdRoot : _fixture.Server.HomeStsRoot), loaded.Result.ServiceUrl);
        }

        [Fact]
        public async Task EachIdentityProviderLookupIsRaisedOnceForItsOwnUser()
        {
            OrganizationServiceConfiguration configuration = await Configuration("online");
            var raised = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // This extra handler records every raised event, so the assert below catches
            // duplicated or mismatched raises.
            configuration.IdentityProviderLoaded += (s, e) => raised.Enqueue(e.UserPrincipalName);
            string[] users = { "alice@contoso.com", "bob@fabrikam.com", "alice@contoso.com" };
            foreach (string user in users)
            {
                await Event<IdentityProvidersLoadCompletedEventArgs>(h => configuration.IdentityProviderLoaded += h, () => configuration.GetIdentityProvider(user));
            }

            // Exactly three events, in request order, each naming its own user, including the
            // repeated lookup.
            Assert.Equal(users, raised);
        }

        [Fact]
        public async Task UnknownDomainComesBackAsError()
        {
            OrganizationServiceConfiguration configuration = await Configuration("online");
            // A domain the server does not know comes back as an error with no result.
            IdentityProvidersLoadCompletedEventArgs loaded = await Event<IdentityProvidersLoadCompletedEventArgs>(h => configuration.IdentityProviderLoaded += h, () => configuration.GetIdentityProvider("carol@nowhere.example"));

            Assert.NotNull(loaded.Error);
            Assert.Null(loaded.Result);
        }

        [Fact]
        public async Task OnlineFederationManagedFederatedAndTokenSignIn()
        {
            OrganizationServiceConfiguration configuration = await Configuration("online");
            // A managed user's token is issued directly by OrgId.
            AuthenticationCompletedEventArgs managed = await Authenticate(configuration, new AuthenticationCredentials { ClientCredentials = Credentials("alice@contoso.com", "alice-pass") });
            Assert.Equal(_fixture.Server.OrgIdRoot, Issuer(managed.Result.SecurityTokenResponse));

            // A federated user first gets a token from the home STS, which OrgId then exchanges
            // for the final token naming that user.
            AuthenticationCompletedEventArgs federated = await Authenticate(configuration, new AuthenticationCredentials { ClientCredentials = Credentials("bob@fabrikam.com", "bob-pass") });
            Assert.Equal(_fixture.Server.OrgIdRoot, Issuer(federated.Result.SecurityTokenResponse));
            Assert.Equal(_fixture.Server.HomeStsRoot, Issuer(federated.Result.SupportingCredentials.SecurityTokenResponse));
            Assert.Equal("bob@fabrikam.com", federated.Result.SecurityTokenResponse.RequestedSecurityToken.SecurityTokenXml.Descendants().Last().Value);

            // With only a token supplied, the same credentials object is returned as the
            // supporting credentials of the exchanged result.
            var tokenCredentials = new AuthenticationCredentials { SecurityTokenResponse = managed.Result.SecurityTokenResponse };
            AuthenticationCompletedEventArgs exchanged = await Authenticate(configuration, tokenCredentials);
            Assert.Same(tokenCredentials, exchanged.Result.SupportingCredentials);
            Assert.Equal(_fixture.Server.OrgIdRoot, Issuer(exchanged.Result.SecurityTokenResponse));

            // Two sign-ins started together: each lookup answers its own user.
            AuthenticationCompletedEventArgs[] both = await Events<AuthenticationCompletedEventArgs>(h => configuration.AuthenticationComplete += h, () =>
            {
                configuration.Authenticate(new AuthenticationCredentials { ClientCredentials = Credentials("alice@contoso.com", "alice-pass") });
                configuration.Authenticate(new AuthenticationCredentials { ClientCredentials = Credentials("bob@fabrikam.com", "bob-pass") });
            }, 2);
            // Results are sorted because completion order is not fixed. A failed sign-in
            // contributes its error message, so the assert shows it.
            Assert.Equal(new[] { "alice@contoso.com", "bob@fabrikam.com" }, both.Select(e => e.Error == null ? e.Result.SecurityTokenResponse.RequestedSecurityToken.SecurityTokenXml.Descendants().Last().Value : e.Error.Message).OrderBy(u => u));
        }

        [Fact]
        public async Task WrongPasswordAtTheHomeRealmEndsTheChain()
        {
            OrganizationServiceConfiguration configuration = await Configuration("online");
            // The home STS rejects the password, and the chain stops with a fault whose message
            // mentions the password and with no result.
            AuthenticationCompletedEventArgs completed = await Authenticate(configuration, new AuthenticationCredentials { ClientCredentials = Credentials("bob@fabrikam.com", "wrong") });

            Assert.Contains("password", Assert.IsType<FaultException>(completed.Error).Message);
            Assert.Null(completed.Result);
        }
    }
}
