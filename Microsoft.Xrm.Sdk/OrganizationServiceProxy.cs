/*
 * Wraps the event-based OrganizationServiceClient in Task-returning methods. Every call goes
 * through Call. Call builds a fresh client, subscribes a completion handler, and starts the
 * operation with its TaskCompletionSource as the user state. The handler aborts the client and
 * completes the task with the event arguments or the error. Entities and requests are rebuilt as
 * plain base types before sending, and results are turned back into the caller's types afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Sdk
{
    /// <summary>
    /// Task-based calls to the organization service through <see cref="OrganizationServiceClient"/>
    /// on the configuration's current endpoint, with the issued token in each message's security
    /// header whenever the credentials carry one.
    /// </summary>
    public class OrganizationServiceProxy
    {
        private readonly IServiceManagement<IOrganizationService> _serviceManagement;
        /// <summary>
        /// May be null; Call then adds no token header.
        /// </summary>
        private readonly AuthenticationCredentials _authenticationCredentials;

        public OrganizationServiceProxy(IServiceManagement<IOrganizationService> serviceManagement, AuthenticationCredentials authenticationCredentials)
        {
            // Only the management is checked here; null credentials are allowed and simply mean no
            // token is sent.
            ClientExceptionHelper.ThrowIfNull(serviceManagement, "serviceManagement");
            _serviceManagement = serviceManagement;
            _authenticationCredentials = authenticationCredentials;
        }

        /// <summary>
        /// Sends a typed request by its name and parameters and reads the typed response from the results.
        /// </summary>
        public async Task<TResponse> ExecuteAsync<TRequest, TResponse>(TRequest request)
            where TRequest : OrganizationRequest
            where TResponse : OrganizationResponse, new()
        {
            // The request is rebuilt as a plain OrganizationRequest, and each Entity parameter as
            // a plain Entity, so only the base contract types and their KnownTypes go on the wire;
            // the derived request classes are not among them.
            var wireRequest = new OrganizationRequest { RequestName = request.RequestName };
            foreach (var parameter in request.Parameters)
            {
                Entity entity = parameter.Value as Entity;
                // The Entity copy shares its attributes with the caller's object; every other
                // value is passed as it is.
                wireRequest.Parameters[parameter.Key] = entity != null ? entity.ToEntity<Entity>() : parameter.Value;
            }

            ExecuteCompletedEventArgs completed = await this.Call<ExecuteCompletedEventArgs>((client, handler) => client.ExecuteCompleted += handler, (client, state) => client.ExecuteAsync(wireRequest, state));
            // The typed response gets the service's Results dictionary itself, not a copy; for
            // CreateResponse, id then reads its "id" entry.
            return new TResponse { ResponseName = completed.Result.ResponseName, Results = completed.Result.Results };
        }

        public async Task<ObservableCollection<T>> RetrieveMultipleAsync<T>(QueryBase query) where T : Entity, new()
        {
            RetrieveMultipleCompletedEventArgs completed = await this.Call<RetrieveMultipleCompletedEventArgs>((client, handler) => client.RetrieveMultipleCompleted += handler, (client, state) => client.RetrieveMultipleAsync(query, state));
            // Each returned record becomes a T that shares its attributes; an empty result gives
            // an empty collection.
            return new ObservableCollection<T>(completed.Result.Entities.Select(entity => entity.ToEntity<T>()));
        }

        public Task UpdateAsync(Entity entity)
        {
            // Sent as a plain Entity for the same reason as the parameters in ExecuteAsync.
            Entity wireEntity = entity.ToEntity<Entity>();
            // The task completes with no value when UpdateCompleted is raised, or faults with its
            // error.
            return this.Call<AsyncCompletedEventArgs>((client, handler) => client.UpdateCompleted += handler, (client, state) => client.UpdateAsync(wireEntity, state));
        }

        private Task<TEventArgs> Call<TEventArgs>(Action<OrganizationServiceClient, EventHandler<TEventArgs>> subscribe, Action<OrganizationServiceClient, object> start)
            where TEventArgs : AsyncCompletedEventArgs
        {
            // Read on every call, so an endpoint change in the management applies from the next
            // call on.
            ServiceEndpoint endpoint = _serviceManagement.CurrentServiceEndpoint;
            // One client per call; the completion handler aborts it, so it is never reused.
            var client = new OrganizationServiceClient(endpoint.Binding, endpoint.Address);
            // Each link of the chain is checked, so credentials without a token response, or a
            // response without a token, send no header.
            if (_authenticationCredentials != null && _authenticationCredentials.SecurityTokenResponse != null && _authenticationCredentials.SecurityTokenResponse.RequestedSecurityToken != null)
            {
                client.Endpoint.EndpointBehaviors.Add(new SecurityTokenBehavior(_authenticationCredentials.SecurityTokenResponse.RequestedSecurityToken.SecurityTokenXml));
            }

            var completion = new TaskCompletionSource<TEventArgs>();
            subscribe(client, (sender, e) =>
            {
                // The client is released first, on success and failure alike, before the awaiting
                // code resumes.
                client.Abort();
                if (e.Error != null)
                {
                    // The awaiting caller sees this exception thrown, for example a FaultException
                    // the service returned.
                    completion.SetException(e.Error);
                }
                else
                {
                    completion.SetResult(e);
                }
            });
            // The handler is attached before the call starts, so no completion can be raised while
            // nothing is listening.
            start(client, completion);
            return completion.Task;
        }

        /// <summary>
        /// Puts the issued token in the WS-Security header of every request.
        /// </summary>
        private sealed class SecurityTokenBehavior : MessageHeader, IEndpointBehavior, IClientMessageInspector
        {
            /// <summary>
            /// The token XML is written into the header as it is, with no change.
            /// </summary>
            private readonly XElement _token;

            internal SecurityTokenBehavior(XElement token)
            {
                _token = token;
            }

            public override string Name
            {
                // Together with Namespace, this makes the header the WS-Security Security element.
                get { return "Security"; }
            }

            public override string Namespace
            {
                get { return "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"; }
            }

            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                // The header's only content is the token element.
                _token.WriteTo(writer);
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                // Registers this object as an inspector on the client, so BeforeSendRequest runs
                // for each outgoing message.
                clientRuntime.ClientMessageInspectors.Add(this);
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                // The same header instance is added to every request; null is the correlation
                // state, since AfterReceiveReply does nothing with it.
                request.Headers.Add(this);
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            /// <summary>
            /// The remaining behavior members do nothing; this behavior acts only through the
            /// client inspector.
            /// </summary>
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
