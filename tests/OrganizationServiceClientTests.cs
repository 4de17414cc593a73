/*
 * Drives the service client's event-based asynchronous operations against the fixture's
 * organization endpoint and checks what comes back. Each call goes through the fixture's Event
 * helper, which subscribes a handler, starts the call and awaits the first completion's arguments,
 * so results and faults are read from event arguments rather than caught. Handlers added by
 * earlier calls stay subscribed on the client. A later completion that reaches them is ignored,
 * because their result is already set.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public sealed class OrganizationServiceClientTests
    {
        private readonly OrganizationServiceClient _client;

        public OrganizationServiceClientTests(ServerFixture fixture)
        {
            // SOAP 1.2 with WS-Addressing 1.0 as UTF-8 text over plain HTTP, with no security
            // binding element, so calls carry no credentials or token; the sign-in tests show the
            // "ad" endpoint completing without a token.
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new HttpTransportBindingElement());
            _client = new OrganizationServiceClient(binding, new EndpointAddress(fixture.Url("ad")));
        }

        /// <summary>
        /// Wraps RetrieveMultiple as a task of the returned collection. Reading t.Result.Result
        /// rethrows when the call faulted or when the helper's 30-second wait expired, so a failed
        /// fetch fails the awaiting test instead of yielding null.
        /// </summary>
        private Task<EntityCollection> Fetch(string fetchXml) =>
            Event<RetrieveMultipleCompletedEventArgs>(h => _client.RetrieveMultipleCompleted += h, () => _client.RetrieveMultipleAsync(new FetchExpression(fetchXml))).ContinueWith(t => t.Result.Result);

        [Fact]
        public async Task RoundTripThroughTheClient()
        {
            var account = new Entity("account");
            account["name"] = "Contoso";
            Guid id = (await Event<CreateCompletedEventArgs>(h => _client.CreateCompleted += h, () => _client.CreateAsync(account))).Result;

            var update = new Entity("account") { Id = id };
            update["name"] = "Contoso Ltd";
            Assert.Null((await Event<System.ComponentModel.AsyncCompletedEventArgs>(h => _client.UpdateCompleted += h, () => _client.UpdateAsync(update))).Error);
            Entity retrieved = (await Event<RetrieveCompletedEventArgs>(h => _client.RetrieveCompleted += h, () => _client.RetrieveAsync("account", id, new ColumnSet("name")))).Result;
            Assert.Equal("Contoso Ltd", retrieved.GetAttributeValue<string>("name"));
            // Asks for name only and expects exactly that key back, so no other attribute, not
            // even the id, may be added to the returned entity.
            Assert.Equal(new[] { "name" }, retrieved.Attributes.Keys);

            // The Guid is concatenated in its default hyphenated form; the filter must match only
            // the created account.
            EntityCollection found = await Fetch("<fetch><entity name='account'><attribute name='name' /><filter><condition attribute='accountid' operator='eq' value='" + id + "' /></filter></entity></fetch>");
            Assert.Equal(id, Assert.Single(found.Entities).Id);

            var contact = new Entity("contact");
            Guid contactId = (await Event<CreateCompletedEventArgs>(h => _client.CreateCompleted += h, () => _client.CreateAsync(contact))).Result;
            var related = new EntityReferenceCollection { new EntityReference("contact", contactId) };
            // Rows of the relationship's intersect entity for this account; the same text checks
            // the state both after Associate and after Disassociate.
            string links = "<fetch><entity name='account_contacts'><filter><condition attribute='accountid' operator='eq' value='" + id + "' /></filter></entity></fetch>";
            Assert.Null((await Event<System.ComponentModel.AsyncCompletedEventArgs>(h => _client.AssociateCompleted += h, () => _client.AssociateAsync("account", id, new Relationship("account_contacts"), related))).Error);
            // Exactly one link row, whose contactid value is compared boxed against the created
            // contact's id.
            Assert.Equal(contactId, Assert.Single((await Fetch(links)).Entities)["contactid"]);
            Assert.Null((await Event<System.ComponentModel.AsyncCompletedEventArgs>(h => _client.DisassociateCompleted += h, () => _client.DisassociateAsync("account", id, new Relationship("account_contacts"), related))).Error);
            Assert.Empty((await Fetch(links)).Entities);

            Assert.Null((await Event<System.ComponentModel.AsyncCompletedEventArgs>(h => _client.DeleteCompleted += h, () => _client.DeleteAsync("account", id))).Error);
            // After Delete, the same Retrieve completes with a FaultException in Error instead of
            // throwing.
            RetrieveCompletedEventArgs missing = await Event<RetrieveCompletedEventArgs>(h => _client.RetrieveCompleted += h, () => _client.RetrieveAsync("account", id, new ColumnSet(true)));
            Assert.IsType<FaultException>(missing.Error);
        }

        [Fact]
        public async Task FaultsComeBackAsError()
        {
            // An Execute that the server answers with a fault whose message names the request.
            ExecuteCompletedEventArgs unknown = await Event<ExecuteCompletedEventArgs>(h => _client.ExecuteCompleted += h, () => _client.ExecuteAsync(new OrganizationRequest { RequestName = "WhoAmI" }));
            Assert.Contains("WhoAmI", Assert.IsType<FaultException>(unknown.Error).Message);
            // With Error set, reading Result throws TargetInvocationException wrapping that error,
            // as AsyncCompletedEventArgs does.
            Assert.Throws<System.Reflection.TargetInvocationException>(() => unknown.Result);

            // Associate with a fixed appointment id, a relationship name and a freshly generated
            // contact id also ends as a FaultException in Error.
            var associate = await Event<System.ComponentModel.AsyncCompletedEventArgs>(h => _client.AssociateCompleted += h, () => _client.AssociateAsync(
                "serviceappointment", new Guid("5a000000-0000-0000-0000-000000000001"), new Relationship("links"), new EntityReferenceCollection { new EntityReference("contact", Guid.NewGuid()) }));
            Assert.IsType<FaultException>(associate.Error);
        }

        [Fact]
        public async Task FetchConditionsInEqUserIdAndLinkedRecords()
        {
            // Appointments whose statecode is 0 or 3, newest scheduledstart first, kept only where
            // a linked activityparty row has the calling user as partyid and a
            // participationtypemask of 10.
            EntityCollection appointments = await Fetch(@"<fetch><entity name='serviceappointment'><attribute name='subject' /><attribute name='activityid' />
                <order attribute='scheduledstart' descending='true' />
                <filter type='and'><condition attribute='statecode' operator='in'><value>0</value><value>3</value></condition></filter>
                <link-entity name='activityparty' from='activityid' to='activityid'><filter type='and'>
                  <condition attribute='partyid' operator='eq-userid' />
                  <condition attribute='participationtypemask' operator='in'><value>10</value></condition>
                </filter></link-entity></entity></fetch>");

            Assert.Equal(new[] { "Filter change", "Boiler service" }, appointments.Entities.Select(e => e.GetAttributeValue<string>("subject")));
            // Keys are sorted before comparing, so only the set counts: each row holds the two
            // requested columns and nothing from the link-entity.
            Assert.All(appointments.Entities, e => Assert.Equal(new[] { "subject", "activityid" }.OrderBy(k => k), e.Attributes.Keys.OrderBy(k => k)));
        }
    }
}
