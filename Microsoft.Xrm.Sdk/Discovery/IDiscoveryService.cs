using System.ServiceModel;

namespace Microsoft.Xrm.Sdk.Discovery
{
    /// <summary>
    /// The discovery service; the library configures sign-in for it and calls none of its operations.
    /// </summary>
    [ServiceContract(Name = "IDiscoveryService", Namespace = XrmNamespaces.Services)]
    public interface IDiscoveryService
    {
    }
}
