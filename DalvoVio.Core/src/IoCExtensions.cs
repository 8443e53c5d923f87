/*
 * LazyConstructAndAddImplementation appends a deferred IoCConstruct factory to a per-interface
 * list held in the container as a singleton; ResolveAll reads that list and forces each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.IoC;

namespace DalvoVio.Core
{
    /// <summary>
    /// Several implementations of one interface, kept in registration order, each built through
    /// the IoC on first use.
    /// </summary>
    public static class IoCExtensions
    {
        public static void LazyConstructAndAddImplementation<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface
        {
            // Locking the provider keeps two callers from both finding no list and registering
            // separate ones, which would lose one caller's entries.
            lock (ioc)
            {
                if (!ioc.CanResolve<Implementations<TInterface>>())
                    ioc.RegisterSingleton(new Implementations<TInterface>());

                ioc.Resolve<Implementations<TInterface>>().Add(new Lazy<TInterface>(() => ioc.IoCConstruct<TType>()));
            }
        }

        public static IEnumerable<T> ResolveAll<T>(this IMvxIoCProvider ioc) where T : class
        {
            // Each Lazy caches its value, so repeated calls return the same instances; an
            // interface with no registrations gives an empty sequence.
            return ioc.CanResolve<Implementations<T>>()
                ? ioc.Resolve<Implementations<T>>().Select(x => x.Value).ToList()
                : Enumerable.Empty<T>();
        }

        private class Implementations<T> : List<Lazy<T>>
        {
        }
    }
}
