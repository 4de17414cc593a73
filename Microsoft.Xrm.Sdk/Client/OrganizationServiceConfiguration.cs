using System;
using System.ServiceModel.Description;
using SL.IdentityModel.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Contains all of the properties that determine how the ServiceProxy communicates to
    /// the organization service.
    /// </summary>
    public sealed class OrganizationServiceConfiguration : IServiceConfiguration<IOrganizationService>, IServiceManagement<IOrganizationService>
    {
        private object _lockObject = new object();
        /// <summary>
        /// Blocks parameterless construction, so every instance has an inner configuration.
        /// </summary>
        private OrganizationServiceConfiguration() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrganizationServiceConfiguration"/> class.
        /// Performs a metadata discovery on the given service metadata to determine the end points 
        /// of the service along with its encryption parameters.
        /// </summary>
        /// <param name="serviceUri">The service URI.</param>
        internal OrganizationServiceConfiguration(Uri serviceUri)
            : this(serviceUri, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrganizationServiceConfiguration"/> class.
        /// </summary>
        /// <param name="serviceUri">The service URI.</param>
        /// <param name="metadataLoaded">The metadata loaded.</param>
        internal OrganizationServiceConfiguration(Uri serviceUri, EventHandler<ServiceMetadataLoadedEventArgs> metadataLoaded)
        {
            // The inner configuration receives the forwarding handler, so metadata events reach
            // listeners with this object as sender rather than the inner one.
            service = new ServiceConfiguration<IOrganizationService>(serviceUri,ServiceMetadataLoaded);
            // These subscriptions re-raise each inner event from this object. A listener that
            // compares the sender against this instance depends on them.
            service.DeviceSignInComplete += ServiceDeviceSignInComplete;
            service.SignInComplete += ServiceSignInComplete;
            service.MetadataLoadFailure += ServiceMetadataLoadFailure;
            service.AuthenticationComplete += OnInnerServiceAuthenticationComplete;
            // The caller's handler is attached only after the inner configuration is built. It
            // receives only the metadata events raised after this line.
            MetadataLoaded += metadataLoaded;
        }
        /// <summary>
        /// All endpoint, issuer and policy state lives here. This class keeps no copy, so reads and
        /// writes through it always reflect the inner configuration. It is assigned only in the
        /// constructor.
        /// </summary>
        private readonly ServiceConfiguration<IOrganizationService> service;
        private const String XrmServicesRoot = "xrmservices/";

        #region Properties
        /// <summary>
        /// Gets or sets the currently active service endpoint for this connection
        /// </summary>
        public ServiceEndpoint CurrentServiceEndpoint
        {
            get { return service.CurrentServiceEndpoint; }
            // The value is stored only in the inner configuration, so a later read here or there
            // sees the same endpoint.
            set { service.CurrentServiceEndpoint = value; }
        }

        /// <summary>
        /// Gets or sets the currently active identity provider for this connection
        /// </summary>
        public IssuerEndpoint CurrentIssuer
        {
            get { return service.CurrentIssuer; }
            set { service.CurrentIssuer = value; }
        }

        /// <summary>
        /// Gets the authentication type for this connection
        /// </summary>
        public AuthenticationProviderType AuthenticationType
        {
            get
            {
                return service.AuthenticationType;
            }
        }

        /// <summary>
        /// Gets the Service Endpoints
        /// </summary>
        public ServiceEndpointMetadata.ServiceEndpointDictionary ServiceEndpoints
        {
            get
            {
                return service.ServiceEndpoints;
            }
        }

        /// <summary>
        /// Gets the collection of IssuerEndpoints
        /// </summary>
        public IssuerEndpointDictionary IssuerEndpoints
        {
            get
            {
                return service.IssuerEndpoints;
            }
        }

        /// <summary>
        /// Gets the collection of Cross Realm IssuerEndpoints
        /// </summary>
        public CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints
        {
            get
            {
                return service.CrossRealmIssuerEndpoints;
            }
        }

        /// <summary>
        /// Gets the policy configuration object
        /// </summary>
        public PolicyConfiguration PolicyConfiguration
        {
            get
            {
                return service.PolicyConfiguration;
            }
        }

        /// <summary>
        /// Authenticates this service configuration instance with given authentication credentials.
        /// </summary>
        /// <param name="authenticationCredentials">The authentication credentials.</param>
        public void Authenticate(AuthenticationCredentials authenticationCredentials)
        {
            // Every Authenticate overload only delegates. This class adds no argument checks or
            // state of its own.
            service.Authenticate(authenticationCredentials);
        }
        #endregion

        #region IServiceConfiguration<IOrganizationService> Members

        /// <summary>
        /// Gets the service uri.
        /// </summary>
        /// <value>The service uri.</value>
        public Uri ServiceUri
        {
            get
            {
                return service.ServiceUri;
            }
        }

        /// <summary>
        /// Gets the service endpoint metadata.
        /// </summary>
        /// <value>The service endpoint metadata.</value>
        public ServiceEndpointMetadata ServiceEndpointMetadata
        {
            get
            {
                return service.ServiceEndpointMetadata;
            }
        }

        public void Authenticate(ClientCredentials clientCredentials, Uri uri, string keyType)
        {
            // The URI and key type are passed on unchanged.
            service.Authenticate(clientCredentials,uri,keyType);
        }

        public void Authenticate(RequestSecurityTokenResponse securityToken, Uri uri, string keyType)
        {
            service.Authenticate(securityToken,uri,keyType);
        }

        public void Authenticate(ClientCredentials clientCredentials)
        {
            service.Authenticate(clientCredentials);
        }

        public void Authenticate(RequestSecurityTokenResponse securityTokenResponse)
        {
            service.Authenticate(securityTokenResponse);
        }

        /// <summary>
        /// The applies-to value and the cross-realm STS address are passed on unchanged.
        /// </summary>
        public void AuthenticateCrossRealm(ClientCredentials clientCredentials, string appliesTo, Uri crossRealmSts)
        {
            service.AuthenticateCrossRealm(clientCredentials,appliesTo,crossRealmSts);
        }

        public void AuthenticateCrossRealm(RequestSecurityTokenResponse securityTokenResponse, string appliesTo, Uri crossRealmSts)
        {
            service.AuthenticateCrossRealm(securityTokenResponse,appliesTo,crossRealmSts);
        }

        public void Authenticate(ClientCredentials clientCredentials, RequestSecurityTokenResponse deviceSecurityToken)
        {
            service.Authenticate(clientCredentials,deviceSecurityToken);
        }

        public void AuthenticateDevice(ClientCredentials clientCredentials)
        {
            service.AuthenticateDevice(clientCredentials);
        }

        /// <summary>
        /// Occurs when authentication completed.
        /// </summary>
        public event EventHandler<AuthenticationCompletedEventArgs> AuthenticationComplete;

        /// <summary>
        /// Occurs when sign in completed.
        /// </summary>
        public event EventHandler<SignOnCompletedEventArgs> SignInComplete;

        /// <summary>
        /// Occurs when metadata loading is completed.
        /// </summary>
        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;

        /// <summary>
        /// Occurs when device sign in completes.
        /// </summary>
        public event EventHandler<SignOnCompletedEventArgs> DeviceSignInComplete;

        /// <summary>
        /// Occurs when metadata load /failure.
        /// </summary>
        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;

        /// <summary>
        /// Occurs when the Identity Provider is loaded for a cloud deployment
        /// </summary>
        public event EventHandler<IdentityProvidersLoadCompletedEventArgs> IdentityProviderLoaded;

        #region Helper methods

        private void OnMetadataLoaded(ServiceMetadataLoadedEventArgs args)
        {
            // With no subscribers the event field is null, and invoking it would throw
            // NullReferenceException. The same check guards each forwarder below.
            if (MetadataLoaded != null)
            { MetadataLoaded(this, args); }
        }

        private void ServiceMetadataLoaded(object sender,ServiceMetadataLoadedEventArgs e)
        {
            OnMetadataLoaded(e);
        }

        private void OnSignInCompleted(SignOnCompletedEventArgs args)
        {
            if (SignInComplete != null)
            { SignInComplete(this, args); }
        }

        private void ServiceSignInComplete(object sender,SignOnCompletedEventArgs e)
        {
            OnSignInCompleted(e);
        }

        private void OnDeviceSignInCompleted(SignOnCompletedEventArgs args)
        {
            if (DeviceSignInComplete != null)
            { DeviceSignInComplete(this, args); }
        }

        private void ServiceDeviceSignInComplete(object sender, SignOnCompletedEventArgs e)
        {
            OnDeviceSignInCompleted(e);
        }

        private void OnMetadataLoadFailure(ServiceMetadataLoadedEventArgs args)
        {
            if (MetadataLoadFailure != null)
            { MetadataLoadFailure(this, args); }
        }

        private void ServiceMetadataLoadFailure(object sender, ServiceMetadataLoadedEventArgs e)
        {
            OnMetadataLoadFailure(e);
        }

        /// <summary>
        /// Re-raised with this object as sender, keeping the event args from the inner
        /// configuration.
        /// </summary>
        private void OnInnerServiceAuthenticationComplete(object sender,AuthenticationCompletedEventArgs e)
        {
            if (AuthenticationComplete != null)
            { AuthenticationComplete(this, e); }
        }
        #endregion Helper methods

        #endregion        

        public void GetIdentityProvider(string userPrincipalName)
        {
            // Subscribes before starting the lookup, so a load that completes during the call is
            // still forwarded; the earlier call's forwarder is removed first, so each result is
            // forwarded once.
            service.IdentityProviderLoaded -= innerService_IdentityProviderLoaded;
            service.IdentityProviderLoaded += innerService_IdentityProviderLoaded;
            service.GetIdentityProvider(userPrincipalName);
        }

        /// <summary>
        /// Re-raises the inner identity-provider result with this object as sender.
        /// </summary>
        void innerService_IdentityProviderLoaded(object sender, IdentityProvidersLoadCompletedEventArgs e)
        {
            if (IdentityProviderLoaded != null)
            { IdentityProviderLoaded(this, e); }
        }
    } // OrganizationServiceConfiguration class
}
