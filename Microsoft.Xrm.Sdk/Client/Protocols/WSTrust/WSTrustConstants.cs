/*
 * Maps the two supported WS-Trust versions to their namespaces and builds issue requests and
 * clients for them.
 */
using System.ServiceModel;
using SL.IdentityModel.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client.Protocols.WSTrust
{
    public static class WSTrustConstants
    {
        public enum Version
        {
            WSTrustFeb2005,
            WSTrust13,
        }

        internal const string Namespace13 = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
        internal const string NamespaceFeb2005 = "http://schemas.xmlsoap.org/ws/2005/02/trust";

        internal static string GetNamespace(Version version)
        {
            // Any value other than WSTrust13 gives the Feb 2005 namespace.
            return version == Version.WSTrust13 ? Namespace13 : NamespaceFeb2005;
        }
    }

    /// <summary>
    /// Builds WS-Trust requests and clients for a trust version.
    /// </summary>
    internal static class WSTrustFactory
    {
        internal static RequestSecurityToken CreateRST(WSTrustConstants.Version version, string keyType)
        {
            // The request type is the version's namespace plus /RST/Issue; an empty key type is
            // sent as null, the same as none.
            return new RequestSecurityToken
            {
                RequestType = WSTrustConstants.GetNamespace(version) + "/RST/Issue",
                KeyType = string.IsNullOrEmpty(keyType) ? null : keyType,
            };
        }

        internal static WSTrustClient CreateWSTrustClient(WSTrustConstants.Version version, WSTrustBinding binding, EndpointAddress address, IRequestCredentials credentials)
        {
            // Callers pass the same version here and to CreateRST, as LiveIDTokenManager does, so
            // the client and the request agree on the namespace.
            return new WSTrustClient(binding, address, WSTrustConstants.GetNamespace(version), credentials);
        }
    }
}
