/*
 * Typed wrappers over the generic request and response envelopes. Each request class sets its
 * RequestName in the constructor and exposes named parameters as properties over the Parameters
 * dictionary, while responses read their values from Results. Getters return null, or Guid.Empty
 * for the created id, when the key is absent, where the indexer would throw. A value of another
 * type stored under the key makes the cast throw.
 */
using System;

namespace Microsoft.Xrm.Sdk.Messages
{
    public sealed class CreateRequest : OrganizationRequest
    {
        public CreateRequest()
        {
            // The name the service selects the operation by; ExecuteAsync copies it onto the
            // request it sends.
            this.RequestName = "Create";
        }

        public Entity Target
        {
            get { return this.Parameters.ContainsKey("Target") ? (Entity)this.Parameters["Target"] : null; }
            set { this.Parameters["Target"] = value; }
        }
    }

    public sealed class CreateResponse : OrganizationResponse
    {
        public Guid id
        {
            // ExecuteAsync hands this response the service's Results dictionary, so this reads the
            // "id" entry the service returned, or Guid.Empty if there was none.
            get { return this.Results.ContainsKey("id") ? (Guid)this.Results["id"] : Guid.Empty; }
        }
    }
}

namespace Microsoft.Crm.Sdk.Messages
{
    using Microsoft.Xrm.Sdk;

    public sealed class SetStateRequest : OrganizationRequest
    {
        public SetStateRequest()
        {
            // Carries EntityMoniker, State and Status as its parameters under those exact key
            // names.
            this.RequestName = "SetState";
        }

        public EntityReference EntityMoniker
        {
            get { return this.Parameters.ContainsKey("EntityMoniker") ? (EntityReference)this.Parameters["EntityMoniker"] : null; }
            set { this.Parameters["EntityMoniker"] = value; }
        }

        public OptionSetValue State
        {
            get { return this.Parameters.ContainsKey("State") ? (OptionSetValue)this.Parameters["State"] : null; }
            set { this.Parameters["State"] = value; }
        }

        public OptionSetValue Status
        {
            get { return this.Parameters.ContainsKey("Status") ? (OptionSetValue)this.Parameters["Status"] : null; }
            set { this.Parameters["Status"] = value; }
        }
    }

    public sealed class SetStateResponse : OrganizationResponse
    {
    }

    public sealed class RescheduleRequest : OrganizationRequest
    {
        public RescheduleRequest()
        {
            // Target is the only parameter this class sets.
            this.RequestName = "Reschedule";
        }

        public Entity Target
        {
            get { return this.Parameters.ContainsKey("Target") ? (Entity)this.Parameters["Target"] : null; }
            set { this.Parameters["Target"] = value; }
        }
    }

    public sealed class RescheduleResponse : OrganizationResponse
    {
    }
}
