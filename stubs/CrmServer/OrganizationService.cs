// Stand-in servers (see Program.cs): the organization service's SOAP operations over the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    internal sealed class OrganizationService
    {
        private const string Services = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
        private readonly StandIn _standIn;

        public OrganizationService(StandIn standIn)
        {
            _standIn = standIn;
        }

        public async Task HandleAsync(HttpContext context, string mode)
        {
            XElement envelope = await Soap.ReadAsync(context);
            string action = Soap.Header(envelope, Soap.Wsa + "Action") ?? string.Empty;
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            XElement body = Soap.Body(envelope).Elements().First();
            try
            {
                // ActiveDirectory takes the first user; the claims and online modes the token's.
                User caller = mode == "ad" ? _standIn.Users[0] : _standIn.Tokens.UserOf(envelope);
                if (caller == null)
                {
                    throw new SoapFault("The call carries no token that a stand-in STS issued.");
                }
                object result = this.Invoke(operation, body, caller);
                await Soap.ReplyAsync(context, envelope, action + "Response", writer =>
                {
                    writer.WriteStartElement(operation + "Response", Services);
                    if (result != null)
                    {
                        new DataContractSerializer(result.GetType(), operation + "Result", Services).WriteObject(writer, result);
                    }
                    writer.WriteEndElement();
                });
            }
            catch (Exception e) when (e is SoapFault || e is SerializationException || e is InvalidCastException)
            {
                await Soap.FaultAsync(context, envelope, e.Message);
            }
        }

        private object Invoke(string operation, XElement body, User caller)
        {
            switch (operation)
            {
                case "Create":
                    return this.Create(Read<Entity>(body, "entity"), caller, operation);
                case "Retrieve":
                    return this.Retrieve(Read<string>(body, "entityName"), Read<Guid>(body, "id"), Read<ColumnSet>(body, "columnSet"), caller);
                case "Update":
                    this.Update(Read<Entity>(body, "entity"), caller, operation);
                    return null;
                case "Delete":
                    string entityName = Read<string>(body, "entityName");
                    Guid id = Read<Guid>(body, "id");
                    Log(operation, entityName, caller);
                    lock (_standIn.Tables)
                    {
                        if (!_standIn.Table(entityName).Remove(id))
                        {
                            throw NotFound(entityName, id);
                        }
                    }
                    return null;
                case "Associate":
                case "Disassociate":
                    this.Associate(operation, Read<string>(body, "entityName"), Read<Guid>(body, "entityId"), Read<Relationship>(body, "relationship"), Read<EntityReferenceCollection>(body, "relatedEntities"), caller);
                    return null;
                case "RetrieveMultiple":
                    // Only FetchExpression is served. The organization service also accepts
                    // QueryExpression and QueryByAttribute.
                    var fetch = Read<QueryBase>(body, "query") as FetchExpression;
                    if (fetch == null)
                    {
                        throw new SoapFault("Only FetchXML queries are served.");
                    }
                    return this.RetrieveMultiple(fetch.Query, caller);
                case "Execute":
                    return this.Execute(Read<OrganizationRequest>(body, "request"), caller);
                default:
                    throw new SoapFault("Unknown operation '" + operation + "'.");
            }
        }

        private OrganizationResponse Execute(OrganizationRequest request, User caller)
        {
            var response = new OrganizationResponse { ResponseName = request.RequestName };
            switch (request.RequestName)
            {
                case "Create":
                    response.Results["id"] = this.Create((Entity)request["Target"], caller, "Execute Create");
                    break;
                case "SetState":
                    var moniker = (EntityReference)request["EntityMoniker"];
                    this.Update(new Entity(moniker.LogicalName) { Id = moniker.Id, Attributes = { ["statecode"] = request["State"], ["statuscode"] = request["Status"] } }, caller, "Execute SetState");
                    break;
                case "Reschedule":
                    var target = (Entity)request["Target"];
                    this.Update(new Entity(target.LogicalName) { Id = target.Id, Attributes = { ["scheduledstart"] = target["scheduledstart"] } }, caller, "Execute Reschedule");
                    break;
                default:
                    // Execute serves only Create, SetState and Reschedule. The organization
                    // service handles many other request names.
                    throw new SoapFault("Unknown request '" + request.RequestName + "'.");
            }
            return response;
        }

        private Guid Create(Entity entity, User caller, string operation)
        {
            Log(operation, entity.LogicalName, caller);
            var record = new Entity(entity.LogicalName) { Id = entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id };
            foreach (var attribute in entity.Attributes)
            {
                record[attribute.Key] = attribute.Value;
            }
            record[StandIn.PrimaryKey(entity.LogicalName)] = record.Id;
            // The owner is always the caller here, replacing any ownerid that was sent. The
            // organization service accepts an ownerid on create.
            record["ownerid"] = new EntityReference("systemuser", caller.Id);
            record["statecode"] = new OptionSetValue(0);
            record["createdon"] = DateTime.UtcNow;
            lock (_standIn.Tables)
            {
                _standIn.Table(entity.LogicalName)[record.Id] = record;
            }
            return record.Id;
        }

        private Entity Retrieve(string entityName, Guid id, ColumnSet columnSet, User caller)
        {
            Log("Retrieve", entityName, caller);
            lock (_standIn.Tables)
            {
                Entity record;
                if (!_standIn.Table(entityName).TryGetValue(id, out record))
                {
                    throw NotFound(entityName, id);
                }
                return Project(record, columnSet.AllColumns ? null : columnSet.Columns);
            }
        }

        private void Update(Entity entity, User caller, string operation)
        {
            Log(operation, entity.LogicalName, caller);
            lock (_standIn.Tables)
            {
                Entity record;
                if (!_standIn.Table(entity.LogicalName).TryGetValue(entity.Id, out record))
                {
                    throw NotFound(entity.LogicalName, entity.Id);
                }
                foreach (var attribute in entity.Attributes)
                {
                    record[attribute.Key] = attribute.Value;
                }
            }
        }

        /// <summary>
        /// Links are records of an entity named after the relationship, holding both ids.
        /// </summary>
        private void Associate(string operation, string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, User caller)
        {
            Log(operation, entityName + " (" + relationship.SchemaName + ")", caller);
            lock (_standIn.Tables)
            {
                foreach (EntityReference related in relatedEntities.Prepend(new EntityReference(entityName, entityId)))
                {
                    if (!_standIn.Table(related.LogicalName).ContainsKey(related.Id))
                    {
                        throw NotFound(related.LogicalName, related.Id);
                    }
                }
                Dictionary<Guid, Entity> links = _standIn.Table(relationship.SchemaName);
                foreach (EntityReference related in relatedEntities)
                {
                    Entity existing = links.Values.FirstOrDefault(l => Equals(l[entityName + "id"], entityId) && Equals(l[related.LogicalName + "id"], related.Id));
                    if (operation == "Associate" && existing == null)
                    {
                        var link = new Entity(relationship.SchemaName) { Id = Guid.NewGuid() };
                        link[entityName + "id"] = entityId;
                        link[related.LogicalName + "id"] = related.Id;
                        links[link.Id] = link;
                    }
                    else if (operation == "Disassociate" && existing != null)
                    {
                        links.Remove(existing.Id);
                    }
                }
            }
        }

        /// <summary>
        /// FetchXML: the entity's records that meet its filter's eq, in and eq-userid
        /// conditions and have, for each link-entity, a linked record that meets the link's
        /// conditions; with the listed attributes only, in the fetch's order.
        /// </summary>
        private EntityCollection RetrieveMultiple(string fetchXml, User caller)
        {
            XElement entityElement = XElement.Parse(fetchXml).Element("entity");
            string entityName = (string)entityElement.Attribute("name");
            Log("RetrieveMultiple", entityName, caller);
            List<string> columns = entityElement.Elements("attribute").Select(a => (string)a.Attribute("name")).ToList();
            lock (_standIn.Tables)
            {
                IEnumerable<Entity> records = _standIn.Table(entityName).Values.Where(record =>
                    Matches(record, entityElement, caller)
                    && entityElement.Elements("link-entity").All(link => _standIn.Table((string)link.Attribute("name")).Values.Any(linked =>
                        Same(Text(Value(linked, (string)link.Attribute("from"))), Text(Value(record, (string)link.Attribute("to")))) && Matches(linked, link, caller))));
                foreach (XElement order in entityElement.Elements("order"))
                {
                    Func<Entity, object> key = record => Value(record, (string)order.Attribute("attribute"));
                    records = (string)order.Attribute("descending") == "true" ? records.OrderByDescending(key, Comparer<object>.Default) : records.OrderBy(key, Comparer<object>.Default);
                }
                var collection = new EntityCollection();
                foreach (Entity record in records)
                {
                    collection.Entities.Add(Project(record, columns.Count == 0 ? null : columns));
                }
                return collection;
            }
        }

        private static bool Matches(Entity record, XElement scope, User caller)
        {
            // Only conditions directly under a filter are read. Nested filters and the filter's
            // type are ignored, so conditions always combine with and, whereas FetchXML allows
            // type='or'.
            return scope.Elements("filter").Elements("condition").All(condition =>
            {
                string value = Text(Value(record, (string)condition.Attribute("attribute")));
                switch ((string)condition.Attribute("operator"))
                {
                    case "eq":
                        return Same(value, (string)condition.Attribute("value"));
                    case "in":
                        return condition.Elements("value").Any(v => Same(value, v.Value));
                    case "eq-userid":
                        return Same(value, caller.Id.ToString());
                    default:
                        throw new SoapFault("Unsupported condition operator '" + (string)condition.Attribute("operator") + "'.");
                }
            });
        }

        private static object Value(Entity record, string attribute) => record.Attributes.TryGetValue(attribute, out object value) ? value : null;

        private static string Text(object value)
        {
            switch (value)
            {
                case EntityReference reference:
                    return reference.Id.ToString();
                case OptionSetValue option:
                    return option.Value.ToString(CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "1" : "0";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static bool Same(string value, string wanted) => value != null && string.Equals(value.Trim('{', '}'), wanted?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase);

        private static Entity Project(Entity record, IList<string> columns)
        {
            var copy = new Entity(record.LogicalName) { Id = record.Id };
            foreach (var attribute in record.Attributes.Where(a => columns == null || columns.Contains(a.Key)))
            {
                copy[attribute.Key] = attribute.Value;
            }
            return copy;
        }

        private static T Read<T>(XElement body, string name)
        {
            return (T)new DataContractSerializer(typeof(T), name, Services).ReadObject(body.Element(XName.Get(name, Services)).CreateReader());
        }

        private static SoapFault NotFound(string entityName, Guid id) => new SoapFault(entityName + " With Id = " + id + " Does Not Exist");

        private static void Log(string operation, string entityName, User caller) => Console.WriteLine(operation + " " + entityName + " by " + caller.Name);
    }
}
