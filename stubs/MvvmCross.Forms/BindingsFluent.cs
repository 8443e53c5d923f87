// Stand-in for MvvmCross's binding (not served): the fluent binding set of a page. Each binding
// copies a view-model property into a page property when applied, again whenever the view model
// raises a change of it, and when the page gets another binding context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace MvvmCross.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : BindableObject
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : BindableObject
    {
        private readonly TOwningTarget _owner;
        private readonly List<IMvxFluentBinding> _bindings = new List<IMvxFluentBinding>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var binding = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _bindings.Add(binding);
            return binding;
        }

        public void Apply()
        {
            foreach (var binding in _bindings)
                binding.SetSource(_owner.BindingContext);

            _owner.BindingContextChanged += (_, _) =>
            {
                foreach (var binding in _bindings)
                    binding.SetSource(_owner.BindingContext);
            };
        }
    }

    internal interface IMvxFluentBinding
    {
        void SetSource(object source);
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxFluentBinding where TTarget : class
    {
        private readonly TTarget _target;
        private PropertyInfo _targetProperty;
        private string _sourcePropertyName;
        private Func<TSource, object> _sourceValue;
        private INotifyPropertyChanged _source;

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            _targetProperty = (PropertyInfo)MemberOf(targetProperty.Body).Member;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            // A change of the first property on the path updates the target.
            var member = MemberOf(sourceProperty.Body);
            // Only the first property name on the path is watched in this stub, so a change
            // further down a path such as A.B does not update the target, unlike MvvmCross, which
            // follows each step of the path.
            while (member.Expression is MemberExpression parent)
                member = parent;
            _sourcePropertyName = member.Member.Name;
            _sourceValue = sourceProperty.Compile();
            return this;
        }

        /// <summary>
        /// Values flow only from the view model to the target in this stub, while MvvmCross
        /// bindings can also copy target changes back to the view model.
        /// </summary>
        void IMvxFluentBinding.SetSource(object source)
        {
            if (_source != null)
                _source.PropertyChanged -= OnSourcePropertyChanged;

            _source = source as INotifyPropertyChanged;
            if (_source != null)
                _source.PropertyChanged += OnSourcePropertyChanged;

            if (source is TSource typed)
                _targetProperty.SetValue(_target, _sourceValue(typed));
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _sourcePropertyName)
                _targetProperty.SetValue(_target, _sourceValue((TSource)sender));
        }

        private static MemberExpression MemberOf(Expression body)
        {
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return body as MemberExpression ?? throw new ArgumentException($"{body} is not a property path");
        }
    }
}
