// Stand-in for MvvmCross (not served): the lookup of the view (a Forms page, or an activity) for a
// view model. A view names its view model as the type argument of its base class
// (MvxContentPage<LoginViewModel>); failing that, XPage or XView goes with XViewModel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxViewsContainer
    {
        /// <summary>The view type for the view model type, or null when there is none.</summary>
        Type GetViewType(Type viewModelType);

        void Add(Type viewModelType, Type viewType);
    }

    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly object _lock = new object();
        private readonly Assembly[] _viewAssemblies;
        private readonly Dictionary<Type, Type> _added = new Dictionary<Type, Type>();
        private Dictionary<Type, Type> _byTypeArgument;
        private Dictionary<string, Type> _byName;

        public MvxViewsContainer(IEnumerable<Assembly> viewAssemblies)
        {
            _viewAssemblies = viewAssemblies.Distinct().ToArray();
        }

        public void Add(Type viewModelType, Type viewType)
        {
            lock (_lock)
                _added[viewModelType] = viewType;
        }

        public Type GetViewType(Type viewModelType)
        {
            if (viewModelType == null)
                return null;
            lock (_lock)
            {
                if (_added.TryGetValue(viewModelType, out var added))
                    return added;
                Build();
                if (_byTypeArgument.TryGetValue(viewModelType, out var view))
                    return view;
                var name = viewModelType.Name;
                if (!name.EndsWith("ViewModel", StringComparison.Ordinal))
                    return null;
                var stem = name.Substring(0, name.Length - "ViewModel".Length);
                foreach (var candidate in new[] { stem + "Page", stem + "View", stem })
                {
                    if (_byName.TryGetValue(candidate, out view))
                        return view;
                }
                return null;
            }
        }

        /// <summary>Forms pages come before other views, so that a page wins over an activity.</summary>
        private void Build()
        {
            if (_byTypeArgument != null)
                return;
            _byTypeArgument = new Dictionary<Type, Type>();
            _byName = new Dictionary<string, Type>();
            var views = _viewAssemblies.SelectMany(Types)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && !typeof(IMvxViewModel).IsAssignableFrom(t))
                .OrderBy(t => typeof(Xamarin.Forms.Page).IsAssignableFrom(t) ? 0 : 1);
            foreach (var view in views)
            {
                var viewModel = NamedViewModel(view);
                if (viewModel != null && !_byTypeArgument.ContainsKey(viewModel))
                    _byTypeArgument[viewModel] = view;
                if (typeof(Xamarin.Forms.Page).IsAssignableFrom(view) && !_byName.ContainsKey(view.Name))
                    _byName[view.Name] = view;
            }
        }

        /// <summary>The view model type that the nearest generic base class of the view takes.</summary>
        private static Type NamedViewModel(Type view)
        {
            for (var type = view.BaseType; type != null; type = type.BaseType)
            {
                if (!type.IsGenericType)
                    continue;
                var argument = type.GetGenericArguments().FirstOrDefault(a => !a.IsGenericParameter && typeof(IMvxViewModel).IsAssignableFrom(a));
                if (argument != null)
                    return argument;
            }
            return null;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
