/*
 * Runs the client library end to end against one service. It waits for the service's metadata to
 * load, prints the authentication type, signs in with a user name and password, and builds an
 * OrganizationServiceProxy from the signed-in credentials. It then creates an account, reads it
 * back with a FetchXML query filtered on the new id, and finally repeats the create with no
 * credentials to show whether the service accepts a call without the token. Each event-based step
 * is turned into an await with a TaskCompletionSource.
 */
using System;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace XrmSdkExample
{
    /// <summary>
    /// dotnet run --project examples/XrmSdkExample -- SERVICE_URL USER PASSWORD
    /// Loads the service's metadata, signs in, then creates an account and reads it back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Needs three arguments; with fewer, indexing args throws IndexOutOfRangeException.
        /// </summary>
        public static async Task Main(string[] args)
        {
            var loaded = new TaskCompletionSource<bool>();
            // The callback completes the task once the metadata is loaded.
            IServiceManagement<IOrganizationService> management = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(new Uri(args[0]), (s, e) => loaded.TrySetResult(true));
            // TrySet is used on both paths, so whichever of load and failure is raised first
            // decides the outcome.
            management.MetadataLoadFailure += (s, e) => loaded.TrySetException(e.Error);
            await loaded.Task;
            Console.WriteLine("Authentication type: " + management.AuthenticationType);

            var signedIn = new TaskCompletionSource<AuthenticationCredentials>();
            // The handler is attached before Authenticate is called, so completion cannot be
            // missed.
            management.AuthenticationComplete += (s, e) =>
            {
                if (e.Error != null) signedIn.TrySetException(e.Error);
                else signedIn.TrySetResult(e.Result);
            };
            var credentials = new AuthenticationCredentials { ClientCredentials = new ClientCredentials() };
            credentials.ClientCredentials.UserName.UserName = args[1];
            credentials.ClientCredentials.UserName.Password = args[2];
            management.Authenticate(credentials);
            AuthenticationCredentials signedInCredentials = await signedIn.Task;
            // A null SecurityTokenResponse means the proxy below sends no token header.
            Console.WriteLine("Token issued: " + (signedInCredentials.SecurityTokenResponse != null ? "yes" : "no (not needed)"));

            var proxy = new OrganizationServiceProxy(management, signedInCredentials);
            var account = new Entity("account");
            // The time suffix tells records from separate runs apart.
            account["name"] = "Example account " + DateTime.Now.ToString("HH:mm:ss");
            CreateResponse created = await proxy.ExecuteAsync<CreateRequest, CreateResponse>(new CreateRequest { Target = account });
            Console.WriteLine("Created account " + created.id);
            foreach (Entity read in await proxy.RetrieveMultipleAsync<Entity>(new FetchExpression(
                "<fetch><entity name='account'><attribute name='name' /><filter><condition attribute='accountid' operator='eq' value='" + created.id + "' /></filter></entity></fetch>")))
            {
                Console.WriteLine("Read back: " + read.Id + " '" + read.GetAttributeValue<string>("name") + "'");
            }

            try
            {
                // Null credentials mean no token header; only a FaultException is caught, so any
                // other failure ends the program.
                await new OrganizationServiceProxy(management, null).ExecuteAsync<CreateRequest, CreateResponse>(new CreateRequest { Target = account });
                Console.WriteLine("Without the token: accepted");
            }
            catch (System.ServiceModel.FaultException e)
            {
                Console.WriteLine("Without the token: refused (" + e.Message + ")");
            }
        }
    }
}
