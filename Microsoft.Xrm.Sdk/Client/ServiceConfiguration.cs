/*
 * Signs a client in to a service whose endpoint metadata it starts loading at construction, and
 * picks a flow from the loaded policy configuration. Token requests all go through Issue, which
 * sends a WS-Trust issue request and carries its completion callback as the request's user state,
 * so OnIssueCompleted can route each reply back to the flow that started it. Outcomes are reported
 * through events: SignInComplete and DeviceSignInComplete for the lower-level overloads,
 * AuthenticationComplete for the AuthenticationCredentials flows, and MetadataLoaded or
 * MetadataLoadFailure for the metadata. Cross-realm issuers are fetched on demand and cached in
 * the main metadata's cross-realm collection, while waiting sign-ins listen on a private event.
 * Multi-step LiveId flows chain through handlers that remove themselves, plus one field that holds
 * the pending user.
 */
namespace Microsoft.Xrm.Sdk.Client
{
    using System;
    using System.Security.Principal;
    using Microsoft.Xrm.Sdk.Client.Endpoints;
    using Microsoft.Xrm.Sdk.Client.Policy;
    using Microsoft.Xrm.Sdk.Client.Protocols.WSTrust;
    using SL.IdentityModel.Protocols.WSTrust;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    internal sealed class ServiceConfiguration<TService> :
        IServiceConfiguration<TService>
    {
        /// <summary>
        /// Request type the private Issue overload writes into the credentials when the chosen
        /// issuer uses WS-Trust 1.3; any other trust version gets the 2005/02 Issue request type
        /// instead.
        /// </summary>
        internal const string DefaultRequestType = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue";
        private readonly CrossRealmIssuerEndpointCollection _crossRealmIssuerEndpoints = new CrossRealmIssuerEndpointCollection();
        /// <summary>
        /// Metadata for ServiceUri, created and loaded once in the constructor; AuthenticationType,
        /// PolicyConfiguration, IssuerEndpoints and CrossRealmIssuerEndpoints all read through it,
        /// so they reflect whatever the load has filled in so far.
        /// </summary>
        private readonly ServiceEndpointMetadata _serviceEndpointMetadata;
        private readonly Uri _serviceUri;
        /// <summary>
        /// Endpoint type used when an existing token is exchanged for a service token (the
        /// Uri-taking token overload and AuthenticateFederationTokenInternal); it starts as
        /// AsymmetricToken and no member of this class assigns it again.
        /// </summary>
        private TokenServiceCredentialType _tokenEndpointType = TokenServiceCredentialType.AsymmetricToken;
        /// <summary>
        /// Created on the first read of the LiveIdTokenManager property, which also wires its
        /// completion events exactly once.
        /// </summary>
        private LiveIDTokenManager _liveIdTokenManager;
        /// <summary>
        /// Cache behind CurrentServiceEndpoint; null means no endpoint has been matched or set yet,
        /// so the next read searches again.
        /// </summary>
        private ServiceEndpoint currentServiceEndpoint;
        /// <summary>
        /// User credentials parked while the device step of a LiveId sign-in runs;
        /// ServiceConfiguration_DeviceSignInComplete reads and then clears it, so the field holds
        /// one pending user at a time.
        /// </summary>
        private ClientCredentials liveIdUserCredentials;

        /// <summary>
        /// Leaves the service URI and metadata unset; only the public constructors start a metadata
        /// load.
        /// </summary>
        private ServiceConfiguration()
        { }

        public ServiceConfiguration(Uri serviceUri) :
            this(serviceUri, null) { }

        public ServiceConfiguration(Uri serviceUri, EventHandler<ServiceMetadataLoadedEventArgs> metadataLoaded)
        {
            // The caller's handler is attached first, so it is in place before Load can raise
            // MetadataLoaded; adding a null delegate to an event is a no-op, so metadataLoaded may
            // be null.
            MetadataLoaded += metadataLoaded;
            ClientExceptionHelper.ThrowIfNull(serviceUri, "serviceUri");
            this._serviceUri = serviceUri;
            this._serviceEndpointMetadata = new ServiceEndpointMetadata(ServiceUri);
            // Both handlers are attached before Load so that a load which reports quickly is not
            // missed; they relay the outcome through this instance's own events.
            this.ServiceEndpointMetadata.MetadataLoaded += ServiceMetadataUtility_MetadataLoaded;
            this.ServiceEndpointMetadata.MetadataLoadFailure += ServiceMetadataUtility_MetadataLoadFailure;
            this.ServiceEndpointMetadata.Load();
        }

        /// <summary>
        /// Main metadata object for ServiceUri; its content is filled by the load started in the
        /// constructor.
        /// </summary>
        public ServiceEndpointMetadata ServiceEndpointMetadata
        {
            get
            {
                return this._serviceEndpointMetadata;
            }
        }

        /// <summary>
        /// Raised after ServiceEndpoints has been refreshed from the loaded metadata, with this
        /// configuration as sender.
        /// </summary>
        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;

        /// <summary>
        /// Returns the main metadata's collection rather than a separate one, so issuers stored by
        /// CrossRealmMetadataLoadedCallback, keyed by STS URI, are what the cross-realm lookups and
        /// ContainsKey checks see.
        /// </summary>
        public CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints
        {
            get
            {
                return ServiceEndpointMetadata.CrossRealmIssuerEndpoints;
            }
        }

        // This is the service uri passed in through the constructor
        public Uri ServiceUri
        {
            get
            {
                return this._serviceUri;
            }
        }
        
        /// <summary>
        /// Carries results of the lower-level Authenticate overloads, of the LiveId user step and
        /// of cross-realm load failures; the token is passed only when there was no error and no
        /// cancellation.
        /// </summary>
        public event EventHandler<SignOnCompletedEventArgs> SignInComplete;

        private void ServiceMetadataUtility_MetadataLoaded(object sender, ServiceMetadataLoadedEventArgs e)
        {
            // ServiceEndpoints is copied before subscribers run, so a MetadataLoaded handler can
            // already read CurrentServiceEndpoint, which searches this dictionary.
            this.ServiceEndpoints = e.ServiceEndpointMetadata.ServiceEndpoints;
            OnMetadataLoaded(e);
        }

        private void OnMetadataLoaded(ServiceMetadataLoadedEventArgs args)
        {
            if (MetadataLoaded != null)
            {
                // Subscribers see this configuration as sender instead of the metadata object that
                // raised the original event.
                MetadataLoaded(this, args);
            }
        }

        private void ServiceMetadataUtility_MetadataLoadFailure(object sender, ServiceMetadataLoadedEventArgs e)
        {
            // A failed load leaves ServiceEndpoints as it was and only forwards the failure
            // arguments.
            OnMetadataLoadFailure(e);
        }

        private void OnMetadataLoadFailure(ServiceMetadataLoadedEventArgs args)
        {
            if (MetadataLoadFailure != null)
            {
                MetadataLoadFailure(this, args);
            }
        }

        /// <summary>
        /// Raised with this configuration as sender when the main metadata load reports failure.
        /// </summary>
        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
        
        #region Federation Methods

        /// <summary>
        /// Targets the absolute form of uri with the main metadata's issuers and reports through
        /// SignInComplete; a null uri makes the call do nothing and raise no event.
        /// </summary>
        internal void Authenticate(
            TokenServiceCredentialType endpointType,
            Uri uri,
            string keyType,
            ClientCredentials clientCredentials,
            RequestSecurityTokenResponse securityTokenResponse)
        {
            if (uri != null)
            {
                this.Authenticate(
                    endpointType,
                    uri.AbsoluteUri,
                    keyType,
                    this.ServiceEndpointMetadata.IssuerEndpoints,
                    clientCredentials,
                    securityTokenResponse,
                    issueCompletedEventArgs =>
                        FireSignonCompletedEventForExternalCaller(this, issueCompletedEventArgs));
            }
        }

        /// <summary>
        /// Uses ServiceUri as the target through the Uri overload, which routes the outcome to
        /// SignInComplete.
        /// </summary>
        internal void Authenticate(
            TokenServiceCredentialType endpointType,
            string keyType,
            ClientCredentials clientCredentials,
            RequestSecurityTokenResponse securityTokenResponse)
        {
            if (this.ServiceUri != null)
            {
                this.Authenticate(endpointType, this.ServiceUri, keyType, clientCredentials, securityTokenResponse);
            }
        }

        /// <summary>
        /// MOSS based token STS is responsible for validating the credentials presented by callers
        /// and issuing tokens to be passed to Microsoft Dynamics CRM servers as an opaque blob.
        /// </summary>
        internal void Authenticate(
            TokenServiceCredentialType endpointType,
            string appliesTo,
            string keyType,
            IssuerEndpointDictionary issuerEndpoints,
            ClientCredentials clientCredentials,
            RequestSecurityTokenResponse securityTokenResponse,
            Action<IssueCompletedEventArgs> authenticationCallbackAction = null)
        {
            // Runs only in Federation or OnlineFederation mode as reported by the main metadata,
            // even when issuerEndpoints came from a cross-realm STS.
            ClientExceptionHelper.Assert(this.ServiceEndpointMetadata.AuthenticationType == AuthenticationProviderType.Federation
                || this.ServiceEndpointMetadata.AuthenticationType == AuthenticationProviderType.OnlineFederation, "Authenticate is not supported when not in claims mode!");

            // Without a caller callback the result goes to SignInComplete, as in the other
            // federation overloads.
            if(authenticationCallbackAction == null)
            {
                authenticationCallbackAction = issueCompletedEventArgs =>
                        FireSignonCompletedEventForExternalCaller(this, issueCompletedEventArgs);
            }

            // An empty appliesTo, or a dictionary with no issuer for endpointType, ends the call
            // silently: no request is sent and no event fires.
            if (!string.IsNullOrEmpty(appliesTo))
            {
                // Picks the issuer for the requested credential type, e.g. Username for the
                // client-credentials overloads and SymmetricToken for the cross-realm token
                // exchange.
                IssuerEndpoint issuerEndpoint = issuerEndpoints.GetIssuerEndpoint(endpointType);

                if (issuerEndpoint != null)
                {
                    // The callback travels with the request as its user state and is invoked by
                    // OnIssueCompleted once the reply arrives.
                    this.Issue(issuerEndpoint, appliesTo, keyType, clientCredentials, securityTokenResponse, issueCompletedEventArgs => authenticationCallbackAction(issueCompletedEventArgs));
                }
            }
        }

        /// <summary>
        /// Sends one WS-Trust issue request; the reply comes back through OnIssueCompleted, which
        /// hands it to callback.
        /// </summary>
        internal void Issue(IssuerEndpoint issuerEndpoint, string appliesTo, string keyType, ClientCredentials clientCredentials,
            RequestSecurityTokenResponse securityTokenResponse, Action<IssueCompletedEventArgs> callback)
        {
            WSTrustBinding binding;
            IRequestCredentials credentials;

            // A supporting token response takes precedence over clientCredentials; only when it is
            // null are the user name and password read, so clientCredentials must then be
            // non-null.
            if (securityTokenResponse != null)
            {
                // Use Issued token credentials
                credentials = new IssuedTokenCredentials(securityTokenResponse);
                // This sets up security support tokens which is what we need to pass in an Issued Token
                binding = new WSTrustBindingIssuedTokenMixed();
            }
            else
            {
                // Use Username credentials
                credentials = new UsernameCredentials(
                    clientCredentials.UserName.UserName,
                    clientCredentials.UserName.Password);
                // This sets up security support tokens which is what we need to pass in an UserName Password
                binding = new WSTrustBindingUsernameMixed();
            }

            // The request's shape follows the issuer's trust version, and keyType is passed
            // through unchanged, including the empty string most callers supply.
            RequestSecurityToken rst = WSTrustFactory.CreateRST(issuerEndpoint.TrustVersion, keyType);
            rst.AppliesTo = new EndpointAddress(appliesTo);
            // A new client is created per request, so the completion handler attached next belongs
            // to this request alone.
            WSTrustClient trustClient = WSTrustFactory.CreateWSTrustClient(issuerEndpoint.TrustVersion, binding, issuerEndpoint.IssuerAddress, credentials);
            trustClient.IssueCompleted += OnIssueCompleted;
            // Passing callback as the user state is what lets OnIssueCompleted find it; the same
            // object also appears as UserState in the completion arguments that callers receive.
            trustClient.IssueAsync(rst, callback);
        }

        /// <summary>
        /// Adapts an AuthenticationCredentials bundle to the lower Issue overload; the bundle must
        /// carry an IssuerEndpoint and an AppliesTo.
        /// </summary>
        private void Issue(
            AuthenticationCredentials authenticationCredentials,
            Action<IssueCompletedEventArgs> callback)
        {
            ClientExceptionHelper.ThrowIfNull(authenticationCredentials, "authenticationCredentials");
            ClientExceptionHelper.ThrowIfNull(authenticationCredentials.IssuerEndpoint, "authenticationCredentials.IssuerEndpoint");
            ClientExceptionHelper.ThrowIfNull(authenticationCredentials.AppliesTo, "authenticationCredentials.AppliesTo");

            // Example: an issuer whose trust version is WSTrust13 gets DefaultRequestType, any
            // other version gets the 2005/02 request type. This assignment replaces any
            // RequestType the caller put on the bundle.
            authenticationCredentials.RequestType = authenticationCredentials.IssuerEndpoint.TrustVersion == Microsoft.Xrm.Sdk.Client.Protocols.WSTrust.WSTrustConstants.Version.WSTrust13
                ? DefaultRequestType
                : "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue";
            // The supporting token is the bundle's own response if it holds a requested token,
            // else its SupportingCredentials' response if that holds one, else null, which selects
            // the user name path in Issue. Example: in the online two-hop flow the outer bundle
            // has no response of its own, so the home realm token from SupportingCredentials is
            // sent.
            RequestSecurityTokenResponse supportingTokenResponse = authenticationCredentials.SecurityTokenResponse != null &&
                                                  authenticationCredentials.SecurityTokenResponse.RequestedSecurityToken != null
                                                      ? authenticationCredentials.SecurityTokenResponse
                                                      : authenticationCredentials.SupportingCredentials != null &&
                                                        authenticationCredentials.SupportingCredentials.
                                                                                      SecurityTokenResponse != null &&
                                                        authenticationCredentials.SupportingCredentials.
                                                                                      SecurityTokenResponse.
                                                                                      RequestedSecurityToken != null
                                                            ? authenticationCredentials.SupportingCredentials.
                                                                  SecurityTokenResponse
                                                            : null;
            this.Issue(authenticationCredentials.IssuerEndpoint,
                authenticationCredentials.AppliesTo.ToString(),
                authenticationCredentials.KeyType,
                authenticationCredentials.ClientCredentials,
                supportingTokenResponse,
                callback);
        }

        /// <summary>
        /// Completion point for every request sent by the lower Issue overload.
        /// </summary>
        private void OnIssueCompleted(object sender, IssueCompletedEventArgs e)
        {
            var client = sender as WSTrustClient;
            // Detaching from the per-request client stops that client from holding a reference
            // back to this configuration.
            client.IssueCompleted-=this.OnIssueCompleted;
            // A user state that is not an Action of this type falls back to raising
            // SignInComplete.
            var callback = e.UserState as Action<IssueCompletedEventArgs>;
            if (callback != null)
            {
                callback(e);
            }
            else
            {
                FireSignonCompletedEventForExternalCaller(this, e);
            }
        }

        /// <summary>
        /// Builds fresh arguments for SignInComplete; nothing is built when no one subscribes.
        /// </summary>
        private void FireSignonCompletedEventForExternalCaller(object sender, IssueCompletedEventArgs e)
        {
            if (this.SignInComplete != null)
            {
                // Result is passed only for a request without error or cancellation, so
                // subscribers see a null token whenever Cancelled is true.
                var signOnCompletedEvent = new SignOnCompletedEventArgs(
                    e.Error,
                    e.Cancelled,
                    e.UserState,
                    e.Error == null && !e.Cancelled ? e.Result : null);
                this.SignInComplete(sender, signOnCompletedEvent);
            }
        }

        /// <summary>
        /// User name sign-in at a cross-realm STS; appliesTo and the STS URI must be given, and the
        /// issuer lookup waits until that STS's issuers are known.
        /// </summary>
        public void AuthenticateCrossRealm(ClientCredentials clientCredentials, string appliesTo, Uri crossRealmSts)
        {
            ClientExceptionHelper.ThrowIfNull(clientCredentials, "clientCredentials");
            ClientExceptionHelper.ThrowIfNullOrEmpty(appliesTo, "appliesTo");
            ClientExceptionHelper.ThrowIfNull(crossRealmSts, "crossRealmSts");
            // The dictionary lookup sits inside the lambda so it runs only after
            // AuthenticateCrossRealmCore has found or loaded the STS's issuers; reading it before
            // the load could find no entry.
            AuthenticateCrossRealmCore(
                crossRealmSts,
                () => Authenticate(
                        TokenServiceCredentialType.Username,
                        appliesTo,
                        string.Empty,
                        CrossRealmIssuerEndpoints[crossRealmSts],
                        clientCredentials,
                        null));
        }


        /// <summary>
        /// Token-based cross-realm sign-in whose outcome goes to SignInComplete, because no
        /// callback is supplied.
        /// </summary>
        public void AuthenticateCrossRealm(RequestSecurityTokenResponse securityTokenResponse, string appliesTo, Uri crossRealmSts)
        {
            AuthenticateCrossRealmInternal(securityTokenResponse, appliesTo, crossRealmSts, null);
        }

        private void AuthenticateCrossRealmInternal(
            RequestSecurityTokenResponse securityTokenResponse,
            string appliesTo,
            Uri crossRealmSts,
            Action<IssueCompletedEventArgs> authenticationCallbackAction)
        {
            ClientExceptionHelper.ThrowIfNull(securityTokenResponse, "securityTokenResponse");
            ClientExceptionHelper.ThrowIfNullOrEmpty(appliesTo, "appliesTo");
            ClientExceptionHelper.ThrowIfNull(crossRealmSts, "crossRealmSts");

            // Presents an existing token to the cross-realm STS with endpoint type SymmetricToken;
            // with a null callback the default SignInComplete route is used.
            AuthenticateCrossRealmCore(
                crossRealmSts,
                () => Authenticate(
                        TokenServiceCredentialType.SymmetricToken,
                        appliesTo,
                        string.Empty,
                        CrossRealmIssuerEndpoints[crossRealmSts],
                        null,
                        securityTokenResponse,                        
                        authenticationCallbackAction));
        }

        /// <summary>
        /// Runs authenticateAction at once if the STS's issuers are cached, otherwise after a load
        /// for that STS; a null STS URI does nothing.
        /// </summary>
        private void AuthenticateCrossRealmCore(Uri crossRealmSts, Action authenticateAction)
        {
            EventHandler eventHandler = null;

            if (crossRealmSts != null)
            {
                if (CrossRealmIssuerEndpointsAvailableForSts(crossRealmSts))
                {
                    authenticateAction();
                }
                else
                {
                    // The handler waits for this STS's own load and ignores loads of other STSs.
                    // After it, the STS is checked again. A failed load was already reported by
                    // its failure callback. Loaded metadata with no issuers for this STS is
                    // reported as a sign-in failure rather than running the action.
                    eventHandler = (s, e) =>
                    {
                        // The sender is the per-STS metadata object created in
                        // LoadCrossRealmIssuers, and its ServiceUri tells which load finished.
                        if (!crossRealmSts.Equals(((ServiceEndpointMetadata)s).ServiceUri))
                        {
                            return;
                        }

                        // Detached before acting, so an authenticateAction that starts another
                        // cross-realm load cannot bring this handler back in.
                        this.CrossRealmIssuersLoaded -= eventHandler;
                        if (CrossRealmIssuerEndpointsAvailableForSts(crossRealmSts))
                        {
                            authenticateAction();
                        }
                        else if (e == null)
                        {
                            // Null arguments are the signal CrossRealmMetadataLoadedCallback sends
                            // on success, while the failure callback passes its own arguments, so
                            // this branch fires only after a successful load.
                            FireAuthenticationFailureEvent(new ArgumentException("No issuer endpoints found at the specified Cross Realm STS", "crossRealmSts"));
                        }
                    };

                    // The handler removes itself when its STS's load ends, loaded or failed, so a
                    // later cross-realm load does not run this sign-in again.
                    this.CrossRealmIssuersLoaded += eventHandler;

                    try
                    {
                        // Subscribing before the load starts means a load that reports at once
                        // still finds the handler.
                        LoadCrossRealmIssuers(crossRealmSts);
                    }
                    catch
                    {
                        this.CrossRealmIssuersLoaded -= eventHandler; // Need to remove the event if errors 
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Presence of a key is the whole test; it says nothing about which credential types the
        /// stored issuers support.
        /// </summary>
        private bool CrossRealmIssuerEndpointsAvailableForSts(Uri crossRealmSts)
        {
            return CrossRealmIssuerEndpoints.ContainsKey(crossRealmSts);
        }

        /// <summary>
        /// Each call creates a separate metadata object, so two sign-ins waiting on the same
        /// uncached STS start two loads, and each waiting handler proceeds on whichever load for
        /// its STS ends first.
        /// </summary>
        private void LoadCrossRealmIssuers(Uri crossRealmSts)
        {
            ServiceEndpointMetadata serviceEndpointMetadata = new ServiceEndpointMetadata(crossRealmSts);
            serviceEndpointMetadata.MetadataLoaded += CrossRealmMetadataLoadedCallback;
            serviceEndpointMetadata.MetadataLoadFailure += CrossRealmMetadataLoadFailureCallback;
            serviceEndpointMetadata.RetrieveIssuerEndpoints(crossRealmSts);
        }

        /// <summary>
        /// Shared by all pending cross-realm sign-ins, each of which filters on the sender's
        /// ServiceUri; success is raised with null arguments, failure with the failure's arguments.
        /// </summary>
        private event EventHandler CrossRealmIssuersLoaded;

        private void CrossRealmMetadataLoadedCallback(object sender, ServiceMetadataLoadedEventArgs e)
        {
            ServiceEndpointMetadata serviceEndpointMetadata = sender as ServiceEndpointMetadata;
            // Stored under the sender's ServiceUri, the same value the waiting handlers compare
            // with crossRealmSts, so later sign-ins to that STS find it without another load.
            CrossRealmIssuerEndpoints[serviceEndpointMetadata.ServiceUri] = e.ServiceEndpointMetadata.IssuerEndpoints;

            if (this.CrossRealmIssuersLoaded != null)
            {
                // Null arguments mark success for the waiting handlers.
                this.CrossRealmIssuersLoaded(serviceEndpointMetadata, null);
            }
        }

        private void CrossRealmMetadataLoadFailureCallback(object sender, ServiceMetadataLoadedEventArgs e)
        {
            // A load failure is reported through SignInComplete, including on the
            // AuthenticationComplete-based online path. The sign-ins waiting for this STS are
            // then told, with the failure's arguments, so they stop waiting.
            FireAuthenticationFailureEvent(new ArgumentException("The specified Cross Realm STS is invalid or unreachable", "crossRealmSts"));
            if (this.CrossRealmIssuersLoaded != null)
            {
                this.CrossRealmIssuersLoaded(sender, e);
            }
        }

        /// <summary>
        /// Builds a failure that is not cancelled and has no user state and no token, then raises
        /// SignInComplete if anyone listens.
        /// </summary>
        private void FireAuthenticationFailureEvent(Exception exception)
        {
            SignOnCompletedEventArgs args = new SignOnCompletedEventArgs(exception, false, null, null);
            if (SignInComplete != null)
            {
                SignInComplete(this, args);
            }
        }

        #endregion Federation Methods

        /// <summary>
        /// User name sign-in at ServiceUri with an empty key type; federation mode is required and
        /// the result arrives on SignInComplete.
        /// </summary>
        public void Authenticate(ClientCredentials clientCredentials)
        {
            Authenticate(TokenServiceCredentialType.Username, string.Empty, clientCredentials, null);
        }

        /// <summary>
        /// Lets internal callers choose the key type; it is also the fallback of the device-token
        /// overload when no device token is given.
        /// </summary>
        internal void Authenticate(ClientCredentials clientCredentials, string keyType)
        {
            Authenticate(TokenServiceCredentialType.Username, keyType, clientCredentials, null);
        }


        /// <summary>
        /// Exchanges an existing token for a service token at ServiceUri with endpoint type
        /// SymmetricToken.
        /// </summary>
        public void Authenticate(RequestSecurityTokenResponse securityTokenResponse)
        {
            ClientExceptionHelper.ThrowIfNull(securityTokenResponse, "securityTokenResponse");
            this.Authenticate(securityTokenResponse, string.Empty);
        }

        internal void Authenticate(RequestSecurityTokenResponse securityTokenResponse, string keyType)
        {
            ClientExceptionHelper.ThrowIfNull(securityTokenResponse, "securityToken");
            this.Authenticate(TokenServiceCredentialType.SymmetricToken, keyType, null, securityTokenResponse);
        }

        /// <summary>
        /// Token exchange using _tokenEndpointType and the main issuers; a null uri does nothing.
        /// It goes through the bundle-based Issue, so that overload's checks and request-type
        /// assignment apply.
        /// </summary>
        internal void Authenticate(RequestSecurityTokenResponse securityTokenResponse, Uri uri, string keyType)
        {
            ClientExceptionHelper.ThrowIfNull(securityTokenResponse, "securityToken");

            if (uri != null)
            {
                var authenticationCredentials = new AuthenticationCredentials();
                // AppliesTo is whatever GetServiceRoot derives from uri, not uri itself.
                authenticationCredentials.AppliesTo = uri.GetServiceRoot();
                authenticationCredentials.EndpointType = this._tokenEndpointType;
                authenticationCredentials.KeyType = keyType;
                authenticationCredentials.IssuerEndpoints = IssuerEndpoints;
                authenticationCredentials.ClientCredentials = null;
                authenticationCredentials.SecurityTokenResponse = securityTokenResponse;
                // The outcome goes to SignInComplete, not AuthenticationComplete.
                this.AuthenticateInternal(authenticationCredentials, (issueCompletedEventArgs) => FireSignonCompletedEventForExternalCaller(this, issueCompletedEventArgs));
            }
        }

        /// <summary>
        /// Issuers published by the main service metadata, looked up by credential type.
        /// </summary>
        public IssuerEndpointDictionary IssuerEndpoints
        {
            get
            {
                return this.ServiceEndpointMetadata.IssuerEndpoints;
            }
        }

        /// <summary>
        /// Bundle-based sign-in at uri with the endpoint type inferred from the credentials; uri is
        /// not checked here, and a null one fails the AppliesTo check in the private Issue.
        /// </summary>
        internal void Authenticate(ClientCredentials clientCredentials
            , Uri uri
            , string keyType
            )
        {
            var authenticationCredentials = new AuthenticationCredentials();
            authenticationCredentials.AppliesTo = uri;
            authenticationCredentials.EndpointType = this.GetCredentialsEndpointType(clientCredentials);
            authenticationCredentials.KeyType = keyType;
            authenticationCredentials.IssuerEndpoints = IssuerEndpoints;
            authenticationCredentials.ClientCredentials = clientCredentials;
            authenticationCredentials.SecurityTokenResponse = null;
            this.AuthenticateInternal(authenticationCredentials, (issueCompletedEventArgs) => FireSignonCompletedEventForExternalCaller(this, issueCompletedEventArgs));
        }

        /// <summary>
        /// Example: a non-empty user name selects Username; null credentials, a null UserName or an
        /// empty name select Kerberos.
        /// </summary>
        private TokenServiceCredentialType GetCredentialsEndpointType(ClientCredentials clientCredentials)
        {
            if (clientCredentials != null && clientCredentials.UserName != null && !string.IsNullOrEmpty(clientCredentials.UserName.UserName))
            {
                return TokenServiceCredentialType.Username;
            }
        
            return TokenServiceCredentialType.Kerberos;
        }

        /// <summary>
        /// True in Federation and OnlineFederation modes as derived from PolicyConfiguration;
        /// LiveId and ActiveDirectory give false.
        /// </summary>
        public bool ClaimsEnabledService
        {
            get
            {
                return this.AuthenticationType == AuthenticationProviderType.Federation
                    || this.AuthenticationType == AuthenticationProviderType.OnlineFederation;
            }
        }

        /// <summary>
        /// Single funnel from the bundle-based flows into the private Issue overload.
        /// </summary>
        private void AuthenticateInternal(AuthenticationCredentials authenticationCredentials, Action<IssueCompletedEventArgs> callback)
        {
            this.Issue(authenticationCredentials, callback);
        }

        #region LiveId Methods
        /// <summary>
        /// Its SignOnComplete and DeviceSignOnComplete events are relayed to SignInComplete and
        /// DeviceSignInComplete.
        /// </summary>
        private LiveIDTokenManager LiveIdTokenManager
        {
            get
            {
                if (this._liveIdTokenManager == null)
                {
                    _liveIdTokenManager = new LiveIDTokenManager();
                    this._liveIdTokenManager.SignOnComplete += LiveIdTokenManagerSignOnComplete;
                    this._liveIdTokenManager.DeviceSignOnComplete += LiveIdTokenManagerDeviceSignOnComplete;
                }

                return this._liveIdTokenManager;
            }
        }

        /// <summary>
        /// Starts the device step; the device token arrives through DeviceSignInComplete.
        /// </summary>
        public void AuthenticateDevice(ClientCredentials clientCredentials)
        {
            this.AuthenticateLiveIdDeviceInternal(clientCredentials);
        }

        public void Authenticate(ClientCredentials clientCredentials, RequestSecurityTokenResponse deviceTokenResponse)
        {
            this.Authenticate(clientCredentials, deviceTokenResponse, string.Empty);
        }

        /// <summary>
        /// Reports device sign-in results from the token manager; the AuthenticationCredentials
        /// LiveId flow subscribes to it only while its device step runs.
        /// </summary>
        public event EventHandler<SignOnCompletedEventArgs> DeviceSignInComplete;

        /// <summary>
        /// A null device token falls back to the federation user name path at ServiceUri, which
        /// needs claims mode; otherwise only the requested token of the device response is passed
        /// on and keyType is not used.
        /// </summary>
        public void Authenticate(ClientCredentials clientCredentials, RequestSecurityTokenResponse deviceTokenResponse, string keyType)
        {
            if (deviceTokenResponse == null)
            {
                this.Authenticate(clientCredentials, keyType);
            }
            else
            {
                this.AuthenticateLiveIdInternal(clientCredentials, deviceTokenResponse.RequestedSecurityToken);
            }  
        }

        private void AuthenticateLiveIdDeviceInternal(ClientCredentials clientCredentials)
        {
            // Allowed in LiveId and OnlineFederation modes as reported by the main metadata; the
            // policy must also be an OnlinePolicyConfiguration.
            ClientExceptionHelper.Assert(this.ServiceEndpointMetadata.AuthenticationType == AuthenticationProviderType.LiveId ||
                this.ServiceEndpointMetadata.AuthenticationType == AuthenticationProviderType.OnlineFederation,
                "Authenticate is not supported when not in claims mode with LiveId!");

            ClientExceptionHelper.ThrowIfNull(clientCredentials, "clientCredentials");

            OnlinePolicyConfiguration onlinePolicyConfiguration = this.ServiceEndpointMetadata.PolicyConfiguration as OnlinePolicyConfiguration;
            ClientExceptionHelper.ThrowIfNull(onlinePolicyConfiguration, "liveConfiguration");
            
            // The device step goes to the Username issuer's address; without such an issuer
            // nothing is sent and no event is raised.
            IssuerEndpoint usernameIssuerEndpoint = this.ServiceEndpointMetadata.IssuerEndpoints.GetIssuerEndpoint(TokenServiceCredentialType.Username);
            if (usernameIssuerEndpoint != null)
            {
                this.LiveIdTokenManager.AuthenticateDevice(
                    usernameIssuerEndpoint.IssuerAddress.Uri,
                    clientCredentials);
            }
        }

        /// <summary>
        /// LiveId user step that presents the device token; appliesTo and policy come from the
        /// online policy configuration and the result comes back through SignInComplete.
        /// </summary>
        private void AuthenticateLiveIdInternal(ClientCredentials clientCredentials, RequestedSecurityToken deviceToken)
        {
            ClientExceptionHelper.Assert(this.ServiceEndpointMetadata.AuthenticationType == AuthenticationProviderType.LiveId || 
                this.ServiceEndpointMetadata.AuthenticationType == AuthenticationProviderType.OnlineFederation,
                "Authenticate is not supported when not in claims mode with LiveId!");

            ClientExceptionHelper.ThrowIfNull(clientCredentials, "clientCredentials");
            ClientExceptionHelper.ThrowIfNull(deviceToken, "deviceToken");
            
            OnlinePolicyConfiguration onlinePolicyConfiguration = this.ServiceEndpointMetadata.PolicyConfiguration as OnlinePolicyConfiguration;
            ClientExceptionHelper.ThrowIfNull(onlinePolicyConfiguration, "liveConfiguration");

            IssuerEndpoint usernameIssuerEndpoint = this.ServiceEndpointMetadata.IssuerEndpoints.GetIssuerEndpoint(TokenServiceCredentialType.Username);
            string appliesTo = onlinePolicyConfiguration.AppliesTo;

            // As in the device step, a missing Username issuer means no request and no event.
            if(usernameIssuerEndpoint != null)
            {
                this.LiveIdTokenManager.Authenticate(
                    usernameIssuerEndpoint.IssuerAddress.Uri,
                    deviceToken,
                    clientCredentials,
                    appliesTo,
                    onlinePolicyConfiguration.Policy);
            }
        }

        private void LiveIdTokenManagerSignOnComplete(object sender, SignOnCompletedEventArgs e)
        {
            this.RaiseSigninEventForExternalCallers(sender, e);
        }

        /// <summary>
        /// Rebuilds the arguments so the external event carries the token only on success, keeping
        /// the token manager's sender.
        /// </summary>
        private void RaiseSigninEventForExternalCallers(object sender, SignOnCompletedEventArgs e)
        {
            if (this.SignInComplete != null)
            {
                var signOnCompletedEvent = new SignOnCompletedEventArgs(
                    e.Error,
                    e.Cancelled,
                    e.UserState,
                    e.Error == null && !e.Cancelled ? e.Result : null);
                this.SignInComplete(sender, signOnCompletedEvent);
            }
        }

        private void LiveIdTokenManagerDeviceSignOnComplete(object sender, SignOnCompletedEventArgs e)
        {
            this.RaiseDeviceSigninEventForExternalCallers(sender, e);
        }

        /// <summary>
        /// Same filtering as the sign-in relay, raised on DeviceSignInComplete.
        /// </summary>
        private void RaiseDeviceSigninEventForExternalCallers(object sender, SignOnCompletedEventArgs e)
        {
            if (this.DeviceSignInComplete != null)
            {
                var signOnCompletedEvent = new SignOnCompletedEventArgs(
                    e.Error,
                    e.Cancelled,
                    e.UserState,
                    e.Error == null && !e.Cancelled ? e.Result : null);
                this.DeviceSignInComplete(sender, signOnCompletedEvent);
            }
        }
        #endregion LiveId Methods

        /// <summary>
        /// Chosen lazily from ServiceEndpoints, so it depends on the metadata load having set that
        /// dictionary.
        /// </summary>
        public ServiceEndpoint CurrentServiceEndpoint
        {
            get
            {
                if (this.currentServiceEndpoint == null)
                {
                    foreach (ServiceEndpoint endpoint in this.ServiceEndpoints.Values)
                    {
                        // Only port and scheme are compared and the first match in enumeration
                        // order wins. Example: an https ServiceUri on port 443 picks the first
                        // https endpoint on 443 whatever its host or path; with no match the cache
                        // stays null and the search repeats on the next read.
                        if (ServiceUri.Port == endpoint.Address.Uri.Port && ServiceUri.Scheme == endpoint.Address.Uri.Scheme)
                        {
                            this.currentServiceEndpoint = endpoint;
                            break;
                        }
                    }
                }

                return this.currentServiceEndpoint;
            }

            // An explicit value overrides the search; assigning null brings the search back.
            set
            {
                this.currentServiceEndpoint = value;
            }
        }

        public IssuerEndpoint CurrentIssuer
        {
            get
            {
                // Derived from the binding of the current endpoint, so it is null whenever no
                // endpoint matched.
                return CurrentServiceEndpoint == null ? null : ServiceMetadataUtility.GetIssuer(CurrentServiceEndpoint.Binding);
            }

            // The issuer is never set directly; it always follows CurrentServiceEndpoint.
            set { throw new NotSupportedException(); }
        }
        
        /// <summary>
        /// Assigned each time the main metadata reports a successful load.
        /// </summary>
        public ServiceEndpointMetadata.ServiceEndpointDictionary ServiceEndpoints { get; internal set; }

        /// <summary>
        /// Raised by the public GetIdentityProvider with the lookup result, or with null arguments
        /// when no online trust configuration exists.
        /// </summary>
        public event EventHandler<IdentityProvidersLoadCompletedEventArgs> IdentityProviderLoaded;
        
        /// <summary>
        /// Reports outcomes of Authenticate(AuthenticationCredentials); on failure the credentials
        /// in the arguments are null.
        /// </summary>
        public event EventHandler<AuthenticationCompletedEventArgs> AuthenticationComplete;

        public PolicyConfiguration PolicyConfiguration
        {
            get { return ServiceEndpointMetadata.PolicyConfiguration; }
        }

        /// <summary>
        /// Type tests run in this order and the first match wins; a null or unrecognized policy
        /// gives None.
        /// </summary>
        public AuthenticationProviderType AuthenticationType
        {
            get
            {
                if (this.PolicyConfiguration is WindowsPolicyConfiguration)
                {
                    return AuthenticationProviderType.ActiveDirectory;
                }

                if (this.PolicyConfiguration is ClaimsPolicyConfiguration)
                {
                    return AuthenticationProviderType.Federation;
                }

                if (this.PolicyConfiguration is LiveIdPolicyConfiguration)
                {
                    return AuthenticationProviderType.LiveId;
                }

                if (this.PolicyConfiguration is OnlineFederationPolicyConfiguration)
                {
                    return AuthenticationProviderType.OnlineFederation;
                }

                return AuthenticationProviderType.None;
            }
        }

        /// <summary>
        /// Dispatches on the mode derived from the loaded policy; the token flows report on
        /// AuthenticationComplete when their requests finish.
        /// </summary>
        public void Authenticate(AuthenticationCredentials authenticationCredentials)
        {
            ClientExceptionHelper.ThrowIfNull(authenticationCredentials, "authenticationCredentials");

            switch (this.AuthenticationType)
            {
                case AuthenticationProviderType.OnlineFederation:
                    AuthenticateOnlineFederationInternal(authenticationCredentials);
                    break;
                case AuthenticationProviderType.Federation:
                    this.AuthenticateFederationInternal(authenticationCredentials);
                    break;
                case AuthenticationProviderType.LiveId:
                    this.AuthenticateLiveIdInternal(authenticationCredentials);
                    break;
                // ActiveDirectory and any unrecognized mode send no token request: success is
                // raised before this method returns, with the caller's credentials unchanged.
                case AuthenticationProviderType.ActiveDirectory:
                    FireAuthenticationCompletedSuccess(authenticationCredentials);
                    break;
                default:
                    FireAuthenticationCompletedSuccess(authenticationCredentials);
                    break;
            }
        }

        private void FireAuthenticationCompletedSuccess(AuthenticationCredentials authenticationCredentials)
        {
            var authenticationCompletedEvent = new AuthenticationCompletedEventArgs(null, false, null, authenticationCredentials);
            FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedEvent);
        }

        /// <summary>
        /// With an existing token this exchanges it for a service token, otherwise it sends the
        /// user's credentials to the issuer.
        /// </summary>
        private void AuthenticateFederationInternal(AuthenticationCredentials authenticationCredentials)
        {
            if (authenticationCredentials.SecurityTokenResponse != null)
            {
                this.AuthenticateFederationTokenInternal(authenticationCredentials);
            }
            else
            {
                // The default target is the address of the current service endpoint, which
                // requires the metadata to have loaded and an endpoint to match.
                if (authenticationCredentials.AppliesTo == null)
                {
                    authenticationCredentials.AppliesTo = CurrentServiceEndpoint.Address.Uri;
                }
                authenticationCredentials.EndpointType = this.GetCredentialsEndpointType(authenticationCredentials.ClientCredentials);
                // A HomeRealm selects issuers from the cross-realm collection keyed by that realm;
                // they are read without a load, so they must already be cached.
                authenticationCredentials.IssuerEndpoints =
                    authenticationCredentials.HomeRealm != null
                        ? CrossRealmIssuerEndpoints[authenticationCredentials.HomeRealm]
                        : IssuerEndpoints;

                // Passing the same object twice means the issued token is written back into the
                // caller's credentials.
                AuthenticateAndReturnToExternalCaller(authenticationCredentials, authenticationCredentials);
            }
        }

        /// <summary>
        /// Separates the bundle a request is built from and the object handed back on success, so
        /// token exchanges can return a new wrapper while user sign-ins return the caller's own
        /// object.
        /// </summary>
        private void AuthenticateAndReturnToExternalCaller(
            AuthenticationCredentials credentialsForAuthentication,
            AuthenticationCredentials returnCredentials)
        {
            this.AuthenticateInternal(
                                        credentialsForAuthentication,
                                        issueCompletedArgs =>this.HandleIssueComplete(returnCredentials, issueCompletedArgs));
        }

        private void HandleIssueComplete(
                            AuthenticationCredentials returnCredentials,
                            IssueCompletedEventArgs issueCompletedArgs)
        {
            // A null Result is treated as failure even when Error is null; the event then carries
            // null credentials.
            if (issueCompletedArgs.Error != null || issueCompletedArgs.Result == null)
            {
                AuthenticationCompletedEventArgs authenticationCompletedResult =
                    new AuthenticationCompletedEventArgs(
                        issueCompletedArgs.Error,
                        issueCompletedArgs.Cancelled,
                        issueCompletedArgs.UserState,
                        null);
                this.FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedResult);
            }
            else
            {
                // The issued token replaces any response the return object held, so after a user
                // sign-in the caller's own credentials carry the new token.
                returnCredentials.SecurityTokenResponse = issueCompletedArgs.Result;

                var authenticationCompletedEvent = new AuthenticationCompletedEventArgs(
                                                issueCompletedArgs.Error,
                                                issueCompletedArgs.Cancelled,
                                                issueCompletedArgs.UserState,
                                                returnCredentials);
                this.FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedEvent);
            }
        }

        /// <summary>
        /// Exchanges the caller's token for a service token; the caller's object becomes the
        /// SupportingCredentials of a new wrapper, which receives the issued token.
        /// </summary>
        private AuthenticationCredentials AuthenticateFederationTokenInternal(AuthenticationCredentials authenticationCredentials)
        {
            AuthenticationCredentials crmTokenResponseCredentials =
                new AuthenticationCredentials { SupportingCredentials = authenticationCredentials };

            if (authenticationCredentials.AppliesTo == null)
            {
                authenticationCredentials.AppliesTo = CurrentServiceEndpoint.Address.Uri;
            }
            // Fixed settings for the exchange: _tokenEndpointType, an empty key type and the main
            // issuers, replacing whatever the caller had put there.
            authenticationCredentials.EndpointType = _tokenEndpointType;
            authenticationCredentials.KeyType = string.Empty;
            authenticationCredentials.IssuerEndpoints = IssuerEndpoints;

            // The private Issue sends the caller's response as the supporting token, because it is
            // the request bundle's own response, provided it holds a requested token.
            AuthenticateAndReturnToExternalCaller(authenticationCredentials, crmTokenResponseCredentials);

            return crmTokenResponseCredentials;
        }

        /// <summary>
        /// LiveId sign-in in two steps: a device step with the client credentials of
        /// SupportingCredentials, then a user step with the outer ClientCredentials presenting the
        /// device token.
        /// </summary>
        private void AuthenticateLiveIdInternal(AuthenticationCredentials authenticationCredentials)
        {
            ClientExceptionHelper.ThrowIfNull(authenticationCredentials.ClientCredentials, "authenticationCredentials.ClientCredentials");
            ClientExceptionHelper.ThrowIfNullOrEmpty(authenticationCredentials.ClientCredentials.UserName.UserName, "authenticationCredentials.ClientCredentials.UserName.UserName");
            ClientExceptionHelper.ThrowIfNullOrEmpty(authenticationCredentials.ClientCredentials.UserName.Password, "authenticationCredentials.ClientCredentials.UserName.Password");
            // The user's name and password must be present before anything starts.
            ClientExceptionHelper.ThrowIfNull(authenticationCredentials.SupportingCredentials, "authenticationCredentials.SupportingCredentials");

            OnlinePolicyConfiguration onlinePolicyConfiguration = this.PolicyConfiguration as OnlinePolicyConfiguration;
            ClientExceptionHelper.ThrowIfNull(onlinePolicyConfiguration, "onlinePolicy");

            AuthenticationCredentials crmTokenResponseCredentials = new AuthenticationCredentials();

            // The chain starts only when the supporting credentials carry no token yet; the device
            // credentials then need a user name and password too.
            if (authenticationCredentials.SupportingCredentials.SecurityTokenResponse == null)
            {
                ClientExceptionHelper.ThrowIfNull(authenticationCredentials.SupportingCredentials.ClientCredentials, "authenticationCredentials.SupportingCredentials.ClientCredentials");
                ClientExceptionHelper.ThrowIfNullOrEmpty(authenticationCredentials.SupportingCredentials.ClientCredentials.UserName.UserName, "authenticationCredentials.SupportingCredentials.ClientCredentials.UserName.UserName");
                ClientExceptionHelper.ThrowIfNullOrEmpty(authenticationCredentials.SupportingCredentials.ClientCredentials.UserName.Password, "authenticationCredentials.SupportingCredentials.ClientCredentials.UserName.Password");

                // Parked for ServiceConfiguration_DeviceSignInComplete, which needs them once the
                // device token is back.
                this.liveIdUserCredentials = authenticationCredentials.ClientCredentials;
                // Attached before the device step starts, so an early completion is not missed;
                // the handler removes itself.
                this.DeviceSignInComplete += this.ServiceConfiguration_DeviceSignInComplete;
                this.AuthenticateDevice(authenticationCredentials.SupportingCredentials.ClientCredentials);
            }
        }

        private void ServiceConfiguration_DeviceSignInComplete(object sender, SignOnCompletedEventArgs args)
        {
            // Removed first so that later device sign-ins on this instance do not restart this
            // chain.
            this.DeviceSignInComplete -= this.ServiceConfiguration_DeviceSignInComplete;
            if (args.Error != null)
            {
                AuthenticationCompletedEventArgs authenticationCompletedResult =
                    new AuthenticationCompletedEventArgs(args.Error, args.Cancelled, args.UserState, null);
                this.FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedResult);
            }
            else
            {
                this.SignInComplete += this.ServiceConfiguration_SignInComplete;
                // Subscribed before the call for the same reason; a non-null device response sent
                // through the public overload leads to the LiveId user step.
                this.Authenticate(this.liveIdUserCredentials, args.Result);
            }

            // Cleared whether or not the device step succeeded; on success the value has already
            // been passed to Authenticate.
            this.liveIdUserCredentials = null;
        }

        private void ServiceConfiguration_SignInComplete(object sender, SignOnCompletedEventArgs args)
        {
            // Self-removal keeps later, unrelated SignInComplete raises from reaching this chain.
            this.SignInComplete -= this.ServiceConfiguration_SignInComplete;
            if (args.Error != null)
            {
                AuthenticationCompletedEventArgs authenticationCompletedResult =
                    new AuthenticationCompletedEventArgs(args.Error, args.Cancelled, args.UserState, null);
                this.FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedResult);
            }
            else
            {
                // On success the caller gets a new bundle holding only the user token response,
                // which the relay sets to null when the step was cancelled.
                var liveIdTokenResponseCredentials = new AuthenticationCredentials { SecurityTokenResponse = args.Result };
                var authenticationCompletedEvent = new AuthenticationCompletedEventArgs(args.Error, args.Cancelled, args.UserState, liveIdTokenResponseCredentials);
                this.FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedEvent);
            }
        }

        /// <summary>
        /// Online federation: finds the user's identity provider, then signs in directly with it
        /// for OrgId, or with two hops through the home realm otherwise.
        /// </summary>
        private void AuthenticateOnlineFederationInternal(AuthenticationCredentials authenticationCredentials)
        {
            OnlinePolicyConfiguration onlinePolicy = this.PolicyConfiguration as OnlinePolicyConfiguration;
            ClientExceptionHelper.ThrowIfNull(onlinePolicy, "onlinePolicy");

            // The first OrgIdentityProviderTrustConfiguration among the online providers is used;
            // if there are several, the dictionary's enumeration order decides.
            OrgIdentityProviderTrustConfiguration liveTrustConfig = onlinePolicy.OnlineProviders.Values.OfType<OrgIdentityProviderTrustConfiguration>().FirstOrDefault();
            ClientExceptionHelper.ThrowIfNull(liveTrustConfig, "liveTrustConfig");
            // An existing token skips discovery and goes straight to the cross-realm exchange.
            if (authenticationCredentials.SecurityTokenResponse != null)
            {
                this.AuthenticateOnlineFederationTokenInternal(liveTrustConfig, authenticationCredentials);
            }
            else
            {
                bool authWithOrgId = true;
                if (authenticationCredentials.HomeRealm == null)
                {
                    string userPrincipalName;
                    // An explicit UserPrincipalName wins; otherwise it is taken from the user
                    // name, which must contain '@'.
                    if(string.IsNullOrEmpty(authenticationCredentials.UserPrincipalName))
                    {
                        userPrincipalName = GetUserPrincipalName(authenticationCredentials.ClientCredentials);
                    }
                    else
                    {
                        userPrincipalName = authenticationCredentials.UserPrincipalName;
                    }

                    // The rest of the flow runs in the lookup callback, once the identity provider
                    // lookup answers.
                    this.GetIdentityProviderInternal(userPrincipalName, (s, args) =>
                    {
                        IdentityProvider identityProvider = args.Result;
                        ClientExceptionHelper.ThrowIfNull(identityProvider, "identityProvider");

                        // The provider's service URL becomes the HomeRealm that keys both the
                        // OnlineProviders check and the cross-realm issuer lookups below.
                        authenticationCredentials.HomeRealm = identityProvider.ServiceUrl;
                        authWithOrgId = identityProvider.IdentityProviderType == IdentityProviderType.OrgId;
                        if (authWithOrgId)
                        {
                            ClientExceptionHelper.Assert(onlinePolicy.OnlineProviders.ContainsKey(authenticationCredentials.HomeRealm), "Online Identity Provider NOT found!  {0}", identityProvider.ServiceUrl);
                        }

                        if (authWithOrgId)
                        {
                            // OrgId path: one request with endpoint type Username to issuers read
                            // from the cross-realm collection without a load, for the trust
                            // configuration's AppliesTo; the token is written back to the caller's
                            // credentials.
                            authenticationCredentials.AppliesTo = new Uri(liveTrustConfig.AppliesTo);
                            authenticationCredentials.IssuerEndpoints = CrossRealmIssuerEndpoints[authenticationCredentials.HomeRealm];
                            authenticationCredentials.EndpointType = TokenServiceCredentialType.Username;
                            AuthenticateAndReturnToExternalCaller(authenticationCredentials, authenticationCredentials);
                        }
                        else
                        {
                            // Federated path, first hop: a bearer token from the home realm STS
                            // for the trust configuration's identifier, with the endpoint type
                            // inferred from the credentials.
                            authenticationCredentials.AppliesTo = liveTrustConfig.Identifier;
                            authenticationCredentials.KeyType = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer";
                            authenticationCredentials.EndpointType = this.GetCredentialsEndpointType(authenticationCredentials.ClientCredentials);
                            // Loads the home realm's issuers if they are not cached, then runs the
                            // first hop; a failed load is reported through SignInComplete.
                            AuthenticateCrossRealmCore(
                                                authenticationCredentials.HomeRealm,
                                                () =>
                                                {
                                                    // Replace cross-realm issuer endpoints with home realm endpoints
                                                    authenticationCredentials.IssuerEndpoints = CrossRealmIssuerEndpoints[authenticationCredentials.HomeRealm];

                                                    AuthenticateInternal(
                                                        authenticationCredentials,
                                                        issueCompletedArgs =>
                                                        {
                                                            // A failed first hop ends the flow on
                                                            // AuthenticationComplete with null credentials.
                                                            if (issueCompletedArgs.Error != null || issueCompletedArgs.Result == null)
                                                            {
                                                                var authenticationCompletedResult =
                                                                    new AuthenticationCompletedEventArgs(
                                                                        issueCompletedArgs.Error,
                                                                        issueCompletedArgs.Cancelled,
                                                                        issueCompletedArgs.UserState,
                                                                        null);
                                                                this.FireAuthenticationCompletedEventForExternalCaller(authenticationCompletedResult);
                                                                return;
                                                            }

                                                            // The home realm token is stored on the caller's
                                                            // credentials so the next bundle can send it as its
                                                            // supporting token.
                                                            authenticationCredentials.SecurityTokenResponse = issueCompletedArgs.Result;

                                                            // Second hop: a new bundle with no token of its own,
                                                            // so the private Issue sends the home realm token
                                                            // from SupportingCredentials, with endpoint type
                                                            // SymmetricToken.
                                                            AuthenticationCredentials liveIdTokenCredentials = new AuthenticationCredentials();
                                                            liveIdTokenCredentials.SupportingCredentials = authenticationCredentials;
                                                            liveIdTokenCredentials.AppliesTo = new Uri(liveTrustConfig.AppliesTo);
                                                            // Read without a load; issuers for the trust
                                                            // endpoint's realm must already be in the
                                                            // cross-realm collection.
                                                            liveIdTokenCredentials.IssuerEndpoints = CrossRealmIssuerEndpoints[liveTrustConfig.Endpoint.GetServiceRoot()];
                                                            liveIdTokenCredentials.EndpointType = TokenServiceCredentialType.SymmetricToken;
                                                            // The private Issue overload assigns RequestType
                                                            // again from the issuer's trust version, so this
                                                            // value is replaced before sending.
                                                            liveIdTokenCredentials.RequestType = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue";
                                                            AuthenticateAndReturnToExternalCaller(liveIdTokenCredentials, liveIdTokenCredentials);
                                                        });
                                                });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Presents an existing token to HomeRealm if set, or else to the realm of the trust
        /// configuration's endpoint, through the cross-realm token path; the wrapper receives the
        /// issued token.
        /// </summary>
        private void AuthenticateOnlineFederationTokenInternal(IdentityProviderTrustConfiguration liveTrustConfig, AuthenticationCredentials authenticationCredentials)
        {
            var returnCredentials = new AuthenticationCredentials { SupportingCredentials = authenticationCredentials };
                
            // Example: with AppliesTo unset the trust configuration's AppliesTo string is used;
            // with AppliesTo set, its absolute URI is.
            string appliesTo = authenticationCredentials.AppliesTo == null
                ? liveTrustConfig.AppliesTo
                : authenticationCredentials.AppliesTo.AbsoluteUri;

            var homeRealm = authenticationCredentials.HomeRealm ?? liveTrustConfig.Endpoint.GetServiceRoot();

            // The cross-realm path loads the realm's issuers if needed and uses SymmetricToken;
            // HandleIssueComplete then reports on AuthenticationComplete.
            AuthenticateCrossRealmInternal(
                authenticationCredentials.SecurityTokenResponse,
                appliesTo,
                homeRealm,
                (issueCompletedArgs) => this.HandleIssueComplete(
                                            returnCredentials,
                                            issueCompletedArgs));
        }

        /// <summary>
        /// Requires a user name in UPN form; anything else trips the assert.
        /// </summary>
        internal string GetUserPrincipalName(ClientCredentials clientCredentials)
        {
            string userPrincipalName = string.Empty;

            // Whitespace-only names are skipped, leaving the empty string that the assert rejects.
            if (!string.IsNullOrWhiteSpace(clientCredentials.UserName.UserName))
            {
                userPrincipalName = ExtractUserName(clientCredentials.UserName.UserName);
            }
            ClientExceptionHelper.Assert(!string.IsNullOrEmpty(userPrincipalName), "clientCredentials.UserName.UserName or clientCredentials.Windows.ClientCredential.UserName MUST be populated!");
            return userPrincipalName;
        }
        
        /// <summary>
        /// The result arrives on IdentityProviderLoaded.
        /// </summary>
        public void GetIdentityProvider(string userPrincipalName)
        {
            this.GetIdentityProviderInternal(userPrincipalName);
        }

        private void GetIdentityProviderInternal(string userPrincipalName, EventHandler<IdentityProvidersLoadCompletedEventArgs> callback = null)
        {
            // Each lookup keeps its own handler, so lookups started before an earlier one
            // completes each answer their own caller.
            EventHandler<IdentityProvidersLoadCompletedEventArgs> identityProvidersHandler;
            if (callback == null)
            {
                identityProvidersHandler = (s, args) => this.IdentityProviderLoaded(this, args);
            }
            else
            {
                identityProvidersHandler = callback;
            }

            // Without an online policy holding an OrgId trust configuration there is nothing to
            // query, and the handler is called at once with null arguments.
            var onlineTrustConfig = this.TryGetOnlineTrustConfiguration();
            if (onlineTrustConfig == null)
            {
                identityProvidersHandler(this, null);
            }
            else
            {
                EventHandler<IdentityProvidersLoadCompletedEventArgs> lookupHandler = null;
                lookupHandler = (s, e) =>
                {
                    // Replies for other principal names are ignored; the comparison is exact and
                    // case-sensitive, so one reply answers every pending lookup for that name.
                    if (e.UserPrincipalName.Equals(userPrincipalName))
                    {
                        // Removed on its own reply so the shared lookup instance does not keep
                        // this handler and its captured state.
                        IdentityProviderLookup.Instance.identityProvidersLoaded -= lookupHandler;
                        identityProvidersHandler(this, e);
                    }
                };
                IdentityProviderLookup.Instance.identityProvidersLoaded += lookupHandler;
                // The handler is attached before the request, so a reply raised at once is not
                // missed.
                IdentityProviderLookup.Instance.GetIdentityProviderAsync(onlineTrustConfig.Endpoint.GetServiceRoot(), onlineTrustConfig.Endpoint.GetServiceRoot(), userPrincipalName);
            }
        }

        /// <summary>
        /// Null when the policy is not an online one or lists no OrgId trust configuration.
        /// </summary>
        private IdentityProviderTrustConfiguration TryGetOnlineTrustConfiguration()
        {
            var onlinePolicy = this.PolicyConfiguration as OnlinePolicyConfiguration;

            if (onlinePolicy == null)
            {
                return null;
            }

            return onlinePolicy.OnlineProviders.Values.OfType<OrgIdentityProviderTrustConfiguration>().FirstOrDefault();
        }

        private string ExtractUserName(string userName)
        {
            // Example: a name containing '@' is returned unchanged; a DOMAIN\name form returns
            // empty.
            if(!userName.Contains("@"))
            {
                return string.Empty;
            }

            return userName;
        }

        /// <summary>
        /// Common exit for the AuthenticationCredentials flows; with no subscriber the outcome is
        /// dropped.
        /// </summary>
        private void FireAuthenticationCompletedEventForExternalCaller(AuthenticationCompletedEventArgs args)
        {
            if (this.AuthenticationComplete != null)
            {
                AuthenticationComplete(this, args);
            }
        }

        private static readonly object _lockObject = new object();
    }
}
