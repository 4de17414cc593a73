/*
 * Data contracts for records, collections, references and the request and response envelopes sent
 * to the organization service, all named in the Contracts namespace. Entity keeps its values in an
 * AttributeCollection, and OrganizationRequest and OrganizationResponse keep theirs in a
 * ParameterCollection. Both are name-keyed dictionaries written on the wire as key/value pairs.
 * Every collection property is created on first read, so its getter never returns null, even after
 * null was assigned. The KnownType lists name the types that may appear as untyped values inside
 * those dictionaries, so the serializer can write and read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Microsoft.Xrm.Sdk
{
    /// <summary>
    /// A record: its logical name, id and attribute values.
    /// </summary>
    [DataContract(Name = "Entity", Namespace = XrmNamespaces.Contracts)]
    [KnownType(typeof(EntityReference))]
    [KnownType(typeof(EntityCollection))]
    [KnownType(typeof(OptionSetValue))]
    public class Entity
    {
        /// <summary>
        /// Backing field for Attributes; stays null until first read or assignment.
        /// </summary>
        private AttributeCollection _attributes;

        public Entity()
        {
        }

        public Entity(string entityName)
        {
            this.LogicalName = entityName;
        }

        [DataMember]
        public AttributeCollection Attributes
        {
            // Assigning replaces the whole dictionary, which is how ToEntity makes two objects
            // share one set of values.
            get { return _attributes ?? (_attributes = new AttributeCollection()); }
            set { _attributes = value; }
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string LogicalName { get; set; }

        public object this[string attributeName]
        {
            // Unlike GetAttributeValue, reading a name that is not present throws
            // KeyNotFoundException; writing adds or replaces the entry.
            get { return this.Attributes[attributeName]; }
            set { this.Attributes[attributeName] = value; }
        }

        /// <summary>
        /// The attribute's value, or the default of T when it is missing or of another type.
        /// </summary>
        public T GetAttributeValue<T>(string attributeLogicalName)
        {
            object value;
            // Missing keys, stored nulls and mismatched types all give default(T): an int 5 read
            // as int gives 5, read as string gives null, and a missing int gives 0.
            return this.Attributes.TryGetValue(attributeLogicalName, out value) && value is T ? (T)value : default(T);
        }

        /// <summary>
        /// The same record as an early-bound class; the attributes are shared.
        /// </summary>
        public T ToEntity<T>() where T : Entity, new()
        {
            // The initializer runs after T's constructor, so any LogicalName, Id or Attributes a
            // derived constructor set are overwritten by this record's values.
            return new T { LogicalName = this.LogicalName, Id = this.Id, Attributes = this.Attributes };
        }
    }

    /// <summary>
    /// ItemName, KeyName and ValueName fix the element names each pair is written under, so
    /// renaming them changes the wire format.
    /// </summary>
    [CollectionDataContract(Name = "AttributeCollection", Namespace = XrmNamespaces.Contracts, ItemName = "KeyValuePairOfstringanyType", KeyName = "key", ValueName = "value")]
    public class AttributeCollection : Dictionary<string, object>
    {
    }

    [CollectionDataContract(Name = "ParameterCollection", Namespace = XrmNamespaces.Contracts, ItemName = "KeyValuePairOfstringanyType", KeyName = "key", ValueName = "value")]
    public class ParameterCollection : Dictionary<string, object>
    {
    }

    [DataContract(Name = "EntityCollection", Namespace = XrmNamespaces.Contracts)]
    public class EntityCollection
    {
        private Collection<Entity> _entities;

        [DataMember]
        public Collection<Entity> Entities
        {
            // Created on first read, so an empty result still gives an empty collection to
            // iterate.
            get { return _entities ?? (_entities = new Collection<Entity>()); }
            set { _entities = value; }
        }

    }

    [DataContract(Name = "EntityReference", Namespace = XrmNamespaces.Contracts)]
    public class EntityReference
    {
        public EntityReference(string logicalName, Guid id)
        {
            this.LogicalName = logicalName;
            this.Id = id;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string LogicalName { get; set; }
    }

    [CollectionDataContract(Name = "EntityReferenceCollection", Namespace = XrmNamespaces.Contracts, ItemName = "EntityReference")]
    public class EntityReferenceCollection : Collection<EntityReference>
    {
    }

    [DataContract(Name = "OptionSetValue", Namespace = XrmNamespaces.Contracts)]
    public class OptionSetValue
    {
        public OptionSetValue(int value)
        {
            this.Value = value;
        }

        [DataMember]
        public int Value { get; set; }
    }

    [DataContract(Name = "Relationship", Namespace = XrmNamespaces.Contracts)]
    public class Relationship
    {
        public Relationship(string schemaName)
        {
            this.SchemaName = schemaName;
        }

        [DataMember]
        public string SchemaName { get; set; }
    }

    /// <summary>
    /// A request by name, with its parameters.
    /// </summary>
    [DataContract(Name = "OrganizationRequest", Namespace = XrmNamespaces.Contracts)]
    [KnownType(typeof(Entity))]
    [KnownType(typeof(EntityReference))]
    [KnownType(typeof(EntityCollection))]
    [KnownType(typeof(OptionSetValue))]
    public class OrganizationRequest
    {
        private ParameterCollection _parameters;

        [DataMember]
        public ParameterCollection Parameters
        {
            // Created on first read; the indexer and the typed request properties all write
            // through this dictionary.
            get { return _parameters ?? (_parameters = new ParameterCollection()); }
            set { _parameters = value; }
        }

        [DataMember]
        public string RequestName { get; set; }

        public object this[string parameterName]
        {
            // Reading a parameter that was never set throws KeyNotFoundException; the typed
            // properties in the request classes check ContainsKey first.
            get { return this.Parameters[parameterName]; }
            set { this.Parameters[parameterName] = value; }
        }
    }

    /// <summary>
    /// A response by name, with its results.
    /// </summary>
    [DataContract(Name = "OrganizationResponse", Namespace = XrmNamespaces.Contracts)]
    [KnownType(typeof(Entity))]
    [KnownType(typeof(EntityReference))]
    [KnownType(typeof(EntityCollection))]
    [KnownType(typeof(OptionSetValue))]
    public class OrganizationResponse
    {
        private ParameterCollection _results;

        [DataMember]
        public string ResponseName { get; set; }

        [DataMember]
        public ParameterCollection Results
        {
            // Created on first read; a typed response built by OrganizationServiceProxy is given
            // the service's dictionary through the setter.
            get { return _results ?? (_results = new ParameterCollection()); }
            set { _results = value; }
        }
    }
}
