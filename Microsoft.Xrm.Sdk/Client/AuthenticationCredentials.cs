/*
 * Plain carriers for the sign-in flow. AuthenticationCredentials holds what a sign-in sends and
 * gets back. The completed-event classes add a typed Result to the Error, Cancelled and UserState
 * of AsyncCompletedEventArgs. IdentityProvider records which provider type and service root a user
 * signs in through.
 */
using System;
using System.ComponentModel;
using System.ServiceModel.Description;
using SL.IdentityModel.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// What a sign-in sends and what it returns: the caller's credentials, the token, and where
    /// and for what the token is asked.
    /// </summary>
    public sealed class AuthenticationCredentials
    {
        public ClientCredentials ClientCredentials { get; set; }

        public AuthenticationCredentials SupportingCredentials { get; set; }

        public RequestSecurityTokenResponse SecurityTokenResponse { get; set; }

        public Uri AppliesTo { get; set; }

        public Uri HomeRealm { get; set; }

        public string KeyType { get; set; }

        public TokenServiceCredentialType EndpointType { get; set; }

        public IssuerEndpointDictionary IssuerEndpoints { get; set; }

        /// <summary>
        /// The endpoint of EndpointType in IssuerEndpoints.
        /// </summary>
        public IssuerEndpoint IssuerEndpoint
        {
            // Null when IssuerEndpoints is unset or holds no port for EndpointType; a WS-Trust 1.3
            // port wins over a Feb 2005 port of the same type.
            get { return this.IssuerEndpoints == null ? null : this.IssuerEndpoints.GetIssuerEndpoint(this.EndpointType); }
        }

        public string RequestType { get; set; }

        public string UserPrincipalName { get; set; }
    }

    public sealed class AuthenticationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public AuthenticationCompletedEventArgs(Exception error, bool cancelled, object userState, AuthenticationCredentials result)
            : base(error, cancelled, userState)
        {
            this.Result = result;
        }

        /// <summary>
        /// Set once by the constructor; reading it does not check Error or Cancelled.
        /// </summary>
        public AuthenticationCredentials Result { get; private set; }
    }

    public sealed class SignOnCompletedEventArgs : AsyncCompletedEventArgs
    {
        public SignOnCompletedEventArgs(Exception error, bool cancelled, object userState, RequestSecurityTokenResponse result)
            : base(error, cancelled, userState)
        {
            this.Result = result;
        }

        /// <summary>
        /// Null when the token request failed, since LiveIDTokenManager passes a result only when
        /// there is no error.
        /// </summary>
        public RequestSecurityTokenResponse Result { get; private set; }
    }

    public enum IdentityProviderType
    {
        OrgId,
        ADFS,
    }

    public sealed class IdentityProvider
    {
        /// <summary>
        /// The internal setters leave filling these to this library, as IdentityProviderLookup
        /// does.
        /// </summary>
        public IdentityProviderType IdentityProviderType { get; internal set; }

        public Uri ServiceUrl { get; internal set; }
    }

    public sealed class IdentityProvidersLoadCompletedEventArgs : AsyncCompletedEventArgs
    {
        public IdentityProvidersLoadCompletedEventArgs(Exception error, bool cancelled, object userState, IdentityProvider result, string userPrincipalName)
            : base(error, cancelled, userState)
        {
            this.Result = result;
            this.UserPrincipalName = userPrincipalName;
        }

        public IdentityProvider Result { get; private set; }

        /// <summary>
        /// The name that was looked up, given back even when Result is null, so a handler shared
        /// across lookups can tell which one finished.
        /// </summary>
        public string UserPrincipalName { get; private set; }
    }
}
