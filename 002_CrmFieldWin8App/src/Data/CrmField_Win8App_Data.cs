namespace CrmField.Win8App.Data
{
	
	
	/// <summary>
	/// 'ServiceAppointment'.<br />
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "5.0.9690.3054")]
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public enum ServiceAppointmentState
	{
		
		/// <summary>
		/// Values follow declaration order except Scheduled, which is 3; records keep these
		/// integers, so renumbering breaks stored state.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Open = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Closed = 1,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Canceled = 2,
		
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
		
		/// <summary>
		/// Serialized as Active or Inactive by member name; the numbers 0 and 1 must stay as
		/// declared.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Active = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Inactive = 1,
	}
}
