/*
 * Checks how service configurations are built from a CRM endpoint's published metadata, using the
 * test server in its four authentication modes. Configuration creates a configuration on the
 * fixture's serialized path and ties both the loaded callback and the failure event to one
 * TaskCompletionSource. It then waits up to 30 s. The tests inspect the authentication type,
 * service and issuer endpoints and policy, and for bad addresses check that a failure event is
 * raised instead of an exception being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Client.Policy;
using Microsoft.Xrm.Sdk.Client.Protocols.WSTrust;
using Microsoft.Xrm.Sdk.Discovery;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public sealed class MetadataTests
    {
        /// <summary>
        /// Gives access to the server's per-mode URLs and to the issuer roots the endpoints are
        /// compared with.
        /// </summary>
        private readonly ServerFixture _fixture;

        public MetadataTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Internal so the sign-in tests can reuse it. The loaded callback goes to the factory and
        /// the failure handler is attached inside the same Serially callback, before the
        /// configuration is handed back. RunContinuationsAsynchronously keeps the awaiting test
        /// from continuing on the thread that raised the event.
        /// </summary>
        internal static async Task<IServiceConfiguration<TService>> Configuration<TService>(Uri url)
        {
            var loaded = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            IServiceConfiguration<TService> configuration = await ServerFixture.Serially(() =>
            {
                IServiceConfiguration<TService> created = ServiceConfigurationFactory.CreateConfiguration<TService>(url, (sender, e) => loaded.TrySetResult(sender));
                created.MetadataLoadFailure += (sender, e) => loaded.TrySetException(e.Error);
                return created;
            });
            // A load failure surfaces here as the event's exception. WaitAsync throws a
            // TimeoutException if neither event arrives within 30 s.
            Assert.Same(configuration, await loaded.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            return configuration;
        }

        [Theory]
        [InlineData("ad", AuthenticationProviderType.ActiveDirectory)]
        [InlineData("fed", AuthenticationProviderType.Federation)]
        [InlineData("live", AuthenticationProviderType.LiveId)]
        [InlineData("online", AuthenticationProviderType.OnlineFederation)]
        public async Task MetadataLoadsPerMode(string mode, AuthenticationProviderType expected)
        {
            IServiceConfiguration<IOrganizationService> configuration = await Configuration<IOrganizationService>(_fixture.Url(mode));

            Assert.Equal(expected, configuration.AuthenticationType);
            // Each mode publishes exactly one service endpoint, and it becomes the current one.
            Assert.Equal(_fixture.Url(mode), Assert.Single(configuration.ServiceEndpoints.Values).Address.Uri);
            Assert.Equal(_fixture.Url(mode), configuration.CurrentServiceEndpoint.Address.Uri);
            // Active Directory mode has no token issuer, so the issuer checks below do not apply.
            if (mode == "ad")
            {
                Assert.Null(configuration.CurrentIssuer);
                Assert.Empty(configuration.IssuerEndpoints);
                return;
            }

            // Picks the issuer root by mode: the federation STS, the LiveId service, or the OrgId
            // service for online.
            string issuerRoot = mode == "fed" ? _fixture.Server.StsRoot : mode == "live" ? _fixture.Server.LiveIdRoot : _fixture.Server.OrgIdRoot;
            Assert.StartsWith(issuerRoot, configuration.CurrentIssuer.IssuerAddress.Uri.AbsoluteUri);
            Assert.Equal(TokenServiceCredentialType.Username, configuration.CurrentIssuer.CredentialType);
            Assert.StartsWith(issuerRoot, configuration.IssuerEndpoints.GetIssuerEndpoint(TokenServiceCredentialType.Username).IssuerAddress.Uri.AbsoluteUri);
            // Federation uses a claims policy with no cross-realm issuers. LiveId and online use
            // an online policy named MBI_SSL, keyed by issuer root. Only online's provider is an
            // OrgId trust configuration.
            if (mode == "fed")
            {
                Assert.IsType<ClaimsPolicyConfiguration>(configuration.PolicyConfiguration);
                Assert.Empty(configuration.CrossRealmIssuerEndpoints);
            }
            else
            {
                var policy = Assert.IsAssignableFrom<OnlinePolicyConfiguration>(configuration.PolicyConfiguration);
                Assert.Equal("MBI_SSL", policy.Policy);
                Uri root = new Uri(issuerRoot);
                Assert.Equal(mode == "online", policy.OnlineProviders[root] is OrgIdentityProviderTrustConfiguration);
                Assert.NotNull(configuration.CrossRealmIssuerEndpoints[root].GetIssuerEndpoint(TokenServiceCredentialType.Username));
            }

            // The current endpoint's binding stays callable: the federation service answers it (with a fault, as no token is sent).
            var proxy = new OrganizationServiceProxy((IServiceManagement<IOrganizationService>)configuration, null);
            await Assert.ThrowsAsync<System.ServiceModel.FaultException>(() => proxy.UpdateAsync(new Entity("account") { Id = Guid.NewGuid() }));
        }

        [Fact]
        public async Task IssuersAreClassifiedByPathAndPreferWSTrust13()
        {
            IssuerEndpointDictionary issuers = (await Configuration<IOrganizationService>(_fixture.Url("fed"))).IssuerEndpoints;

            // The federated endpoint lists six issuers, two of them on WS-Trust Feb2005. When both
            // versions exist for a credential type, the lookup returns the WS-Trust 1.3 one.
            Assert.Equal(6, issuers.Count);
            Assert.Equal(2, issuers.Values.Count(i => i.TrustVersion == WSTrustConstants.Version.WSTrustFeb2005));
            Assert.Equal(WSTrustConstants.Version.WSTrust13, issuers.GetIssuerEndpoint(TokenServiceCredentialType.Username).TrustVersion);
            Assert.EndsWith("/13/kerberosmixed", issuers.GetIssuerEndpoint(TokenServiceCredentialType.Kerberos).IssuerAddress.Uri.AbsolutePath);
            Assert.EndsWith("/13/issuedtokenmixedsymmetricbasic256", issuers.GetIssuerEndpoint(TokenServiceCredentialType.SymmetricToken).IssuerAddress.Uri.AbsolutePath);
            Assert.EndsWith("/13/issuedtokenmixedasymmetricbasic256", issuers.GetIssuerEndpoint(TokenServiceCredentialType.AsymmetricToken).IssuerAddress.Uri.AbsolutePath);

            // The LiveId endpoint offers only a Feb2005 username issuer, and the lookup still
            // returns it.
            IssuerEndpoint liveId = (await Configuration<IOrganizationService>(_fixture.Url("live"))).IssuerEndpoints.GetIssuerEndpoint(TokenServiceCredentialType.Username);
            Assert.Equal(WSTrustConstants.Version.WSTrustFeb2005, liveId.TrustVersion);
            // An empty dictionary returns null rather than throwing.
            Assert.Null(new IssuerEndpointDictionary().GetIssuerEndpoint(TokenServiceCredentialType.Username));
        }

        [Fact]
        public async Task FactoryBuildsManagementAndDiscoveryConfigurations()
        {
            var loaded = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            // CreateManagement follows the same loaded-callback pattern, without a failure
            // handler.
            IServiceManagement<IOrganizationService> management = await ServerFixture.Serially(() => ServiceConfigurationFactory.CreateManagement<IOrganizationService>(_fixture.Url("fed"), (sender, e) => loaded.TrySetResult(sender)));
            Assert.Same(management, await loaded.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.Equal(AuthenticationProviderType.Federation, management.AuthenticationType);

            // The discovery service URL is published with Active Directory authentication.
            IServiceConfiguration<IDiscoveryService> discovery = await Configuration<IDiscoveryService>(new Uri(_fixture.Server.DiscoveryServiceUrl));
            Assert.Equal(AuthenticationProviderType.ActiveDirectory, discovery.AuthenticationType);
            Assert.Equal(new Uri(_fixture.Server.DiscoveryServiceUrl), discovery.CurrentServiceEndpoint.Address.Uri);

            // An unsupported service contract such as IDisposable, or a null URL, gives null
            // instead of throwing.
            Assert.Null(ServiceConfigurationFactory.CreateConfiguration<IDisposable>(_fixture.Url("ad"), null));
            Assert.Null(ServiceConfigurationFactory.CreateManagement<IOrganizationService>(null, null));
        }

        [Theory]
        [InlineData("nothing/XRMServices/2011/Organization.svc")]
        [InlineData("mex: no authentication policy")]
        [InlineData("unreachable")]
        public async Task MetadataLoadFailureInsteadOfException(string path)
        {
            // Binding to port 0 and stopping at once yields a local port that nothing listens on,
            // so a connection to it is refused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            listener.Stop();
            // Three bad cases: that closed port, the federation service's mex address, and a path
            // under the organization root that serves no service.
            string url = path == "unreachable" ? "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/Organization.svc"
                : path.StartsWith("mex") ? _fixture.Server.StsRoot + "adfs/services/trust/mex" : _fixture.Server.OrgRoot + path;
            var failed = new TaskCompletionSource<ServiceMetadataLoadedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            IServiceConfiguration<IOrganizationService> configuration = await ServerFixture.Serially(() =>
            {
                // No loaded callback is given, so only the failure event can complete the wait.
                IServiceConfiguration<IOrganizationService> created = ServiceConfigurationFactory.CreateConfiguration<IOrganizationService>(new Uri(url), null);
                created.MetadataLoadFailure += (sender, e) => failed.TrySetResult(e);
                return created;
            });

            // The event carries an error, and the configuration is left with no policy.
            Assert.NotNull((await failed.Task.WaitAsync(TimeSpan.FromSeconds(30))).Error);
            Assert.Null(configuration.PolicyConfiguration);
        }
    }
}
