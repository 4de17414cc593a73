using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.Xrm.Sdk.Client.Protocols.WSTrust;
using SL.IdentityModel.Protocols.WSTrust;

namespace Microsoft.Xrm.Sdk.Client.Endpoints
{
    /// <summary>
    /// Signs a device and then its user in at a Live ID token service (WS-Trust Feb 2005).
    /// Errors come back in the completion events.
    /// </summary>
    internal sealed class LiveIDTokenManager
    {
        internal const string DeviceTokenAppliesTo = "http://Passport.NET/tb";

        public event EventHandler<SignOnCompletedEventArgs> SignOnComplete;

        public event EventHandler<SignOnCompletedEventArgs> DeviceSignOnComplete;

        public void AuthenticateDevice(Uri issuerUri, ClientCredentials deviceCredentials)
        {
            this.Issue(issuerUri, DeviceTokenAppliesTo, null, new UsernameCredentials(deviceCredentials.UserName.UserName, deviceCredentials.UserName.Password), true);
        }

        /// <summary>
        /// The user's token, asked with the user name and password and the device token as
        /// supporting token, under the service's policy.
        /// </summary>
        public void Authenticate(Uri issuerUri, RequestedSecurityToken deviceToken, ClientCredentials userCredentials, string appliesTo, string policy)
        {
            var credentials = new UsernameCredentials(userCredentials.UserName.UserName, userCredentials.UserName.Password) { SupportingToken = deviceToken };
            this.Issue(issuerUri, appliesTo, policy, credentials, false);
        }

        private void Issue(Uri issuerUri, string appliesTo, string policy, UsernameCredentials credentials, bool device)
        {
            RequestSecurityToken rst = WSTrustFactory.CreateRST(WSTrustConstants.Version.WSTrustFeb2005, null);
            rst.AppliesTo = new EndpointAddress(appliesTo);
            rst.PolicyReference = policy;
            WSTrustClient client = WSTrustFactory.CreateWSTrustClient(WSTrustConstants.Version.WSTrustFeb2005, new WSTrustBindingUsernameMixed(), new EndpointAddress(issuerUri), credentials);
            client.IssueCompleted += (sender, e) =>
            {
                EventHandler<SignOnCompletedEventArgs> handler = device ? this.DeviceSignOnComplete : this.SignOnComplete;
                if (handler != null)
                {
                    handler(this, new SignOnCompletedEventArgs(e.Error, e.Cancelled, e.UserState, e.Error == null ? e.Result : null));
                }
            };
            client.IssueAsync(rst, null);
        }
    }
}
