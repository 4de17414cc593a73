using System;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// This static class provides methods that can be used to generate <see cref="OrganizationServiceConfiguration"/>
    /// and <see cref="DiscoveryServiceConfiguration"/> objects.
    /// </summary>
    public static class ServiceConfigurationFactory
    {
        /// <summary>
        /// Creates an instance of service configuration object, given the
        /// proxy interface and service uri.
        /// </summary>
        public static IServiceConfiguration<TService> CreateConfiguration<TService>(
            Uri serviceUri,
            EventHandler<ServiceMetadataLoadedEventArgs> metadataLoaded)
        {
            // A null URI yields null rather than an exception.
            if (serviceUri != null)
            {
                // Exact type comparison. Only IDiscoveryService and IOrganizationService are
                // recognised, and any other TService falls through to null.
                if (typeof(TService) == typeof(Discovery.IDiscoveryService))
                {
                    // The as cast yields null, not an exception, if the built object does not
                    // implement the requested interface.
                    return new DiscoveryServiceConfiguration(serviceUri, metadataLoaded) as IServiceConfiguration<TService>;
                }
                else if (typeof(TService) == typeof(IOrganizationService))
                {
                    return new OrganizationServiceConfiguration(serviceUri, metadataLoaded) as IServiceConfiguration<TService>;
                }
            }

            // Callers must check for null. It covers both a missing URI and an unsupported service
            // type.
            return null;
        }

        /// <summary>
        /// Creates an instance of service management.
        /// </summary>
        public static IServiceManagement<TService> CreateManagement<TService>(
            Uri serviceUri,
            EventHandler<ServiceMetadataLoadedEventArgs> metadataLoaded)
        {
            // Same rules as CreateConfiguration. Each call builds a new instance, so configuration
            // and management from separate calls are distinct objects.
            if (serviceUri != null)
            {
                if (typeof(TService) == typeof(Discovery.IDiscoveryService))
                {
                    return new DiscoveryServiceConfiguration(serviceUri, metadataLoaded) as IServiceManagement<TService>;
                }
                else if (typeof(TService) == typeof(IOrganizationService))
                {
                    return new OrganizationServiceConfiguration(serviceUri, metadataLoaded) as IServiceManagement<TService>;
                }
            }

            return null;
        }
    } // ServiceConfigurationFactory class
} // namespace
