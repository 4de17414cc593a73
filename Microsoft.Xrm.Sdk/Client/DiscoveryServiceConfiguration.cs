/*
 * Exposes a discovery-service sign-in configuration by passing every property and Authenticate to
 * an inner ServiceConfiguration and re-raising its three events. Each re-raised event carries this
 * wrapper as sender and the inner event's arguments unchanged, so subscribers never see the inner
 * object.
 */
using System;
using System.ServiceModel.Description;
using Microsoft.Xrm.Sdk.Discovery;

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
            // The lambdas read the wrapper's event fields only when the inner event fires, so
            // handlers added after this point, such as metadataLoaded below, are still called for
            // any event raised later.
            service = new ServiceConfiguration<IDiscoveryService>(serviceUri, (s, e) => Raise(MetadataLoaded, e));
            service.MetadataLoadFailure += (s, e) => Raise(MetadataLoadFailure, e);
            service.AuthenticationComplete += (s, e) => Raise(AuthenticationComplete, e);
            MetadataLoaded += metadataLoaded;
        }

        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;
        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
        public event EventHandler<AuthenticationCompletedEventArgs> AuthenticationComplete;

        public ServiceEndpoint CurrentServiceEndpoint { get { return service.CurrentServiceEndpoint; } }
        public IssuerEndpoint CurrentIssuer { get { return service.CurrentIssuer; } }
        public AuthenticationProviderType AuthenticationType { get { return service.AuthenticationType; } }
        public ServiceEndpointMetadata.ServiceEndpointDictionary ServiceEndpoints { get { return service.ServiceEndpoints; } }
        public IssuerEndpointDictionary IssuerEndpoints { get { return service.IssuerEndpoints; } }
        public CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints { get { return service.CrossRealmIssuerEndpoints; } }
        public PolicyConfiguration PolicyConfiguration { get { return service.PolicyConfiguration; } }

        /// <summary>
        /// The outcome comes back only through AuthenticationComplete, raised again by this
        /// wrapper.
        /// </summary>
        public void Authenticate(AuthenticationCredentials authenticationCredentials) { service.Authenticate(authenticationCredentials); }

        private void Raise<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs e)
        {
            // With no subscribers the event is dropped.
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
