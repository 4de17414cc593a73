/*
 * Reads a CRM service's WSDL over HTTP and turns it into WCF endpoints plus authentication
 * settings. Each port becomes a ServiceEndpoint whose custom binding holds an optional issuer
 * element, text encoding and an HTTP or HTTPS transport. The first authentication policy found
 * sets AuthenticationType and PolicyConfiguration. Issuer ports are then read from
 * WS-MetadataExchange documents into IssuerEndpoints and, for online policies, into per-provider
 * dictionaries in CrossRealmIssuerEndpoints. Load and RetrieveIssuerEndpoints both run in the
 * background through RunAsync and finish with one event; the shared dictionaries are filled in
 * place and can be left partly filled on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk.Client.Policy;

namespace Microsoft.Xrm.Sdk.Client
{
    public sealed class ServiceMetadataLoadedEventArgs : EventArgs
    {
        public ServiceMetadataLoadedEventArgs(ServiceEndpointMetadata serviceEndpointMetadata, Exception error)
        {
            this.ServiceEndpointMetadata = serviceEndpointMetadata;
            this.Error = error;
        }

        public ServiceEndpointMetadata ServiceEndpointMetadata { get; private set; }

        /// <summary>
        /// Why the load failed; null when it succeeded.
        /// </summary>
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// A service's endpoints, authentication policy and issuers, read from its WSDL and its
    /// issuers' WS-MetadataExchange documents.
    /// </summary>
    public sealed class ServiceEndpointMetadata
    {
        /// <summary>
        /// Joined to a service root, this gives that root's ADFS trust metadata address.
        /// </summary>
        private const string MexPath = "adfs/services/trust/mex";
        /// <summary>
        /// One client shared by all instances for every metadata request.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private static readonly XNamespace Wsdl = "http://schemas.xmlsoap.org/wsdl/";
        private static readonly XNamespace Soap12 = "http://schemas.xmlsoap.org/wsdl/soap12/";
        private static readonly XNamespace Wsp = "http://schemas.xmlsoap.org/ws/2004/09/policy";
        private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private static readonly XNamespace Sp = "http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702";
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Wsx = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        private static readonly XNamespace Xrm = XrmNamespaces.Services;

        /// <summary>
        /// The dictionaries start empty; PolicyConfiguration stays null and AuthenticationType None
        /// until LoadServiceAsync reaches them.
        /// </summary>
        public ServiceEndpointMetadata(Uri serviceUri)
        {
            this.ServiceUri = serviceUri;
            this.ServiceEndpoints = new ServiceEndpointDictionary();
            this.IssuerEndpoints = new IssuerEndpointDictionary();
            this.CrossRealmIssuerEndpoints = new CrossRealmIssuerEndpointCollection();
        }

        public Uri ServiceUri { get; private set; }

        public ServiceEndpointDictionary ServiceEndpoints { get; private set; }

        public IssuerEndpointDictionary IssuerEndpoints { get; private set; }

        public CrossRealmIssuerEndpointCollection CrossRealmIssuerEndpoints { get; private set; }

        public PolicyConfiguration PolicyConfiguration { get; private set; }

        public AuthenticationProviderType AuthenticationType { get; private set; }

        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoaded;

        public event EventHandler<ServiceMetadataLoadedEventArgs> MetadataLoadFailure;

        /// <summary>
        /// Starts loading the service's WSDL; MetadataLoaded or MetadataLoadFailure follows after
        /// this call has returned.
        /// </summary>
        public void Load()
        {
            this.Run(this.LoadServiceAsync);
        }

        /// <summary>
        /// Starts loading the issuers that the STS at this root publishes into IssuerEndpoints.
        /// </summary>
        public void RetrieveIssuerEndpoints(Uri sts)
        {
            // Any path on sts is dropped; the ports found are added to IssuerEndpoints, replacing
            // entries with the same credential type and trust version.
            this.Run(() => LoadIssuersAsync(new Uri(sts.GetServiceRoot(), MexPath), this.IssuerEndpoints));
        }

        private void Run(Func<Task> load)
        {
            Task ignored = this.RunAsync(load);
        }

        private async Task RunAsync(Func<Task> load)
        {
            // Yields first, so the events never come before the caller's Load returned.
            await Task.Yield();
            Exception error = null;
            try
            {
                await load();
            }
            catch (Exception e)
            {
                error = e;
            }

            // The event arguments carry this object itself, so handlers read the loaded state from
            // it; with no subscribers the outcome is dropped.
            EventHandler<ServiceMetadataLoadedEventArgs> handler = error == null ? this.MetadataLoaded : this.MetadataLoadFailure;
            if (handler != null)
            {
                handler(this, new ServiceMetadataLoadedEventArgs(this, error));
            }
        }

        private async Task LoadServiceAsync()
        {
            // GetLeftPart drops the query and fragment, so a service URI ending in ?a=1 is fetched
            // as the same path with ?wsdl.
            XElement definitions = await GetAsync(new Uri(this.ServiceUri.GetLeftPart(UriPartial.Path) + "?wsdl"));
            // Keys take the #Id form that PolicyReference URIs use. A policy without wsu:Id gets
            // the key #, and two policies with the same key make ToDictionary throw, which fails
            // the load.
            var policies = definitions.Elements(Wsp + "Policy").ToDictionary(p => "#" + (string)p.Attribute(Wsu + "Id"));
            XElement authenticationPolicy = null;
            IssuerEndpoint issuer = null;
            foreach (XElement port in definitions.Elements(Wsdl + "service").Elements(Wsdl + "port"))
            {
                // The address element may be in any namespace, SOAP 1.1 or 1.2; a port without one
                // makes First throw.
                XElement address = port.Elements().First(e => e.Name.LocalName == "address");
                // The port's binding attribute is a prefixed name, matched by its local part
                // against the binding names; no match throws.
                XElement binding = definitions.Elements(Wsdl + "binding").First(b => (string)b.Attribute("name") == LocalName((string)port.Attribute("binding")));
                XElement policy;
                // A binding without a PolicyReference looks up the empty key, which leaves policy
                // null.
                policies.TryGetValue((string)binding.Elements(Wsp + "PolicyReference").Attributes("URI").FirstOrDefault() ?? string.Empty, out policy);
                // Only the first authentication policy found across the ports is kept.
                authenticationPolicy = authenticationPolicy ?? (policy == null ? null : policy.Descendants(Xrm + "AuthenticationPolicy").FirstOrDefault());
                XElement issuerElement = policy == null ? null : policy.Descendants(Sp + "Issuer").FirstOrDefault();
                // A port whose issuer address is not a recognized STS path gets no issuer element
                // in its binding.
                IssuerEndpoint portIssuer = issuerElement == null ? null : ServiceMetadataUtility.CreateIssuerEndpoint(
                    new Uri((string)issuerElement.Element(Wsa + "Address")),
                    new Uri((string)issuerElement.Descendants(Wsx + "MetadataReference").Elements(Wsa + "Address").First()));
                // The first port with a recognized issuer supplies the metadata address that is
                // read after the policy.
                issuer = issuer ?? portIssuer;

                var elements = new List<BindingElement>();
                if (portIssuer != null)
                {
                    // Lets ServiceMetadataUtility.GetIssuer read this port's issuer back from the
                    // binding.
                    elements.Add(new IssuerBindingElement(portIssuer));
                }
                // A SOAP 1.2 address element gives SOAP 1.2 with WS-Addressing 1.0; any other
                // gives SOAP 1.1.
                elements.Add(new TextMessageEncodingBindingElement(address.Name.Namespace == Soap12 ? MessageVersion.Soap12WSAddressing10 : MessageVersion.Soap11, Encoding.UTF8));
                Uri location = new Uri((string)address.Attribute("location"));
                HttpTransportBindingElement transport = location.Scheme == Uri.UriSchemeHttps ? new HttpsTransportBindingElement() : new HttpTransportBindingElement();
                // Lifts the receive size limit to the largest int.
                transport.MaxReceivedMessageSize = int.MaxValue;
                elements.Add(transport);
                var contract = new ContractDescription(LocalName((string)binding.Attribute("type")), (string)definitions.Attribute("targetNamespace"));
                // Keyed by port name; a later port with the same name overwrites an earlier one.
                this.ServiceEndpoints[(string)port.Attribute("name")] = new ServiceEndpoint(contract, new CustomBinding(elements), new EndpointAddress(location));
            }

            // Ports already added stay in ServiceEndpoints when this throws.
            if (authenticationPolicy == null)
            {
                throw new InvalidOperationException("The service metadata at " + this.ServiceUri + " holds no authentication policy.");
            }

            // Enum.Parse is case-sensitive and also accepts numeric text, so 3 gives LiveId; an
            // unknown name or a missing Authentication element throws.
            this.AuthenticationType = (AuthenticationProviderType)Enum.Parse(typeof(AuthenticationProviderType), (string)authenticationPolicy.Element(Xrm + "Authentication"));
            switch (this.AuthenticationType)
            {
                case AuthenticationProviderType.ActiveDirectory:
                    this.PolicyConfiguration = new WindowsPolicyConfiguration();
                    break;
                case AuthenticationProviderType.Federation:
                    this.PolicyConfiguration = new ClaimsPolicyConfiguration();
                    break;
                // LiveId, OnlineFederation and None all land here.
                default:
                    this.PolicyConfiguration = await this.LoadOnlinePolicyAsync(authenticationPolicy);
                    break;
            }

            // ActiveDirectory loads no issuers. The metadata address is never null here, because
            // the WSDL loop always builds one for a recognized issuer.
            if (issuer != null && this.AuthenticationType != AuthenticationProviderType.ActiveDirectory)
            {
                await LoadIssuersAsync(issuer.IssuerMetadataAddress.Uri, this.IssuerEndpoints);
            }
        }

        private async Task<OnlinePolicyConfiguration> LoadOnlinePolicyAsync(XElement authenticationPolicy)
        {
            // Only LiveId gets the Live ID type; OnlineFederation and None get the online
            // federation type.
            OnlinePolicyConfiguration onlinePolicy = this.AuthenticationType == AuthenticationProviderType.LiveId
                ? (OnlinePolicyConfiguration)new LiveIdPolicyConfiguration()
                : new OnlineFederationPolicyConfiguration();
            onlinePolicy.AppliesTo = (string)authenticationPolicy.Element(Xrm + "AppliesTo");
            onlinePolicy.Policy = (string)authenticationPolicy.Element(Xrm + "Policy");
            // Each trust costs one mex request, made one after another; any failing request fails
            // the whole load.
            foreach (XElement trust in authenticationPolicy.Elements(Xrm + "IdentityProviderTrusts").Elements())
            {
                IdentityProviderTrustConfiguration provider = trust.Name.LocalName == "OrgIdTrust"
                    ? new OrgIdentityProviderTrustConfiguration()
                    : new IdentityProviderTrustConfiguration();
                provider.AppliesTo = (string)trust.Element(Xrm + "AppliesTo");
                provider.Identifier = new Uri((string)trust.Element(Xrm + "Identifier"));
                provider.Endpoint = new Uri((string)trust.Element(Xrm + "Endpoint"));
                // Providers are keyed by endpoint root, so when two trusts share a root only the
                // later one remains in both OnlineProviders and CrossRealmIssuerEndpoints.
                Uri root = provider.Endpoint.GetServiceRoot();
                onlinePolicy.OnlineProviders[root] = provider;
                var providerIssuers = new IssuerEndpointDictionary();
                await LoadIssuersAsync(new Uri(root, MexPath), providerIssuers);
                this.CrossRealmIssuerEndpoints[root] = providerIssuers;
            }

            return onlinePolicy;
        }

        private static async Task LoadIssuersAsync(Uri metadataAddress, IssuerEndpointDictionary issuerEndpoints)
        {
            XElement metadata = await GetAsync(metadataAddress);
            // Takes every WSDL port at any depth. Addresses that CreateIssuerEndpoint does not
            // recognize are skipped, and a later port with the same credential type and trust
            // version replaces an earlier one.
            foreach (XElement address in metadata.Descendants(Wsdl + "port").Elements().Where(e => e.Name.LocalName == "address"))
            {
                // Each port records the mex document it came from as its metadata address.
                IssuerEndpoint issuerEndpoint = ServiceMetadataUtility.CreateIssuerEndpoint(new Uri((string)address.Attribute("location")), metadataAddress);
                if (issuerEndpoint != null)
                {
                    issuerEndpoints.Add(issuerEndpoint);
                }
            }
        }

        private static async Task<XElement> GetAsync(Uri uri)
        {
            using (HttpResponseMessage response = await Http.GetAsync(uri))
            {
                // A non-success status throws here and becomes a MetadataLoadFailure.
                response.EnsureSuccessStatusCode();
                return XElement.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        private static string LocalName(string qualifiedName)
        {
            // Drops everything up to the first colon, so tns:Foo gives Foo; a name without a colon
            // is returned whole.
            return qualifiedName.Substring(qualifiedName.IndexOf(':') + 1);
        }

        /// <summary>
        /// The service's endpoints by WSDL port name.
        /// </summary>
        public sealed class ServiceEndpointDictionary : Dictionary<string, ServiceEndpoint>
        {
        }
    }
}
