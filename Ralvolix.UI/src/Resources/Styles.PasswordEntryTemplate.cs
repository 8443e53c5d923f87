/*
 * Builds the visual tree for a password entry and returns its root frame. The frame holds a stack
 * with a two-column grid (text entry, then an image button) and a thin underline beneath it. Most
 * entry and button properties are template bindings to the templated parent, such as IsPassword,
 * Keyboard, Placeholder and a two-way Text. Triggers bound to the parent's IsValid and
 * IsPasswordVisible swap the button image and recolour the entry text and underline. Named styles
 * are looked up as static resources against the new element chain plus the class's parentValues.
 */
using System;
using Ralvolix.Core;
using Ralvolix.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Ralvolix.UI.Resources
{
    public partial class Styles
    {
        private sealed partial class PasswordEntryTemplate
        {
            internal object LoadDataTemplate()
            {
                var mainFrame = new Frame();
                var mainStackLayout = new StackLayout();
                var entryGrid = new Grid();
                var visibilityButton = new ImageButton();
                var entry = new Entry();
                var underline = new BoxView();

                // The name scope is attached to the root frame, so "ChildEntry" resolves to the
                // inner entry from that scope; StyleId is filled in only when nothing has set it.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(mainFrame, nameScope);
                nameScope.RegisterName("ChildEntry", entry);
                if (entry.StyleId == null)
                {
                    entry.StyleId = "ChildEntry";
                }

                mainFrame.BackgroundColor = Color.Transparent;
                mainFrame.Style = (Style)ProvideStaticResource("NoShadowBaseFrameStyle", new object[] { mainFrame }, nameScope, 1433, 46);

                // "*,30" gives the entry column all remaining width and the button column a fixed
                // 30 units.
                entryGrid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,30");

                Grid.SetColumn(visibilityButton, 1);
                visibilityButton.Padding = new Thickness(3, 0);
                visibilityButton.BackgroundColor = Color.Transparent;
                visibilityButton.SetBinding(ImageButton.CommandProperty, CreateTemplateBinding("ImageTappedCommand"));
                // This image shows until a trigger applies. The four triggers cover every pairing
                // of IsValid and IsPasswordVisible: valid picks the blue images, invalid the red
                // ones, and the visible flag picks pass_visible over pass_hidden.
                visibilityButton.Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("pass_hidden_blue");
                visibilityButton.Triggers.Add(CreateVisibilityTrigger("True", "False", "pass_hidden_blue"));
                visibilityButton.Triggers.Add(CreateVisibilityTrigger("True", "True", "pass_visible_blue"));
                visibilityButton.Triggers.Add(CreateVisibilityTrigger("False", "False", "pass_hidden_red"));
                visibilityButton.Triggers.Add(CreateVisibilityTrigger("False", "True", "pass_visible_red"));
                entryGrid.Children.Add(visibilityButton);

                Grid.SetColumn(entry, 0);
                entry.SetBinding(Entry.IsPasswordProperty, CreateTemplateBinding("IsPassword"));
                entry.SetBinding(InputView.KeyboardProperty, CreateTemplateBinding("Keyboard"));
                entry.SetBinding(Entry.PlaceholderProperty, CreateTemplateBinding("PlaceholderText"));
                entry.SetBinding(Entry.PlaceholderColorProperty, CreateTemplateBinding("PlaceholderTextColor"));
                entry.SetBinding(Entry.ReturnCommandProperty, CreateTemplateBinding("ReturnCommand"));
                entry.SetBinding(Entry.ReturnTypeProperty, CreateTemplateBinding("ReturnType"));
                // The target chain runs from the entry outward to the frame, innermost first, so
                // the style lookup sees the entry and each of its enclosing layouts.
                entry.Style = (Style)ProvideStaticResource("SingleLineEntryStyle", new object[] { entry, entryGrid, mainStackLayout, mainFrame }, nameScope, 1482, 25);
                // Two-way so typed text is written back to the templated parent's Text, not only
                // read from it.
                entry.SetBinding(Entry.TextProperty, CreateTemplateBinding("Text", BindingMode.TwoWay));
                entry.Effects.Add(new PlainEntryEffect());
                // The text colour follows IsValid, with one trigger for "False" and one for
                // "True".
                entry.Triggers.Add(CreateValidityTrigger(typeof(Entry), Entry.TextColorProperty, "False", AppColours.InvalidEntryColor));
                entry.Triggers.Add(CreateValidityTrigger(typeof(Entry), Entry.TextColorProperty, "True", AppColours.ValidEntryColor));
                entryGrid.Children.Add(entry);

                mainStackLayout.Children.Add(entryGrid);

                // The underline is one unit high and takes the same IsValid colours as the entry
                // text.
                underline.HeightRequest = 1;
                underline.Triggers.Add(CreateValidityTrigger(typeof(BoxView), BoxView.ColorProperty, "False", AppColours.InvalidEntryColor));
                underline.Triggers.Add(CreateValidityTrigger(typeof(BoxView), BoxView.ColorProperty, "True", AppColours.ValidEntryColor));
                mainStackLayout.Children.Add(underline);

                mainFrame.Content = mainStackLayout;
                return mainFrame;
            }

            /// <summary>
            /// Wraps TemplateBindingExtension to create a binding to a property of the templated
            /// parent. ProvideValue is called with a null service provider. The Default mode leaves
            /// the binding direction to the bound property.
            /// </summary>
            private static BindingBase CreateTemplateBinding(string path, BindingMode mode = BindingMode.Default)
            {
                var extension = new TemplateBindingExtension
                {
                    Path = path,
                    Mode = mode
                };
                return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
            }

            /// <summary>
            /// The MultiTrigger sets the button's Source only while both conditions hold: IsValid
            /// equals isValid and IsPasswordVisible equals isPasswordVisible. The image name is
            /// converted to an ImageSource when the trigger is built.
            /// </summary>
            private static MultiTrigger CreateVisibilityTrigger(string isValid, string isPasswordVisible, string source)
            {
                var trigger = new MultiTrigger(typeof(ImageButton));
                trigger.Conditions.Add(new BindingCondition
                {
                    Binding = CreateTemplateBinding("IsValid"),
                    Value = isValid
                });
                trigger.Conditions.Add(new BindingCondition
                {
                    Binding = CreateTemplateBinding("IsPasswordVisible"),
                    Value = isPasswordVisible
                });
                trigger.Setters.Add(new Setter
                {
                    Property = ImageButton.SourceProperty,
                    Value = new ImageSourceConverter().ConvertFromInvariantString(source)
                });
                return trigger;
            }

            /// <summary>
            /// Each DataTrigger matches one IsValid value and sets the given property to the given
            /// colour. Callers add one trigger for "True" and one for "False".
            /// </summary>
            private static DataTrigger CreateValidityTrigger(Type targetType, BindableProperty property, string isValid, Color color)
            {
                var trigger = new DataTrigger(targetType)
                {
                    Binding = CreateTemplateBinding("IsValid"),
                    Value = isValid
                };
                trigger.Setters.Add(new Setter
                {
                    Property = property,
                    Value = color
                });
                return trigger;
            }

            /// <summary>
            /// Resolves a static resource for the Style property of the first target. The target
            /// array and parentValues are joined, targets first: four targets plus N parent values
            /// give an array of 4+N. The line and position go into XmlLineInfo for the lookup's
            /// location information.
            /// </summary>
            private object ProvideStaticResource(string key, object[] targets, INameScope nameScope, int line, int position)
            {
                var objectAndParents = new object[targets.Length + parentValues.Length];
                Array.Copy(targets, 0, objectAndParents, 0, targets.Length);
                Array.Copy(parentValues, 0, objectAndParents, targets.Length, parentValues.Length);

                var valueTarget = new SimpleValueTargetProvider(objectAndParents, VisualElement.StyleProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                // The same target provider serves both the value-target service and the reference
                // service, so both see the same object chain and name scope.
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                serviceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(line, position)));

                var extension = new StaticResourceExtension { Key = key };
                return ((IMarkupExtension)extension).ProvideValue(serviceProvider);
            }
        }
    }
}
