using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using MvvmCross;

namespace Ralvolix.Core.Extensions
{
    /// <summary>
    /// Hands the registrations of a service collection on to the Mvx container.
    /// </summary>
    public static class ServiceCollectionMvxExtensions
    {
        /// <summary>
        /// Builds the collection's provider and registers every service type in Mvx as a call to
        /// that provider, so the provider's lifetimes hold: a singleton resolves to its one
        /// instance, a transient to a new one on each resolve. An open generic type such as
        /// ILogger&lt;&gt; or IOptions&lt;&gt; covers all its closed types. A type listed more than
        /// once resolves to its last registration, as in the provider. Keyed registrations are
        /// left out, since they are only reachable by key. Anything added to the collection later
        /// is not seen.
        /// </summary>
        public static void MapServiceCollectionToMvx(this IServiceCollection services)
        {
            var provider = services.BuildServiceProvider();
            var iocProvider = Mvx.IoCProvider;

            var serviceTypes = services
                .Where(descriptor => !descriptor.IsKeyedService)
                .Select(descriptor => descriptor.ServiceType)
                .Distinct();

            foreach (var serviceType in serviceTypes)
            {
                iocProvider.RegisterType(serviceType, requestedType => provider.GetService(requestedType));
            }
        }
    }
}
