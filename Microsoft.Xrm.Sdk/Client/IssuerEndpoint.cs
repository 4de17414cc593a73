using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.Xrm.Sdk.Client.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client
{
    public enum AuthenticationProviderType
    {
        None = 0,
        ActiveDirectory = 1,
        Federation = 2,
        LiveId = 3,
        OnlineFederation = 4,
    }

    public enum TokenServiceCredentialType
    {
        None = 0,
        Username = 1,
        Kerberos = 2,
        SymmetricToken = 3,
        AsymmetricToken = 4,
    }

    /// <summary>
    /// One port of a security token service.
    /// </summary>
    public sealed class IssuerEndpoint
    {
        public TokenServiceCredentialType CredentialType { get; internal set; }

        public EndpointAddress IssuerAddress { get; internal set; }

        public EndpointAddress IssuerMetadataAddress { get; internal set; }

        public WSTrustConstants.Version TrustVersion { get; internal set; }
    }

    /// <summary>
    /// The ports of one security token service, by credential type and trust version.
    /// </summary>
    public sealed class IssuerEndpointDictionary : Dictionary<string, IssuerEndpoint>
    {
        internal void Add(IssuerEndpoint issuerEndpoint)
        {
            this[Key(issuerEndpoint.CredentialType, issuerEndpoint.TrustVersion)] = issuerEndpoint;
        }

        /// <summary>
        /// The port for this credential type, WS-Trust 1.3 before Feb 2005; null when there is none.
        /// </summary>
        public IssuerEndpoint GetIssuerEndpoint(TokenServiceCredentialType credentialType)
        {
            IssuerEndpoint issuerEndpoint;
            if (this.TryGetValue(Key(credentialType, WSTrustConstants.Version.WSTrust13), out issuerEndpoint)
                || this.TryGetValue(Key(credentialType, WSTrustConstants.Version.WSTrustFeb2005), out issuerEndpoint))
            {
                return issuerEndpoint;
            }

            return null;
        }

        private static string Key(TokenServiceCredentialType credentialType, WSTrustConstants.Version trustVersion)
        {
            return credentialType + "/" + trustVersion;
        }
    }

    /// <summary>
    /// Issuer endpoints of other security token services, keyed by their root.
    /// </summary>
    public sealed class CrossRealmIssuerEndpointCollection : Dictionary<Uri, IssuerEndpointDictionary>
    {
    }

    public static class ServiceMetadataUtility
    {
        /// <summary>
        /// The issuer that the binding names, or null where it names none.
        /// </summary>
        public static IssuerEndpoint GetIssuer(Binding binding)
        {
            IssuerBindingElement issuerElement = binding == null ? null : binding.CreateBindingElements().Find<IssuerBindingElement>();
            return issuerElement == null ? null : issuerElement.Issuer;
        }

        /// <summary>
        /// Classifies an STS port by its address path, as STSs publish them: /13/ or /2005/ for the
        /// trust version, the last segment for the credential type. Null for any other port.
        /// </summary>
        internal static IssuerEndpoint CreateIssuerEndpoint(Uri address, Uri metadataAddress)
        {
            string path = address.AbsolutePath.ToLowerInvariant();
            string segment = path.Substring(path.LastIndexOf('/') + 1);
            TokenServiceCredentialType credentialType =
                segment == "usernamemixed" ? TokenServiceCredentialType.Username
                : segment == "kerberosmixed" ? TokenServiceCredentialType.Kerberos
                : segment.StartsWith("issuedtokenmixedsymmetric", StringComparison.Ordinal) ? TokenServiceCredentialType.SymmetricToken
                : segment.StartsWith("issuedtokenmixedasymmetric", StringComparison.Ordinal) ? TokenServiceCredentialType.AsymmetricToken
                : TokenServiceCredentialType.None;
            if (credentialType == TokenServiceCredentialType.None || !(path.Contains("/13/") || path.Contains("/2005/")))
            {
                return null;
            }

            return new IssuerEndpoint
            {
                CredentialType = credentialType,
                IssuerAddress = new EndpointAddress(address),
                IssuerMetadataAddress = metadataAddress == null ? null : new EndpointAddress(metadataAddress),
                TrustVersion = path.Contains("/13/") ? WSTrustConstants.Version.WSTrust13 : WSTrustConstants.Version.WSTrustFeb2005,
            };
        }
    }

    /// <summary>
    /// Carries the issuer of a claims-based service in its binding. It adds nothing to the
    /// channel stack: channel building passes on to the elements below it unchanged.
    /// </summary>
    internal sealed class IssuerBindingElement : BindingElement
    {
        internal IssuerBindingElement(IssuerEndpoint issuer)
        {
            this.Issuer = issuer;
        }

        internal IssuerEndpoint Issuer { get; private set; }

        public override BindingElement Clone()
        {
            return new IssuerBindingElement(this.Issuer);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return context.GetInnerProperty<T>();
        }
    }

    public static class UriExtensions
    {
        /// <summary>
        /// The scheme, host and port of the URI.
        /// </summary>
        public static Uri GetServiceRoot(this Uri uri)
        {
            return new Uri(uri.GetLeftPart(UriPartial.Authority) + "/");
        }
    }

    internal static class ClientExceptionHelper
    {
        internal static void ThrowIfNull(object parameter, string name)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        internal static void ThrowIfNullOrEmpty(string parameter, string name)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                throw new ArgumentException("The value must not be null or empty.", name);
            }
        }

        internal static void Assert(bool condition, string message, params object[] args)
        {
            if (!condition)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, message, args));
            }
        }
    }
}
