// Stand-in servers (see Program.cs): the services' WSDL and the token services' metadata.
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CrmServer
{
    internal sealed class Metadata
    {
        private static readonly XNamespace Wsdl = "http://schemas.xmlsoap.org/wsdl/";
        private static readonly XNamespace Soap12 = "http://schemas.xmlsoap.org/wsdl/soap12/";
        private static readonly XNamespace Wsp = "http://schemas.xmlsoap.org/ws/2004/09/policy";
        private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private static readonly XNamespace Sp = "http://docs.oasis-open.org/ws-sx/ws-securitypolicy/200702";
        private static readonly XNamespace Wsx = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        private static readonly XNamespace Xrm = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
        private const string Contracts = "http://schemas.microsoft.com/xrm/2011/Contracts";
        private const string Trust = "adfs/services/trust/";
        private readonly StandIn _standIn;

        public Metadata(StandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// {service}.svc?wsdl for a mode: ad (ActiveDirectory), fed (Federation), live (LiveId)
        /// or online (OnlineFederation), each with its authentication policy and issuer.
        /// </summary>
        public IResult ServiceWsdl(HttpContext context, string mode, string service)
        {
            string[] modes = { "ad", "fed", "live", "online" };
            string[] authentication = { "ActiveDirectory", "Federation", "LiveId", "OnlineFederation" };
            string[] issuerRoots = { null, _standIn.StsRoot, _standIn.LiveIdRoot, _standIn.OrgIdRoot };
            int index = System.Array.IndexOf(modes, mode);
            System.Console.WriteLine("GET " + context.Request.Path + context.Request.QueryString);
            if (!context.Request.Query.ContainsKey("wsdl") || index < 0 || (service != "Organization" && service != "Discovery"))
            {
                return Results.NotFound();
            }

            string contract = "I" + service + "Service";
            string binding = "CustomBinding_" + contract;
            string issuerRoot = issuerRoots[index];
            string issuerPort = mode == "live" ? "2005/usernamemixed" : "13/usernamemixed";
            var policy = new XElement(Xrm + "AuthenticationPolicy", new XElement(Xrm + "Authentication", authentication[index]));
            if (mode == "live" || mode == "online")
            {
                policy.Add(
                    new XElement(Xrm + "AppliesTo", "urn:crm:stand-in"),
                    new XElement(Xrm + "Policy", "MBI_SSL"),
                    new XElement(Xrm + "IdentityProviderTrusts", new XElement(Xrm + (mode == "live" ? "LiveIdTrust" : "OrgIdTrust"),
                        new XElement(Xrm + "AppliesTo", "urn:crm:stand-in"),
                        new XElement(Xrm + "Identifier", issuerRoot),
                        new XElement(Xrm + "Endpoint", issuerRoot + Trust + issuerPort))));
            }

            XElement issuer = issuerRoot == null ? null : new XElement(Sp + "EndorsingSupportingTokens", new XElement(Wsp + "Policy", new XElement(Sp + "IssuedToken", new XElement(Sp + "Issuer",
                new XElement(Soap.Wsa + "Address", issuerRoot + Trust + issuerPort),
                new XElement(Soap.Wsa + "Metadata", new XElement(Wsx + "Metadata", new XElement(Wsx + "MetadataSection",
                    new XElement(Wsx + "MetadataReference", new XElement(Soap.Wsa + "Address", issuerRoot + Trust + "mex")))))))));
            var definitions = new XElement(Wsdl + "definitions",
                new XAttribute("targetNamespace", Contracts), new XAttribute(XNamespace.Xmlns + "tns", Contracts),
                new XElement(Wsp + "Policy", new XAttribute(Wsu + "Id", binding + "_policy"), new XElement(Wsp + "ExactlyOne", new XElement(Wsp + "All", policy, issuer))),
                new XElement(Wsdl + "portType", new XAttribute("name", contract)),
                new XElement(Wsdl + "binding", new XAttribute("name", binding), new XAttribute("type", "tns:" + contract),
                    new XElement(Wsp + "PolicyReference", new XAttribute("URI", "#" + binding + "_policy")),
                    new XElement(Soap12 + "binding", new XAttribute("transport", "http://schemas.xmlsoap.org/soap/http"))),
                new XElement(Wsdl + "service", new XAttribute("name", service + "Service"),
                    new XElement(Wsdl + "port", new XAttribute("name", binding), new XAttribute("binding", "tns:" + binding),
                        new XElement(Soap12 + "address", new XAttribute("location", _standIn.OrgRoot + mode + "/XRMServices/2011/" + service + ".svc")))));
            return Results.Content(definitions.ToString(), "text/xml");
        }

        /// <summary>
        /// The WS-MetadataExchange document of an STS root, listing its ports.
        /// </summary>
        public IResult TokenServiceMex(HttpContext context, string root)
        {
            System.Console.WriteLine("GET " + root + Trust + "mex");
            string[] ports = root == _standIn.LiveIdRoot ? new[] { "2005/usernamemixed" }
                : root == _standIn.OrgIdRoot ? new[] { "13/usernamemixed", "13/issuedtokenmixedsymmetricbasic256", "13/issuedtokenmixedasymmetricbasic256" }
                : new[] { "2005/usernamemixed", "2005/issuedtokenmixedsymmetricbasic256", "13/usernamemixed", "13/kerberosmixed", "13/issuedtokenmixedsymmetricbasic256", "13/issuedtokenmixedasymmetricbasic256" };
            var mex = new XElement(Wsx + "Metadata", new XElement(Wsx + "MetadataSection", new XAttribute("Dialect", Wsdl.NamespaceName),
                new XElement(Wsdl + "definitions", new XAttribute("name", "SecurityTokenService"),
                    new XElement(Wsdl + "service", new XAttribute("name", "SecurityTokenService"), ports.Select(port =>
                        new XElement(Wsdl + "port", new XAttribute("name", port.Replace('/', '_')),
                            new XElement(Soap12 + "address", new XAttribute("location", root + Trust + port))))))));
            return Results.Content(mex.ToString(), "text/xml");
        }
    }
}
