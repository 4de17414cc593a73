// Stand-in servers (see Program.cs): the security token services and the home-realm lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CrmServer
{
    /// <summary>
    /// WS-Trust Issue at every STS root: usernamemixed checks the user name and password (at the
    /// Live ID root a device's, or a user's with a device token beside it); the issued-token
    /// ports exchange a token that a stand-in STS issued; anything else is refused. Tokens are
    /// SAML-like assertions remembered by id.
    /// </summary>
    internal sealed class TokenServices
    {
        private static readonly XNamespace Saml = "urn:oasis:names:tc:SAML:1.0:assertion";
        private static readonly XNamespace Wsp = "http://schemas.xmlsoap.org/ws/2004/09/policy";
        private readonly StandIn _standIn;
        private readonly Dictionary<string, (User Subject, bool Device)> _issued = new Dictionary<string, (User, bool)>();

        public TokenServices(StandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// The user of the issued user token in the message's security header, or null.
        /// </summary>
        public User UserOf(XElement envelope)
        {
            var token = this.TokenOf(envelope);
            return token == null || token.Value.Device ? null : token.Value.Subject;
        }

        public async Task IssueAsync(HttpContext context, string root, string version, string port)
        {
            XElement envelope = await Soap.ReadAsync(context);
            XNamespace trust = version == "13" ? "http://docs.oasis-open.org/ws-sx/ws-trust/200512" : "http://schemas.xmlsoap.org/ws/2005/02/trust";
            XElement rst = Soap.Body(envelope).Element(trust + "RequestSecurityToken");
            XElement usernameToken = envelope.Descendants(Soap.Wsse + "UsernameToken").FirstOrDefault();
            string name = (string)usernameToken?.Element(Soap.Wsse + "Username");
            string password = (string)usernameToken?.Element(Soap.Wsse + "Password");
            bool liveId = root == _standIn.LiveIdRoot;
            Console.WriteLine("Issue " + version + "/" + port + " at " + root + (name == null ? " for a token" : " for " + name));
            try
            {
                if (rst == null || version != (liveId ? "2005" : "13"))
                {
                    throw new SoapFault("This STS serves no WS-Trust " + version + " request here.");
                }
                User subject;
                bool device = false;
                var token = this.TokenOf(envelope);
                if (port == "usernamemixed")
                {
                    subject = liveId ? _standIn.Devices.FirstOrDefault(d => d.Name == name && d.Password == password) : null;
                    device = subject != null;
                    subject = subject ?? _standIn.Users.FirstOrDefault(u => u.Name == name && u.Password == password);
                    if (subject == null || (liveId && !device && (token == null || !token.Value.Device)))
                    {
                        throw new SoapFault(subject == null ? "The user name or password is incorrect." : "A device token is required.");
                    }
                }
                else if (port.StartsWith("issuedtokenmixed", StringComparison.Ordinal) && token != null && !token.Value.Device)
                {
                    subject = token.Value.Subject;
                }
                else
                {
                    throw new SoapFault(port.StartsWith("issuedtokenmixed", StringComparison.Ordinal) ? "The issued token is unknown." : "'" + port + "' is not served.");
                }

                string id = "_" + Guid.NewGuid();
                string appliesTo = (string)rst.Element(Wsp + "AppliesTo")?.Descendants(Soap.Wsa + "Address").FirstOrDefault();
                lock (_issued)
                {
                    _issued[id] = (subject, device);
                }
                // The assertion is neither signed nor time-limited: its Conditions hold only the
                // audience, and a token stays good for as long as its id is in _issued. A real STS
                // signs the tokens it issues and gives them a validity window.
                var assertion = new XElement(Saml + "Assertion",
                    new XAttribute(XNamespace.Xmlns + "saml", Saml), new XAttribute("AssertionID", id), new XAttribute("Issuer", root),
                    new XAttribute("IssueInstant", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                    new XElement(Saml + "Conditions", new XElement(Saml + "AudienceRestrictionCondition", new XElement(Saml + "Audience", appliesTo))),
                    new XElement(Saml + "AttributeStatement", new XElement(Saml + "Subject", new XElement(Saml + "NameIdentifier", subject.Name))));
                var response = new XElement(trust + "RequestSecurityTokenResponse",
                    new XElement(Wsp + "AppliesTo", new XElement(Soap.Wsa + "EndpointReference", new XElement(Soap.Wsa + "Address", appliesTo))),
                    new XElement(trust + "RequestedSecurityToken", assertion));
                await Soap.ReplyAsync(context, envelope,
                    trust.NamespaceName + (version == "13" ? "/RSTRC/IssueFinal" : "/RSTR/Issue"),
                    (version == "13" ? new XElement(trust + "RequestSecurityTokenResponseCollection", response) : response).WriteTo);
            }
            catch (SoapFault fault)
            {
                await Soap.FaultAsync(context, envelope, fault.Message);
            }
        }

        /// <summary>
        /// The home-realm lookup: Managed or Federated by the user name's domain, with the
        /// home-realm STS for a federated user; Unknown for any other domain.
        /// </summary>
        public IResult UserRealm(HttpContext context)
        {
            string login = context.Request.Query["login"];
            string domain;
            _standIn.Domains.TryGetValue(login.Substring(login.IndexOf('@') + 1), out domain);
            Console.WriteLine("GetUserRealm " + login + ": " + (domain ?? "Unknown"));
            var realm = new XElement("RealmInfo",
                new XElement("NameSpaceType", domain ?? "Unknown"),
                domain == "Federated" ? new XElement("STSAuthURL", _standIn.HomeStsRoot + "adfs/services/trust/13/usernamemixed") : null);
            return Results.Content(realm.ToString(), "text/xml");
        }

        private (User Subject, bool Device)? TokenOf(XElement envelope)
        {
            string id = (string)envelope.Descendants(Saml + "Assertion").FirstOrDefault()?.Attribute("AssertionID");
            lock (_issued)
            {
                return id != null && _issued.TryGetValue(id, out var token) ? token : ((User, bool)?)null;
            }
        }
    }
}
