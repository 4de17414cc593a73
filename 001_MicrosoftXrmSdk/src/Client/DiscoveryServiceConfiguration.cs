using System;
using System.ServiceModel.Description;
using Microsoft.Xrm.Sdk.Discovery;
using SL.IdentityModel.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Sign-in configuration of the discovery service. Like <see cref="OrganizationServiceConfiguration"/>
    /// it keeps all state in the inner configuration and raises its events with this object as sender.
    /// </summary>
    public sealed class DiscoveryServiceConfiguration : IServiceConfiguration<IDiscoveryService>, IServiceManagement<IDiscoveryService>
    {
        private readonly ServiceConfiguration<IDiscoveryService> service;

        internal DiscoveryServiceConfiguration(Uri serviceUri, EventHandler<ServiceMetadataLoadedEventArgs> metadataLoaded)
        {
            service = new ServiceConfiguration<IDiscoveryService>(serviceUri, (s, e) => Raise(MetadataLoaded, e));
            service.MetadataLoadFailure += (s, e) => Raise(MetadataLoadFailure, e);
            service.SignInComplete += (s, e) => Raise(SignInComplete, e);
            service.DeviceSignInComplete += (s, e) => Raise(DeviceSignInComplete, e);
            service.AuthenticationComplete += (s, e) => Raise(AuthenticationComplete, e);
            service.IdentityProviderLoaded += (s, e) => Raise(IdentityProviderLoaded, e);
            MetadataLoaded += metadataLoaded;
        }

        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;
        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
        public event EventHandler<SignOnCompletedEventArgs> SignInComplete;
        public event EventHandler<SignOnCompletedEventArgs> DeviceSignInComplete;
        public event EventHandler<AuthenticationCompletedEventArgs> AuthenticationComplete;
        public event EventHandler<IdentityProvidersLoadCompletedEventArgs> IdentityProviderLoaded;

        public Uri ServiceUri { get { return service.ServiceUri; } }
        public ServiceEndpoint CurrentServiceEndpoint { get { return service.CurrentServiceEndpoint; } set { service.CurrentServiceEndpoint = value; } }
        public IssuerEndpoint CurrentIssuer { get { return service.CurrentIssuer; } set { service.CurrentIssuer = value; } }
        public AuthenticationProviderType AuthenticationType { get { return service.AuthenticationType; } }
        public ServiceEndpointMetadata.ServiceEndpointDictionary ServiceEndpoints { get { return service.ServiceEndpoints; } }
        public IssuerEndpointDictionary IssuerEndpoints { get { return service.IssuerEndpoints; } }
        public CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints { get { return service.CrossRealmIssuerEndpoints; } }
        public PolicyConfiguration PolicyConfiguration { get { return service.PolicyConfiguration; } }

        public void Authenticate(AuthenticationCredentials authenticationCredentials) { service.Authenticate(authenticationCredentials); }
        public void Authenticate(ClientCredentials clientCredentials) { service.Authenticate(clientCredentials); }
        public void Authenticate(RequestSecurityTokenResponse securityTokenResponse) { service.Authenticate(securityTokenResponse); }
        public void Authenticate(ClientCredentials clientCredentials, RequestSecurityTokenResponse deviceSecurityToken) { service.Authenticate(clientCredentials, deviceSecurityToken); }
        public void AuthenticateDevice(ClientCredentials clientCredentials) { service.AuthenticateDevice(clientCredentials); }
        public void AuthenticateCrossRealm(ClientCredentials clientCredentials, string appliesTo, Uri crossRealmSts) { service.AuthenticateCrossRealm(clientCredentials, appliesTo, crossRealmSts); }
        public void AuthenticateCrossRealm(RequestSecurityTokenResponse securityTokenResponse, string appliesTo, Uri crossRealmSts) { service.AuthenticateCrossRealm(securityTokenResponse, appliesTo, crossRealmSts); }
        public void GetIdentityProvider(string userPrincipalName) { service.GetIdentityProvider(userPrincipalName); }

        private void Raise<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
