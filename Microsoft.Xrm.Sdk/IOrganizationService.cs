/*
 * Declares the WCF contract of the organization service and the XML namespaces its data and
 * service contracts are named in. Every operation uses the asynchronous pattern: a Begin method
 * takes the arguments plus an AsyncCallback and state and returns an IAsyncResult. It is paired
 * with an End method that takes that IAsyncResult and yields the result or throws the call's
 * failure. Only the Begin methods carry OperationContract with AsyncPattern = true; WCF matches
 * each to its End method by name to form one operation.
 */
using System;
using System.ServiceModel;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Sdk
{
    /// <summary>
    /// Data contract and service contract namespaces of the organization service.
    /// </summary>
    internal static class XrmNamespaces
    {
        /// <summary>
        /// The data contracts here use this namespace, so changing it changes every contract name
        /// on the wire.
        /// </summary>
        internal const string Contracts = "http://schemas.microsoft.com/xrm/2011/Contracts";
        /// <summary>
        /// Namespace of the service contracts themselves, used by this interface and
        /// IDiscoveryService.
        /// </summary>
        internal const string Services = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
    }

    /// <summary>
    /// The organization service, in the asynchronous Begin/End form that <see cref="OrganizationServiceClient"/> calls.
    /// </summary>
    [ServiceContract(Name = "IOrganizationService", Namespace = XrmNamespaces.Services)]
    public interface IOrganizationService
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCreate(Entity entity, AsyncCallback callback, object asyncState);
        /// <summary>
        /// Must be given the IAsyncResult from the matching BeginCreate; returns the new record's
        /// id.
        /// </summary>
        Guid EndCreate(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRetrieve(string entityName, Guid id, ColumnSet columnSet, AsyncCallback callback, object asyncState);
        Entity EndRetrieve(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginUpdate(Entity entity, AsyncCallback callback, object asyncState);
        void EndUpdate(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDelete(string entityName, Guid id, AsyncCallback callback, object asyncState);
        void EndDelete(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState);
        OrganizationResponse EndExecute(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginAssociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, AsyncCallback callback, object asyncState);
        void EndAssociate(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDisassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, AsyncCallback callback, object asyncState);
        void EndDisassociate(IAsyncResult result);

        /// <summary>
        /// QueryBase is abstract; the concrete query, such as FetchExpression, is serialized
        /// through QueryBase's KnownType list.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRetrieveMultiple(QueryBase query, AsyncCallback callback, object asyncState);
        EntityCollection EndRetrieveMultiple(IAsyncResult result);
    }
}
