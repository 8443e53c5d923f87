// Stand-in for MvvmCross (not served): the IoC container with constructor injection, lazy
// singletons, open generic types and the CreatableTypes registration chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type tFrom, Type tTo);
        void RegisterType(Type tFrom, Func<Type, object> constructor);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        T IoCConstruct<T>() where T : class;
        T IoCConstruct<T>(IDictionary<string, object> arguments) where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, Func<Type, object>> _openGenerics = new Dictionary<Type, Func<Type, object>>();

        /// <summary>Makes a new, empty provider the one that Mvx.IoCProvider gives; it resolves itself.</summary>
        public static IMvxIoCProvider Initialize()
        {
            // MvvmCross returns the provider that already exists when Initialize is called again;
            // this stub makes a new, empty one each time and points Mvx.IoCProvider at it, so
            // registrations made on the earlier provider are no longer reached through Mvx.
            var provider = new MvxIoCProvider();
            provider.RegisterSingleton<IMvxIoCProvider>(provider);
            Mvx.IoCProvider = provider;
            return provider;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type) ||
                       (type.IsConstructedGenericType && _openGenerics.ContainsKey(type.GetGenericTypeDefinition()));
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_lock)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                {
                    if (type.IsConstructedGenericType && _openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var open))
                    {
                        resolver = () => open(type);
                    }
                    else
                    {
                        throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
                    }
                }
            }
            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = CanResolve<T>() ? Resolve<T>() : null;
            return resolved != null;
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom =>
            RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class =>
            Set(typeof(TInterface), () => constructor());

        public void RegisterType(Type tFrom, Type tTo)
        {
            if (tFrom.IsGenericTypeDefinition)
            {
                lock (_lock)
                {
                    _openGenerics[tFrom] = closed => IoCConstruct(tTo.MakeGenericType(closed.GetGenericArguments()));
                }
                return;
            }
            Set(tFrom, () => IoCConstruct(tTo));
        }

        /// <summary>
        /// The constructor runs on every resolve and is given the requested type: tFrom itself, or,
        /// when tFrom is an open generic type such as ILogger&lt;&gt;, the closed type asked for.
        /// </summary>
        public void RegisterType(Type tFrom, Func<Type, object> constructor)
        {
            if (tFrom.IsGenericTypeDefinition)
            {
                lock (_lock)
                {
                    _openGenerics[tFrom] = constructor;
                }
                return;
            }
            Set(tFrom, () => constructor(tFrom));
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class =>
            RegisterSingleton(typeof(TInterface), theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class =>
            RegisterSingleton(typeof(TInterface), () => theConstructor());

        public void RegisterSingleton(Type tInterface, object theObject) => Set(tInterface, () => theObject);

        /// <summary>The constructor runs once, on the first resolve.</summary>
        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            var lazy = new Lazy<object>(theConstructor);
            Set(tInterface, () => lazy.Value);
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public T IoCConstruct<T>(IDictionary<string, object> arguments) where T : class => (T)IoCConstruct(typeof(T), arguments);

        public object IoCConstruct(Type type) => IoCConstruct(type, null);

        /// <summary>
        /// Builds the type through the public constructor with the most parameters that can all be
        /// given: by name from the arguments, else resolved, else their default.
        /// </summary>
        private object IoCConstruct(Type type, IDictionary<string, object> arguments)
        {
            bool Named(ParameterInfo p) => arguments != null && arguments.ContainsKey(p.Name);

            // MvvmCross takes only the public constructor with the most parameters and throws if
            // any of its parameters can be neither named, resolved nor defaulted; this stub falls
            // back to constructors with fewer parameters, in descending count, and throws only
            // when none fits. Example: with constructors (IA, IB) and (IA) and only IA registered,
            // this stub builds through (IA), where MvvmCross fails.
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (parameters.All(p => Named(p) || CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    var args = parameters.Select(p => Named(p) ? arguments[p.Name] : CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue);
                    try
                    {
                        return ctor.Invoke(args.ToArray());
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            throw new MvxIoCResolveException("Failed to construct " + type.FullName + ": a constructor parameter is not registered");
        }

        private void Set(Type type, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[type] = resolver;
            }
        }
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }

        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }
    }

    public static class MvxIoCExtensions
    {
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface =>
            ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());

        /// <summary>The public, non-abstract classes of the assembly.</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly) =>
            assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters &&
                                                   t.GetConstructors().Any());

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith) =>
            types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types) =>
            types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> ExcludeInterfaces(
            this IEnumerable<ServiceTypeAndImplementationTypePair> pairs, params Type[] toExclude) =>
            pairs.Select(p => new ServiceTypeAndImplementationTypePair(p.ServiceTypes.Except(toExclude).ToList(), p.ImplementationType));

        /// <summary>One instance per class, built on the first resolve of any of its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                var lazy = new Lazy<object>(() => ioc.IoCConstruct(pair.ImplementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterSingleton(serviceType, () => lazy.Value);
            }
        }
    }
}
