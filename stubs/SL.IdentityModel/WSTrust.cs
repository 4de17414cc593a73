// Replacement for the outside WS-Trust client library SL.IdentityModel.Protocols.WSTrust, which no
// registry serves. Written from its callers in this project: it posts real WS-Trust Issue requests
// (SOAP 1.2, WS-Addressing, WS-Security header) over HTTP and parses the response or the fault.
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SL.IdentityModel.Protocols.WSTrust
{
    public class RequestSecurityToken
    {
        public string RequestType { get; set; }

        public EndpointAddress AppliesTo { get; set; }

        /// <summary>
        /// Left out of the request when null.
        /// </summary>
        public string KeyType { get; set; }

        /// <summary>
        /// The policy the token is asked under; left out of the request when null.
        /// </summary>
        public string PolicyReference { get; set; }
    }

    public class RequestSecurityTokenResponse
    {
        public RequestedSecurityToken RequestedSecurityToken { get; set; }
    }

    /// <summary>
    /// The issued token, as the XML the STS returned.
    /// </summary>
    public class RequestedSecurityToken
    {
        public RequestedSecurityToken(XElement securityTokenXml)
        {
            this.SecurityTokenXml = securityTokenXml;
        }

        public XElement SecurityTokenXml { get; private set; }
    }

    public interface IRequestCredentials
    {
    }

    public class UsernameCredentials : IRequestCredentials
    {
        public UsernameCredentials(string userName, string password)
        {
            this.UserName = userName;
            this.Password = password;
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// A token sent beside the user name, such as a device token.
        /// </summary>
        public RequestedSecurityToken SupportingToken { get; set; }
    }

    public class IssuedTokenCredentials : IRequestCredentials
    {
        public IssuedTokenCredentials(RequestSecurityTokenResponse issuedToken)
        {
            this.IssuedToken = issuedToken;
        }

        public RequestSecurityTokenResponse IssuedToken { get; private set; }
    }

    /// <summary>
    /// How the caller proves who it is: the tokens the binding puts in the WS-Security header.
    /// </summary>
    public abstract class WSTrustBinding
    {
        internal static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        internal abstract object[] CreateSecurityTokens(IRequestCredentials credentials);
    }

    public class WSTrustBindingUsernameMixed : WSTrustBinding
    {
        internal override object[] CreateSecurityTokens(IRequestCredentials credentials)
        {
            var username = (UsernameCredentials)credentials;
            return new object[]
            {
                new XElement(Wsse + "UsernameToken",
                    new XElement(Wsse + "Username", username.UserName),
                    new XElement(Wsse + "Password", new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"), username.Password)),
                username.SupportingToken == null ? null : new XElement(username.SupportingToken.SecurityTokenXml),
            };
        }
    }

    public class WSTrustBindingIssuedTokenMixed : WSTrustBinding
    {
        internal override object[] CreateSecurityTokens(IRequestCredentials credentials)
        {
            return new object[] { new XElement(((IssuedTokenCredentials)credentials).IssuedToken.RequestedSecurityToken.SecurityTokenXml) };
        }
    }

    public class IssueCompletedEventArgs : AsyncCompletedEventArgs
    {
        public IssueCompletedEventArgs(RequestSecurityTokenResponse result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            this.Result = result;
        }

        public RequestSecurityTokenResponse Result { get; private set; }
    }

    public class WSTrustClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private static readonly XNamespace Wsp = "http://schemas.xmlsoap.org/ws/2004/09/policy";
        private readonly WSTrustBinding _binding;
        private readonly EndpointAddress _remoteAddress;
        private readonly XNamespace _trust;
        private readonly IRequestCredentials _credentials;

        public WSTrustClient(WSTrustBinding binding, EndpointAddress remoteAddress, string trustNamespace, IRequestCredentials credentials)
        {
            _binding = binding;
            _remoteAddress = remoteAddress;
            _trust = trustNamespace;
            _credentials = credentials;
        }

        public event EventHandler<IssueCompletedEventArgs> IssueCompleted;

        public void IssueAsync(RequestSecurityToken rst, object userState)
        {
            Task ignored = this.IssueAndCompleteAsync(rst, userState);
        }

        /// <summary>
        /// The Issue request as it goes on the wire.
        /// </summary>
        internal XDocument CreateRequest(RequestSecurityToken rst)
        {
            DateTime now = DateTime.UtcNow;
            return new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Wsa), new XAttribute(XNamespace.Xmlns + "u", Wsu),
                new XElement(Soap + "Header",
                    new XElement(Wsa + "Action", new XAttribute(Soap + "mustUnderstand", "1"), _trust.NamespaceName + "/RST/Issue"),
                    new XElement(Wsa + "MessageID", "urn:uuid:" + Guid.NewGuid()),
                    new XElement(Wsa + "ReplyTo", new XElement(Wsa + "Address", "http://www.w3.org/2005/08/addressing/anonymous")),
                    new XElement(Wsa + "To", new XAttribute(Soap + "mustUnderstand", "1"), _remoteAddress.Uri.AbsoluteUri),
                    new XElement(WSTrustBinding.Wsse + "Security", new XAttribute(Soap + "mustUnderstand", "1"),
                        new XElement(Wsu + "Timestamp",
                            new XElement(Wsu + "Created", now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                            new XElement(Wsu + "Expires", now.AddMinutes(5).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"))),
                        _binding.CreateSecurityTokens(_credentials))),
                new XElement(Soap + "Body",
                    new XElement(_trust + "RequestSecurityToken",
                        new XElement(Wsp + "AppliesTo", new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", rst.AppliesTo.Uri.OriginalString))),
                        rst.KeyType == null ? null : new XElement(_trust + "KeyType", rst.KeyType),
                        new XElement(_trust + "RequestType", rst.RequestType),
                        rst.PolicyReference == null ? null : new XElement(Wsp + "PolicyReference", new XAttribute("URI", rst.PolicyReference))))));
        }

        private async Task IssueAndCompleteAsync(RequestSecurityToken rst, object userState)
        {
            RequestSecurityTokenResponse result = null;
            Exception error = null;
            try
            {
                var content = new StringContent(this.CreateRequest(rst).ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/soap+xml");
                using (HttpResponseMessage response = await Http.PostAsync(_remoteAddress.Uri, content))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    XElement envelope = body.Length == 0 ? null : XElement.Parse(body);
                    XElement fault = envelope == null ? null : envelope.Descendants(Soap + "Fault").FirstOrDefault();
                    if (fault != null)
                    {
                        throw new FaultException(fault.Descendants(Soap + "Text").Select(t => t.Value).FirstOrDefault() ?? "The token service returned a fault.");
                    }

                    response.EnsureSuccessStatusCode();
                    XElement token = envelope.Descendants(_trust + "RequestedSecurityToken").Elements().FirstOrDefault();
                    if (token == null)
                    {
                        throw new InvalidOperationException("The token service's response holds no RequestedSecurityToken.");
                    }

                    result = new RequestSecurityTokenResponse { RequestedSecurityToken = new RequestedSecurityToken(token) };
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            EventHandler<IssueCompletedEventArgs> handler = this.IssueCompleted;
            if (handler != null)
            {
                handler(this, new IssueCompletedEventArgs(result, error, false, userState));
            }
        }
    }
}
