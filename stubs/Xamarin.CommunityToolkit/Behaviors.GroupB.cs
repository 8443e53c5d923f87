// Stand-in for Xamarin.CommunityToolkit (not served): the behavior that runs a command when an
// event of its view is raised. As in the toolkit, the behavior takes the binding context of the
// view it is attached to, so that its Command and CommandParameter bind to the view model.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit.Behaviors.Internals
{
    /// <summary>A behavior that follows the binding context of the view it is attached to.</summary>
    public abstract class BaseBehavior<TView> : Behavior<TView> where TView : VisualElement
    {
        protected TView View { get; private set; }

        protected override void OnAttachedTo(TView bindable)
        {
            base.OnAttachedTo(bindable);
            View = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
        }

        protected override void OnDetachingFrom(TView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            View = null;
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = View?.BindingContext;
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    using Xamarin.CommunityToolkit.Behaviors.Internals;

    /// <summary>
    /// Runs Command when the view raises the event named EventName. The command gets
    /// CommandParameter, else the event arguments converted by EventArgsConverter, else the
    /// event arguments themselves.
    /// </summary>
    public class EventToCommandBehavior : BaseBehavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), propertyChanged: OnEventNamePropertyChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsConverterProperty =
            BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private readonly MethodInfo _handlerMethod = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnTriggerHandled));
        private Delegate _handler;
        private EventInfo _eventInfo;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IValueConverter EventArgsConverter
        {
            get => (IValueConverter)GetValue(EventArgsConverterProperty);
            set => SetValue(EventArgsConverterProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            RegisterEvent();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            UnregisterEvent();
            base.OnDetachingFrom(bindable);
        }

        private static void OnEventNamePropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((EventToCommandBehavior)bindable).RegisterEvent();

        private void RegisterEvent()
        {
            UnregisterEvent();
            var eventName = EventName;
            if (View == null || string.IsNullOrWhiteSpace(eventName))
                return;

            _eventInfo = View.GetType().GetRuntimeEvent(eventName)
                         ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: Couldn't resolve the event.", nameof(EventName));
            _handler = _handlerMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(View, _handler);
        }

        private void UnregisterEvent()
        {
            if (_eventInfo != null && _handler != null && View != null)
                _eventInfo.RemoveEventHandler(View, _handler);
            _eventInfo = null;
            _handler = null;
        }

        protected virtual void OnTriggerHandled(object sender = null, object eventArgs = null)
        {
            var parameter = CommandParameter
                            ?? EventArgsConverter?.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture)
                            ?? eventArgs;
            var command = Command;
            if (command?.CanExecute(parameter) ?? false)
                command.Execute(parameter);
        }
    }

    /// <summary>The behavior whose command takes a parameter of type TType.</summary>
    public class EventToCommandBehavior<TType> : EventToCommandBehavior
    {
        protected override void OnTriggerHandled(object sender = null, object eventArgs = null)
        {
            var parameter = CommandParameter
                            ?? EventArgsConverter?.Convert(eventArgs, typeof(TType), null, CultureInfo.CurrentUICulture)
                            ?? eventArgs;
            // A parameter of another type (the event arguments) goes to the command as TType's default.
            if (!(parameter is TType))
                parameter = default(TType);
            var command = Command;
            if (command?.CanExecute(parameter) ?? false)
                command.Execute(parameter);
        }
    }
}
