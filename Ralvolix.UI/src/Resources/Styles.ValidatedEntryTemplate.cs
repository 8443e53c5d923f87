/*
 * Builds, in code, the visual tree for a validated single-line entry template: a frame wrapping a
 * stack of a two-column grid (entry plus icon) and a thin underline. The entry's input properties
 * are template-bound to the templated parent. Triggers made by CreateValidityTrigger watch the
 * parent's IsValid and swap the icon image and the text and underline colours. The styles
 * NoShadowBaseFrameStyle and SingleLineEntryStyle are read from this dictionary's indexer, so both
 * keys must already be in it when the method runs.
 */
namespace Ralvolix.UI.Resources {
    using System;
    using Ralvolix.Core;
    using Ralvolix.UI.Controls;
    using Ralvolix.UI.Effects;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    public partial class Styles : Xamarin.Forms.ResourceDictionary {
        
        /// <summary>
        /// Builds the content of the single-line entry template: a frame holding an entry
        /// with a validity icon and an underline that follow the templated parent's IsValid.
        /// </summary>
        private View LoadValidatedEntryTemplate() {
            var childEntry = new Entry { StyleId = "ChildEntry" };

            var frame = new Frame {
                BackgroundColor = Color.Transparent,
                Style = (Style)this["NoShadowBaseFrameStyle"]
            };
            // The name scope on the frame lets the entry be looked up by the name ChildEntry
            // within this template's tree.
            var nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            ((INameScope)nameScope).RegisterName("ChildEntry", childEntry);

            // The "*,30" definition gives column 0 all leftover width for the entry and column 1 a
            // fixed 30 units for the icon.
            var grid = new Grid {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,30")
            };

            var icon = new Image { Source = ImageSource.FromFile("person_outline") };
            Grid.SetColumn(icon, 1);
            // While IsValid matches neither value, no setter applies and the icon keeps its
            // initial source.
            icon.Triggers.Add(CreateValidityTrigger(typeof(Image), "True", Image.SourceProperty, ImageSource.FromFile("person_outline")));
            icon.Triggers.Add(CreateValidityTrigger(typeof(Image), "False", Image.SourceProperty, ImageSource.FromFile("person_outline_error")));
            grid.Children.Add(icon);

            Grid.SetColumn(childEntry, 0);
            childEntry.SetBinding(Entry.IsPasswordProperty, new TemplateBinding("IsPassword"));
            childEntry.SetBinding(InputView.KeyboardProperty, new TemplateBinding("Keyboard"));
            childEntry.SetBinding(Entry.PlaceholderProperty, new TemplateBinding("PlaceholderText"));
            childEntry.SetBinding(Entry.PlaceholderColorProperty, new TemplateBinding("PlaceholderTextColor"));
            childEntry.SetBinding(Entry.ReturnCommandProperty, new TemplateBinding("ReturnCommand"));
            childEntry.SetBinding(Entry.ReturnTypeProperty, new TemplateBinding("ReturnType"));
            childEntry.Style = (Style)this["SingleLineEntryStyle"];
            // The two-way binding writes typed text back to the parent's Text as well as showing
            // it.
            childEntry.SetBinding(Entry.TextProperty, new TemplateBinding("Text", BindingMode.TwoWay));
            childEntry.Effects.Add(new PlainEntryEffect());
            childEntry.Triggers.Add(CreateValidityTrigger(typeof(Entry), "False", Entry.TextColorProperty, AppColours.InvalidEntryColor));
            childEntry.Triggers.Add(CreateValidityTrigger(typeof(Entry), "True", Entry.TextColorProperty, AppColours.ValidEntryColor));
            grid.Children.Add(childEntry);

            // With no colour set here, the underline shows the BoxView default until one of its
            // triggers matches.
            var underline = new BoxView { HeightRequest = 1d };
            underline.Triggers.Add(CreateValidityTrigger(typeof(BoxView), "False", BoxView.ColorProperty, AppColours.InvalidEntryColor));
            underline.Triggers.Add(CreateValidityTrigger(typeof(BoxView), "True", BoxView.ColorProperty, AppColours.ValidEntryColor));

            var stack = new StackLayout();
            stack.Children.Add(grid);
            stack.Children.Add(underline);

            frame.Content = stack;
            return frame;
        }

        /// <summary>
        /// The returned trigger sets property to value only while the templated parent's IsValid
        /// equals isValid, so it only works inside a control template.
        /// </summary>
        private static DataTrigger CreateValidityTrigger(Type targetType, string isValid, BindableProperty property, object value) {
            var trigger = new DataTrigger(targetType) {
                Binding = new TemplateBinding("IsValid"),
                Value = isValid
            };
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }
    }
}
