using System;
using System.Collections.Generic;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// The authentication policy a service publishes in its metadata.
    /// </summary>
    public abstract class PolicyConfiguration
    {
    }
}

namespace Microsoft.Xrm.Sdk.Client.Policy
{
    public sealed class WindowsPolicyConfiguration : PolicyConfiguration
    {
    }

    public sealed class ClaimsPolicyConfiguration : PolicyConfiguration
    {
    }

    /// <summary>
    /// An online policy: the token's AppliesTo and policy, and the trusted identity providers
    /// keyed by the root of their endpoint.
    /// </summary>
    public abstract class OnlinePolicyConfiguration : PolicyConfiguration
    {
        private readonly Dictionary<Uri, IdentityProviderTrustConfiguration> _onlineProviders = new Dictionary<Uri, IdentityProviderTrustConfiguration>();

        public string AppliesTo { get; internal set; }

        public string Policy { get; internal set; }

        public Dictionary<Uri, IdentityProviderTrustConfiguration> OnlineProviders
        {
            get { return _onlineProviders; }
        }
    }

    public sealed class LiveIdPolicyConfiguration : OnlinePolicyConfiguration
    {
    }

    public sealed class OnlineFederationPolicyConfiguration : OnlinePolicyConfiguration
    {
    }

    public class IdentityProviderTrustConfiguration
    {
        public string AppliesTo { get; internal set; }

        public Uri Endpoint { get; internal set; }

        public Uri Identifier { get; internal set; }
    }

    public sealed class OrgIdentityProviderTrustConfiguration : IdentityProviderTrustConfiguration
    {
    }
}
