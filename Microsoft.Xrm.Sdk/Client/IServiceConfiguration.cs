using System;
using System.ServiceModel.Description;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Sign-in configuration of one service: its metadata, endpoints and issuers.
    /// </summary>
    public interface IServiceConfiguration<TService>
    {
        ServiceEndpoint CurrentServiceEndpoint { get; }
        IssuerEndpoint CurrentIssuer { get; }
        AuthenticationProviderType AuthenticationType { get; }
        ServiceEndpointMetadata.ServiceEndpointDictionary ServiceEndpoints { get; }
        IssuerEndpointDictionary IssuerEndpoints { get; }
        CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints { get; }
        PolicyConfiguration PolicyConfiguration { get; }

        event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
    }

    /// <summary>
    /// The configuration as a proxy uses it: one sign-in call that returns credentials.
    /// </summary>
    public interface IServiceManagement<TService>
    {
        ServiceEndpoint CurrentServiceEndpoint { get; }
        AuthenticationProviderType AuthenticationType { get; }

        event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
        event EventHandler<AuthenticationCompletedEventArgs> AuthenticationComplete;

        void Authenticate(AuthenticationCredentials authenticationCredentials);
    }
}
