/*
 * Builds, in code, the visual tree for a control template: a frame holding a stack of a
 * single-line entry above a one-unit-high underline. The entry's properties are template-bound to
 * the templated control, and the underline's colour follows the control's IsValid value through
 * two data triggers. Styles are read from this same dictionary by key, so those entries are needed
 * before it runs.
 */
using Ralvolix.Core;
using Ralvolix.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Resources
{
    public partial class Styles : ResourceDictionary
    {
        private object LoadEntryFieldTemplate()
        {
            var frame = new Frame();
            var stack = new StackLayout();
            var childEntry = new Entry();

            // The name scope is attached to the frame so "ChildEntry" can be found by name from
            // the template's root.
            var nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            ((INameScope)nameScope).RegisterName("ChildEntry", childEntry);
            // StyleId gets the registered name only when nothing has set one already.
            if (childEntry.StyleId == null)
            {
                childEntry.StyleId = "ChildEntry";
            }

            frame.Style = (Style)this["NoShadowBaseFrameStyle"];

            childEntry.SetBinding(Entry.IsPasswordProperty, new TemplateBinding("IsPassword"));
            childEntry.SetBinding(InputView.KeyboardProperty, new TemplateBinding("Keyboard"));
            childEntry.SetBinding(Entry.PlaceholderProperty, new TemplateBinding("PlaceholderText"));
            childEntry.SetBinding(Entry.PlaceholderColorProperty, new TemplateBinding("PlaceholderTextColor"));
            childEntry.SetBinding(Entry.ReturnCommandProperty, new TemplateBinding("ReturnCommand"));
            childEntry.SetBinding(Entry.ReturnTypeProperty, new TemplateBinding("ReturnType"));
            childEntry.Style = (Style)this["SingleLineEntryStyle"];
            // TwoWay lets typing in the entry flow back to the control's Text, not just the
            // control's value into the entry.
            childEntry.SetBinding(Entry.TextProperty, new TemplateBinding("Text", BindingMode.TwoWay));
            childEntry.Effects.Add(new PlainEntryEffect());
            stack.Children.Add(childEntry);

            var underline = new BoxView { HeightRequest = 1d };

            // When IsValid matches neither trigger's value, no setter applies and the underline
            // keeps its default colour.
            var invalidTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new TemplateBinding("IsValid"),
                Value = "False"
            };
            invalidTrigger.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = AppColours.InvalidEntryColor });
            underline.Triggers.Add(invalidTrigger);

            var validTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new TemplateBinding("IsValid"),
                Value = "True"
            };
            validTrigger.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = AppColours.ValidEntryColor });
            underline.Triggers.Add(validTrigger);

            stack.Children.Add(underline);
            frame.Content = stack;
            return frame;
        }
    }
}
