using System;
using System.ServiceModel.Description;
using SL.IdentityModel.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Sign-in configuration of one service: its metadata, endpoints and issuers, and the sign-in calls.
    /// </summary>
    public interface IServiceConfiguration<TService>
    {
        Uri ServiceUri { get; }
        ServiceEndpoint CurrentServiceEndpoint { get; set; }
        IssuerEndpoint CurrentIssuer { get; set; }
        AuthenticationProviderType AuthenticationType { get; }
        ServiceEndpointMetadata.ServiceEndpointDictionary ServiceEndpoints { get; }
        IssuerEndpointDictionary IssuerEndpoints { get; }
        CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints { get; }
        PolicyConfiguration PolicyConfiguration { get; }

        event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;
        event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
        event EventHandler<SignOnCompletedEventArgs> SignInComplete;
        event EventHandler<SignOnCompletedEventArgs> DeviceSignInComplete;
        event EventHandler<IdentityProvidersLoadCompletedEventArgs> IdentityProviderLoaded;

        void Authenticate(ClientCredentials clientCredentials);
        void Authenticate(RequestSecurityTokenResponse securityTokenResponse);
        void Authenticate(ClientCredentials clientCredentials, RequestSecurityTokenResponse deviceSecurityToken);
        void AuthenticateDevice(ClientCredentials clientCredentials);
        void AuthenticateCrossRealm(ClientCredentials clientCredentials, string appliesTo, Uri crossRealmSts);
        void AuthenticateCrossRealm(RequestSecurityTokenResponse securityTokenResponse, string appliesTo, Uri crossRealmSts);
        void GetIdentityProvider(string userPrincipalName);
    }

    /// <summary>
    /// The configuration as a proxy uses it: one sign-in call that returns credentials.
    /// </summary>
    public interface IServiceManagement<TService>
    {
        ServiceEndpoint CurrentServiceEndpoint { get; set; }
        AuthenticationProviderType AuthenticationType { get; }

        event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;
        event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;
        event EventHandler<AuthenticationCompletedEventArgs> AuthenticationComplete;
        event EventHandler<IdentityProvidersLoadCompletedEventArgs> IdentityProviderLoaded;

        void Authenticate(AuthenticationCredentials authenticationCredentials);
        void GetIdentityProvider(string userPrincipalName);
    }
}
