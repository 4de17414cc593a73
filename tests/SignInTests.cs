/*
 * Exercises sign-in on organization service configurations loaded from each endpoint's metadata.
 * On the "ad" endpoint sign-in finishes at once with the caller's own credentials. On the "fed"
 * endpoint it obtains a token from an STS, which a proxy then carries on calls and which can be
 * exchanged for a new one. The tests cover both completion events, failures reported through event
 * arguments, cross-realm sign-in with per-STS endpoint loading, and the WS-Trust request XML built
 * without sending. Each Event call leaves its handler subscribed on the configuration, so later
 * events also reach earlier handlers, whose results are already fixed.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using SL.IdentityModel.Protocols.WSTrust;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public sealed class SignInTests
    {
        private readonly ServerFixture _fixture;

        public SignInTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Builds WCF client credentials holding only a user name and password.
        /// </summary>
        internal static ClientCredentials Credentials(string userName, string password)
        {
            var credentials = new ClientCredentials();
            credentials.UserName.UserName = userName;
            credentials.UserName.Password = password;
            return credentials;
        }

        /// <summary>
        /// Identifies the STS that issued a token by reading the Issuer attribute of its XML; the
        /// explicit string cast yields null when the attribute is absent.
        /// </summary>
        internal static string Issuer(RequestSecurityTokenResponse token) => (string)token.RequestedSecurityToken.SecurityTokenXml.Attribute("Issuer");

        /// <summary>
        /// Loads the configuration for one endpoint mode through MetadataTests and narrows it to
        /// the organization service's configuration type.
        /// </summary>
        private async Task<OrganizationServiceConfiguration> Configuration(string mode) =>
            (OrganizationServiceConfiguration)await MetadataTests.Configuration<IOrganizationService>(_fixture.Url(mode));

        [Fact]
        public async Task ActiveDirectoryCompletesAtOnceWithTheCallersCredentials()
        {
            OrganizationServiceConfiguration configuration = await Configuration("ad");
            var credentials = new AuthenticationCredentials { ClientCredentials = Credentials("alice@contoso.com", "alice-pass") };

            AuthenticationCompletedEventArgs completed = await Event<AuthenticationCompletedEventArgs>(h => configuration.AuthenticationComplete += h, () => configuration.Authenticate(credentials));

            // On "ad", the event hands back the very credentials object that was passed in, with
            // no token response attached.
            Assert.Same(credentials, completed.Result);
            Assert.Null(completed.Result.SecurityTokenResponse);
        }

        [Fact]
        public async Task FederationSignInCarriesTheTokenOnCalls()
        {
            OrganizationServiceConfiguration configuration = await Configuration("fed");
            var credentials = new AuthenticationCredentials { ClientCredentials = Credentials("bob@fabrikam.com", "bob-pass") };
            AuthenticationCompletedEventArgs completed = await Event<AuthenticationCompletedEventArgs>(h => configuration.AuthenticationComplete += h, () => configuration.Authenticate(credentials));
            // On "fed", the token's Issuer must be the fixture's STS root.
            Assert.Equal(_fixture.Server.StsRoot, Issuer(completed.Result.SecurityTokenResponse));

            // The proxy attaches the token to each call, so the Create below is made under the
            // signed-in identity.
            var proxy = new OrganizationServiceProxy(configuration, completed.Result);
            var account = new Entity("account");
            account["name"] = "Fabrikam";
            CreateResponse created = await proxy.ExecuteAsync<CreateRequest, CreateResponse>(new CreateRequest { Target = account });
            Entity stored = Assert.Single(await proxy.RetrieveMultipleAsync<Entity>(new FetchExpression(
                "<fetch><entity name='account'><attribute name='ownerid' /><filter><condition attribute='accountid' operator='eq' value='" + created.id + "' /></filter></entity></fetch>")));
            // The created account's ownerid must equal the fixture's Users[1], the user this
            // sign-in is expected to map to.
            Assert.Equal(_fixture.Server.Users[1].Id, stored.GetAttributeValue<EntityReference>("ownerid").Id);

            var anonymous = new OrganizationServiceProxy(configuration, null);
            // Without credentials, the proxy's Create throws FaultException; the proxy surfaces
            // faults as exceptions, unlike the event-based calls.
            await Assert.ThrowsAsync<FaultException>(() => anonymous.ExecuteAsync<CreateRequest, CreateResponse>(new CreateRequest { Target = account }));

            // A token exchange: the new token comes back with the original credentials as supporting credentials.
            var tokenCredentials = new AuthenticationCredentials { SecurityTokenResponse = completed.Result.SecurityTokenResponse };
            AuthenticationCompletedEventArgs exchanged = await Event<AuthenticationCompletedEventArgs>(h => configuration.AuthenticationComplete += h, () => configuration.Authenticate(tokenCredentials));
            // The supporting credentials are the same object that was passed in, and a new token
            // response object comes back.
            Assert.Same(tokenCredentials, exchanged.Result.SupportingCredentials);
            Assert.NotSame(completed.Result.SecurityTokenResponse, exchanged.Result.SecurityTokenResponse);
        }

        [Fact]
        public async Task WrongPasswordAndRefusedPortsComeBackAsErrors()
        {
            OrganizationServiceConfiguration configuration = await Configuration("fed");
            AuthenticationCompletedEventArgs wrong = await Event<AuthenticationCompletedEventArgs>(h => configuration.AuthenticationComplete += h,
                () => configuration.Authenticate(new AuthenticationCredentials { ClientCredentials = Credentials("alice@contoso.com", "wrong") }));
            // A wrong password fails the AuthenticationComplete path with a FaultException
            // mentioning the password and a null Result.
            Assert.Contains("password", Assert.IsType<FaultException>(wrong.Error).Message);
            Assert.Null(wrong.Result);

            // Without a user name the Kerberos port is chosen, which the stand-in STS refuses.
            SignOnCompletedEventArgs kerberos = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.Authenticate(new ClientCredentials(), configuration.ServiceUri, null));
            // The refusal arrives on SignInComplete, the event this overload raises, with Error
            // set and Result null.
            Assert.IsType<FaultException>(kerberos.Error);
            Assert.Null(kerberos.Result);
        }

        [Fact]
        public async Task ClientCredentialAndTokenSignInRaiseSignInComplete()
        {
            OrganizationServiceConfiguration configuration = await Configuration("fed");
            // The ClientCredentials overload raises SignInComplete rather than
            // AuthenticationComplete, and its Result is the token response itself.
            SignOnCompletedEventArgs user = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h, () => configuration.Authenticate(Credentials("alice@contoso.com", "alice-pass")));
            Assert.Equal(_fixture.Server.StsRoot, Issuer(user.Result));

            SignOnCompletedEventArgs token = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h, () => configuration.Authenticate(user.Result));
            // Signing in with an existing token yields a different token; the check compares
            // serialized XML rather than the response objects.
            Assert.NotEqual(user.Result.RequestedSecurityToken.SecurityTokenXml.ToString(), token.Result.RequestedSecurityToken.SecurityTokenXml.ToString());

            // An explicit AppliesTo URI and a bearer key type still produce a token.
            SignOnCompletedEventArgs withUri = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.Authenticate(Credentials("alice@contoso.com", "alice-pass"), new Uri("urn:other"), "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer"));
            Assert.NotNull(withUri.Result);
            SignOnCompletedEventArgs tokenWithUri = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h, () => configuration.Authenticate(user.Result, configuration.ServiceUri, null));
            Assert.NotNull(tokenWithUri.Result);
        }

        [Fact]
        public async Task CrossRealmSignInLoadsTheOtherStsOnce()
        {
            OrganizationServiceConfiguration configuration = await Configuration("fed");
            var home = new Uri(_fixture.Server.HomeStsRoot);
            // Cross-realm sign-in against the home STS root: the token's Issuer is that STS, and
            // the configuration now holds its endpoints keyed by the home URI.
            SignOnCompletedEventArgs user = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.AuthenticateCrossRealm(Credentials("bob@fabrikam.com", "bob-pass"), "urn:crm:stand-in", home));
            Assert.Equal(_fixture.Server.HomeStsRoot, Issuer(user.Result));
            Assert.True(configuration.CrossRealmIssuerEndpoints.ContainsKey(home));

            // Repeating the sign-in with the issued token on the same home URI again gets a token
            // from that STS.
            SignOnCompletedEventArgs token = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h, () => configuration.AuthenticateCrossRealm(user.Result, "urn:crm:stand-in", home));
            Assert.Equal(_fixture.Server.HomeStsRoot, Issuer(token.Result));

            // A second STS on the same configuration signs in there alone.
            var issuers = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Logs the issuer, or null on failure, of every SignInComplete raised from here on,
            // including any late one from the earlier STS.
            configuration.SignInComplete += (s, e) => issuers.Enqueue(e.Result == null ? null : Issuer(e.Result));
            await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.AuthenticateCrossRealm(Credentials("alice@contoso.com", "alice-pass"), "urn:crm:stand-in", new Uri(_fixture.Server.StsRoot)));
            // The one-second pause lets any late event reach the log before it is compared;
            // exactly one entry, from the fixture's STS root, may appear.
            await Task.Delay(1000);
            Assert.Equal(new[] { _fixture.Server.StsRoot }, issuers);

            SignOnCompletedEventArgs unreachable = await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.AuthenticateCrossRealm(Credentials("alice@contoso.com", "alice-pass"), "urn:crm:stand-in", new Uri(_fixture.Server.OrgRoot)));
            // Pointing at the organization root instead of an STS reports an ArgumentException in
            // Error.
            Assert.IsType<ArgumentException>(unreachable.Error);

            // Two STSs loading at once on a new configuration, after a failed load: each sign-in waits for its own STS.
            configuration = await Configuration("fed");
            // First a failed load against the organization root on the new configuration, so the
            // next sign-ins run after a failed load.
            await Event<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h,
                () => configuration.AuthenticateCrossRealm(Credentials("alice@contoso.com", "alice-pass"), "urn:crm:stand-in", new Uri(_fixture.Server.OrgRoot)));
            // Both sign-ins are started within one work item of the serial scheduler, as two calls
            // from the app's UI thread would be, and the helper waits for two events.
            SignOnCompletedEventArgs[] both = await Events<SignOnCompletedEventArgs>(h => configuration.SignInComplete += h, () => Serially(() =>
            {
                configuration.AuthenticateCrossRealm(Credentials("bob@fabrikam.com", "bob-pass"), "urn:crm:stand-in", home);
                configuration.AuthenticateCrossRealm(Credentials("alice@contoso.com", "alice-pass"), "urn:crm:stand-in", new Uri(_fixture.Server.StsRoot));
                return true;
            }), 2);
            // Completion order is not fixed, so both lists are sorted before comparing; an error
            // shows up as its message and fails the match.
            Assert.Equal(new[] { _fixture.Server.HomeStsRoot, _fixture.Server.StsRoot }.OrderBy(r => r), both.Select(e => e.Error == null ? Issuer(e.Result) : e.Error.Message).OrderBy(r => r));
        }

        [Fact]
        public void WSTrustRequestCarriesCredentialsAndLeavesOutEmptyParts()
        {
            var rst = new RequestSecurityToken { RequestType = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue", AppliesTo = new EndpointAddress("urn:crm") };
            var device = new RequestedSecurityToken(new XElement("device-token"));
            // CreateRequest only builds the request document; nothing is sent to the address.
            XDocument request = new WSTrustClient(new WSTrustBindingUsernameMixed(), new EndpointAddress("http://127.0.0.1/sts"), "http://docs.oasis-open.org/ws-sx/ws-trust/200512",
                new UsernameCredentials("alice", "secret") { SupportingToken = device }).CreateRequest(rst);

            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", trust = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
            // The Action header carries the request type, the password sits in a WS-Security
            // Password element, and the supporting device token is embedded.
            Assert.Equal(rst.RequestType, request.Descendants().First(e => e.Name.LocalName == "Action").Value);
            Assert.Equal("secret", request.Descendants(wsse + "Password").Single().Value);
            Assert.Single(request.Descendants("device-token"));
            Assert.Equal("urn:crm", request.Descendants(trust + "RequestSecurityToken").Descendants().First(e => e.Name.LocalName == "Address").Value);
            // With KeyType unset, neither a KeyType element nor a PolicyReference is written.
            Assert.Empty(request.Descendants(trust + "KeyType"));
            Assert.DoesNotContain(request.Descendants(), e => e.Name.LocalName == "PolicyReference");

            rst.KeyType = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer";
            var token = new RequestSecurityTokenResponse { RequestedSecurityToken = new RequestedSecurityToken(new XElement("issued")) };
            request = new WSTrustClient(new WSTrustBindingIssuedTokenMixed(), new EndpointAddress("http://127.0.0.1/sts"), "http://docs.oasis-open.org/ws-sx/ws-trust/200512", new IssuedTokenCredentials(token)).CreateRequest(rst);
            // With issued-token credentials, the token sits inside the Security header in place of
            // a UsernameToken, and the KeyType that is now set is written.
            Assert.Single(request.Descendants(wsse + "Security").Elements("issued"));
            Assert.Empty(request.Descendants(wsse + "UsernameToken"));
            Assert.Equal(rst.KeyType, request.Descendants(trust + "KeyType").Single().Value);
        }
    }
}
