/*
 * Client-side types for a SOAP geocoding web service: data contracts for its messages, a
 * two-operation service contract, and a WCF client built on ClientBase. A caller builds the client
 * from an EndpointConfiguration value. Two static helpers turn that value into a binding and an
 * address before the base constructor runs. Requests carry Credentials.ApplicationId plus a Query
 * string. Each call is forwarded to the channel, and the response nests Results, then Locations,
 * then Latitude and Longitude. The Name and Namespace values on each contract must match the
 * service's XML exactly, or members fail to bind during serialization.
 */
namespace CrmField.Win8App.Maps
{
	
	
	/// <summary>
	/// Values are not contiguous: NotAuthorized is 7 and nothing is declared for 5 or 6, so code
	/// must not treat the range as dense.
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
		
		[global::System.Runtime.Serialization.EnumMemberAttribute()]
		NotAuthorized = 7,
	}
	
	/// <summary>
	/// High is 0 and Low is 2, so a numerically smaller value means higher confidence.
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
	/// ConfigurationName ties this contract to the Maps.IGeocodeService configuration name. Every
	/// operation returns a Task so calls can be awaited.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[global::System.ServiceModel.ServiceContractAttribute(Namespace="http://dev.virtualearth.net/webservices/v1/geocode/contracts", ConfigurationName="Maps.IGeocodeService")]
	public interface IGeocodeService
	{
		
		/// <summary>
		/// A service fault for this operation carries a ResponseSummary as its detail, so callers
		/// catching typed faults should expect FaultException of ResponseSummary.
		/// </summary>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Geocode", ReplyAction="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Geocod" +
            "eResponse")]
		[global::System.ServiceModel.FaultContractAttribute(typeof(ResponseSummary), Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/GeocodeResponseSummaryFault", Name="ResponseSummary", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
		System.Threading.Tasks.Task<GeocodeResponse> GeocodeAsync(GeocodeRequest request);
		
		/// <summary>
		/// Returns the same GeocodeResponse shape as GeocodeAsync, so the same result-walking code
		/// applies to both.
		/// </summary>
		[global::System.ServiceModel.OperationContractAttribute(Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Revers" +
            "eGeocode", ReplyAction="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/ReverseGeo" +
            "codeResponse")]
		[global::System.ServiceModel.FaultContractAttribute(typeof(ResponseSummary), Action="http://dev.virtualearth.net/webservices/v1/geocode/contracts/IGeocodeService/Reverse" +
            "GeocodeResponseSummaryFault", Name="ResponseSummary", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
		System.Threading.Tasks.Task<GeocodeResponse> ReverseGeocodeAsync(ReverseGeocodeRequest request);
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="Credentials", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class Credentials
	{
		
		/// <summary>
		/// The application key sent with each request.
		/// </summary>
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ApplicationId { get; set; }
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="ConfidenceFilter", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class ConfidenceFilter
	{
		
		/// <summary>
		/// When left unset this is High, because High is the enum's zero value.
		/// </summary>
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public Confidence MinimumConfidence { get; set; }
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="GeocodeRequest", Namespace="http://dev.virtualearth.net/webservices/v1/geocode")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class GeocodeRequest
	{
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public Credentials Credentials { get; set; }
		
		/// <summary>
		/// The free-text address or place to look up.
		/// </summary>
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Query { get; set; }
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="ReverseGeocodeRequest", Namespace="http://dev.virtualearth.net/webservices/v1/geocode")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class ReverseGeocodeRequest
	{
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="ResponseSummary", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class ResponseSummary
	{
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="GeocodeResponse", Namespace="http://dev.virtualearth.net/webservices/v1/geocode")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class GeocodeResponse
	{
		
		/// <summary>
		/// Members that are absent from the reply stay null after deserialization, so check Results
		/// for null and for empty before indexing into it.
		/// </summary>
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Collections.ObjectModel.ObservableCollection<GeocodeResult> Results { get; set; }
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="GeocodeResult", Namespace="http://dev.virtualearth.net/webservices/v1/geocode")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class GeocodeResult
	{
		
		/// <summary>
		/// The same null and empty check applies here before reading the first location.
		/// </summary>
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Collections.ObjectModel.ObservableCollection<GeocodeLocation> Locations { get; set; }
	}
	
	[global::System.Runtime.Serialization.DataContractAttribute(Name="GeocodeLocation", Namespace="http://dev.virtualearth.net/webservices/v1/common")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	public partial class GeocodeLocation
	{
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public double Latitude { get; set; }
		
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public double Longitude { get; set; }
	}
	
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	public partial class GeocodeServiceClient : global::System.ServiceModel.ClientBase<IGeocodeService>, IGeocodeService
	{
		
		/// <summary>
		/// The two static helpers run before the base constructor, so an unsupported configuration
		/// value throws before any client object exists. Endpoint.Name becomes the enum member's
		/// name, for example BasicHttpBinding_IGeocodeService.
		/// </summary>
		public GeocodeServiceClient(EndpointConfiguration endpointConfiguration) : 
				base(GeocodeServiceClient.GetBindingForEndpoint(endpointConfiguration), GeocodeServiceClient.GetEndpointAddress(endpointConfiguration))
		{
			this.Endpoint.Name = endpointConfiguration.ToString();
		}
		
		public System.Threading.Tasks.Task<GeocodeResponse> GeocodeAsync(GeocodeRequest request)
		{
			// ClientBase creates the channel on first use. A failed call surfaces through the
			// returned task rather than being thrown here.
			return base.Channel.GeocodeAsync(request);
		}
		
		public System.Threading.Tasks.Task<GeocodeResponse> ReverseGeocodeAsync(ReverseGeocodeRequest request)
		{
			return base.Channel.ReverseGeocodeAsync(request);
		}
		
		private static global::System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
		{
			// BasicHttpBinding_IGeocodeService is the only supported value; anything else falls
			// through to the throw below.
			if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IGeocodeService))
			{
				global::System.ServiceModel.BasicHttpBinding result = new global::System.ServiceModel.BasicHttpBinding();
				// The buffer size and the received-message size are both set to int.MaxValue. In
				// buffered mode the buffer may not exceed the received-message limit, so these two
				// must change together.
				result.MaxBufferSize = int.MaxValue;
				// Maximum reader quotas stop large or deeply nested geocode replies from being
				// rejected by the default XML limits.
				result.ReaderQuotas = global::System.Xml.XmlDictionaryReaderQuotas.Max;
				result.MaxReceivedMessageSize = int.MaxValue;
				// The binding keeps and returns cookies the service sets, so they persist across
				// calls on this client.
				result.AllowCookies = true;
				return result;
			}
			throw new global::System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
		}
		
		/// <summary>
		/// The generated default address, unless the GeocodeServiceUrl setting names another.
		/// </summary>
		private static global::System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
		{
			if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IGeocodeService))
			{
				// The setting is read each time a client is constructed, so changing it affects
				// new clients only. Because of the as-cast, a missing setting or a non-string
				// value gives null and falls back to the default address.
				return new global::System.ServiceModel.EndpointAddress(
					global::Windows.Storage.ApplicationData.Current.LocalSettings.Values["GeocodeServiceUrl"] as string
					?? "http://dev.virtualearth.net/webservices/v1/geocodeservice/GeocodeService.svc");
			}
			throw new global::System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
		}
		
		/// <summary>
		/// A member's name is copied into Endpoint.Name, so renaming a member changes that name.
		/// Adding a member also requires a matching branch in both helpers above, or the
		/// constructor throws.
		/// </summary>
		public enum EndpointConfiguration
		{
			
			BasicHttpBinding_IGeocodeService,
		}
	}
}
