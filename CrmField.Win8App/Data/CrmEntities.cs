/*
 * Typed wrappers over CRM records used by the app: two state enums and two entity classes derived
 * from the SDK Entity type. Each CRM-backed property reads or writes the base entity's attribute
 * collection under a lowercase logical name. IsDirty and Group are instead plain auto-properties
 * held on the object itself. Both classes pass their logical name to the base constructor, which
 * binds each new instance to that entity type.
 */
namespace CrmField.Win8App.Data
{
	
	
	/// <summary>
	/// 'ServiceAppointment'.<br />
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "5.0.9690.3054")]
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public enum ServiceAppointmentState
	{
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Open = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Closed = 1,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Canceled = 2,
		
		/// <summary>
		/// Values are set explicitly rather than by position, so code that compares the state as an
		/// integer must use these numbers.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Scheduled = 3,
	}
	
	/// <summary>
	/// 'fsapp_clientchannel'.<br />
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "5.0.9690.3054")]
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public enum fsapp_clientchannelState
	{
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Active = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Inactive = 1,
	}
	
	/// <summary>
	/// 'ServiceAppointment'.<br />
	/// The app adds IsDirty and Group, kept in its cache file and never sent to the CRM.
	/// </summary>
	[global::System.Runtime.Serialization.DataContractAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "5.0.9690.3054")]
	public partial class ServiceAppointment : Microsoft.Xrm.Sdk.Entity
	{
		
		/// <summary>
		/// Used as the entity name for every instance made by the parameterless constructor below.
		/// </summary>
		public const string EntityLogicalName = "serviceappointment";
		
		public ServiceAppointment() : 
				base(EntityLogicalName)
		{
		}
		
		/// <summary>
		/// There is no setter, so the id is only whatever the attribute collection already holds.
		/// </summary>
		public System.Nullable<System.Guid> ActivityId
		{
			get
			{
				return this.GetAttributeValue<System.Nullable<System.Guid>>("activityid");
			}
		}
		
		public System.Nullable<System.DateTime> ScheduledStart
		{
			get
			{
				return this.GetAttributeValue<System.Nullable<System.DateTime>>("scheduledstart");
			}
			set
			{
				// Writes through the entity indexer under the same key the getter reads, so
				// setting a value and then reading it returns the same value.
				this["scheduledstart"] = value;
			}
		}
		
		public Microsoft.Xrm.Sdk.OptionSetValue StatusCode
		{
			get
			{
				// This is the status reason as an OptionSetValue wrapping an integer code,
				// separate from the ServiceAppointmentState enum above.
				return this.GetAttributeValue<Microsoft.Xrm.Sdk.OptionSetValue>("statuscode");
			}
			set
			{
				this["statuscode"] = value;
			}
		}
		
		/// <summary>
		/// Kept outside the attribute collection, so the CRM setters above never change it; code
		/// that edits an appointment has to set this flag itself.
		/// </summary>
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsDirty { get; set; }
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public ActivityDataGroup Group { get; set; }
	}
	
	/// <summary>
	/// 'fsapp_clientchannel'.<br />
	/// </summary>
	[global::System.Runtime.Serialization.DataContractAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "5.0.9690.3054")]
	public partial class fsapp_clientchannel : Microsoft.Xrm.Sdk.Entity
	{
		
		public const string EntityLogicalName = "fsapp_clientchannel";
		
		public fsapp_clientchannel() : 
				base(EntityLogicalName)
		{
		}
		
		public System.Nullable<System.Guid> fsapp_clientchannelId
		{
			get
			{
				return this.GetAttributeValue<System.Nullable<System.Guid>>("fsapp_clientchannelid");
			}
		}
		
		/// <summary>
		/// Getter only; the value comes from the fsapp_uri attribute as loaded.
		/// </summary>
		public string fsapp_uri
		{
			get
			{
				return this.GetAttributeValue<string>("fsapp_uri");
			}
		}
	}
}
