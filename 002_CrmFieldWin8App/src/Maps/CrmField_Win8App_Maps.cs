namespace CrmField.Win8App.Maps
{
	
	
	/// <summary>
	/// Name and Namespace must match the service's common schema, or member names fail to map when
	/// replies are read.
	/// </summary>
	[global::System.Runtime.Serialization.DataContractAttribute(Name="AuthenticationResultCode", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public enum AuthenticationResultCode
	{
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		None = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		NoCredentials = 1,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		ValidCredentials = 2,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		InvalidCredentials = 3,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		CredentialsExpired = 4,
		
		/// <summary>
		/// The values skip 5 and 6, so NotAuthorized is 7; casting an unlisted integer yields an
		/// unnamed value rather than an error.
		/// </summary>
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		NotAuthorized = 7,
	}
	
	/// <summary>
	/// High is 0, so a default-initialized Confidence reads as High, not as unknown.
	/// </summary>
	[global::System.Runtime.Serialization.DataContractAttribute(Name="Confidence", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public enum Confidence
	{
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		High = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Medium = 1,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Low = 2,
	}
	
	/// <summary>
	/// Default value 0 means Kilometer when no unit is set.
	/// </summary>
	[global::System.Runtime.Serialization.DataContractAttribute(Name="DistanceUnit", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public enum DistanceUnit
	{
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Kilometer = 0,
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		Mile = 1,
	}
	
	/// <summary>
	/// ConfigurationName ties this contract to the endpoint entry Maps.IGeocodeService.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[global::System.ServiceModel.ServiceContractAttribute(Namespace="http://dev.virtualearth.net/webservices/v1/geocode/contracts", ConfigurationName="Maps.IGeocodeService")]
	public interface IGeocodeService
	{
		
		/// <summary>
		/// Action and ReplyAction strings are split across lines only for length; the joined text
		/// must match the service exactly.
		/// </summary>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Geocode", ReplyAction="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Geocod" +
            "eResponse")]
		[global::System.ServiceModel.FaultContractAttribute(typeof(ResponseSummary), Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/GeocodeResponseSummaryFault", Name="ResponseSummary", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
		System.Threading.Tasks.Task<GeocodeResponse> GeocodeAsync(GeocodeRequest request);
		
		/// <summary>
		/// Both operations return GeocodeResponse, and a service fault arrives as a ResponseSummary
		/// fault rather than in a normal reply.
		/// </summary>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Revers" +
            "eGeocode", ReplyAction="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/ReverseGeo" +
            "codeResponse")]
		[global::System.ServiceModel.FaultContractAttribute(typeof(ResponseSummary), Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Reverse" +
            "GeocodeResponseSummaryFault", Name="ResponseSummary", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
		System.Threading.Tasks.Task<GeocodeResponse> ReverseGeocodeAsync(ReverseGeocodeRequest request);
	}
}
