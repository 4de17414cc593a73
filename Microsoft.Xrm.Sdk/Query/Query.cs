/*
 * Query contracts for the organization service. ColumnSet names the attributes to return, either
 * all of them or a listed set. QueryBase is the abstract query that RetrieveMultiple takes, and
 * FetchExpression, its one KnownType, carries FetchXML text.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Microsoft.Xrm.Sdk.Query
{
    [DataContract(Name = "ColumnSet", Namespace = XrmNamespaces.Contracts)]
    public class ColumnSet
    {
        private Collection<string> _columns;

        public ColumnSet(bool allColumns)
        {
            // Columns is left to be created empty on first read.
            this.AllColumns = allColumns;
        }

        /// <summary>
        /// With no arguments this overload is chosen, giving no columns and AllColumns false; a
        /// null array makes the Collection constructor throw ArgumentNullException.
        /// </summary>
        public ColumnSet(params string[] columns)
        {
            this._columns = new Collection<string>(columns);
        }

        [DataMember]
        public bool AllColumns { get; set; }

        [DataMember]
        public Collection<string> Columns
        {
            get { return _columns ?? (_columns = new Collection<string>()); }
            set { _columns = value; }
        }
    }

    [DataContract(Name = "QueryBase", Namespace = XrmNamespaces.Contracts)]
    [KnownType(typeof(FetchExpression))]
    public abstract class QueryBase
    {
    }

    /// <summary>
    /// A query in FetchXML.
    /// </summary>
    [DataContract(Name = "FetchExpression", Namespace = XrmNamespaces.Contracts)]
    public sealed class FetchExpression : QueryBase
    {
        public FetchExpression(string query)
        {
            this.Query = query;
        }

        [DataMember]
        public string Query { get; set; }
    }
}
