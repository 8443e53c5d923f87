// Stand-in for MvvmCross (not served): the IoC container with constructor injection, lazy
// singletons, open generic types and the CreatableTypes registration chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;

namespace MvvmCross.Exceptions
{
    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message)
        {
        }
    }
}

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
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, Type> _openGenerics = new Dictionary<Type, Type>();

        /// <summary>Makes a new, empty provider the one that Mvx.IoCProvider gives; it resolves itself.</summary>
        public static IMvxIoCProvider Initialize()
        {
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
                        var closed = open.MakeGenericType(type.GetGenericArguments());
                        resolver = () => IoCConstruct(closed);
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
                    _openGenerics[tFrom] = tTo;
                }
                return;
            }
            Set(tFrom, () => IoCConstruct(tTo));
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

        /// <summary>
        /// Builds the type through the public constructor with the most parameters that can all be
        /// resolved (or have defaults).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue);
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
