/*
 * Builds a DataTemplate for a popup's control template: a title label and a message label above a
 * horizontal row holding a cancel button and a confirm button. The texts and commands come through
 * TemplateBindings from the templated parent. Button styles are looked up by key, first in this
 * dictionary and then in the application's resources. Each time the template is inflated it
 * creates new controls and registers them in a new NameScope on the root layout.
 */
using Ralvolix.Core;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralvolix.UI.Resources
{
    public partial class Styles : ResourceDictionary
    {
        private DataTemplate popupTemplate;
        public DataTemplate PopupTemplate
        {
            // The template is created on the first get and cached in the field. The factory lambda
            // runs again each time the template is inflated, so every popup gets its own set of
            // controls.
            get => popupTemplate ?? (popupTemplate = new DataTemplate(() =>
            {
                var popupTitleLabel = new Label()
                {
                    StyleId = "PopupTitleLabel",
                    FontFamily = "SFProRegular",
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = AppColours.DarkishBlue,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // A TemplateBinding resolves against the templated parent, so that parent must
                // expose a bindable property with this exact name for the title to show.
                popupTitleLabel.SetBinding(Label.TextProperty, new TemplateBinding("PopupTitleLabelText"));

                var popupMessageLabel = new Label()
                {
                    StyleId = "PopupMessageLabel",
                    FontFamily = "SFProRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = AppColours.PrimaryTextColor,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                popupMessageLabel.SetBinding(Label.TextProperty, new TemplateBinding("PopupMessageLabelText"));

                var popupCancelButton = new Button()
                {
                    StyleId = "PopupCancelButton",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("SecondaryButtonStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                popupCancelButton.SetBinding(Button.CommandProperty, new TemplateBinding("CancelButtonCommand"));
                // The cancel button binds its visibility to its own Text. When
                // PopupCancelButtonText is null or empty, the button is hidden and only the
                // confirm button shows.
                popupCancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding()
                {
                    Source = popupCancelButton,
                    Path = "Text",
                    Converter = new IsNotNullOrEmptyConverter()
                });
                popupCancelButton.SetBinding(Button.TextProperty, new TemplateBinding("PopupCancelButtonText"));

                var popupConfirmButton = new Button()
                {
                    StyleId = "PopupConfirmButton",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("PrimaryButtonStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                popupConfirmButton.SetBinding(Button.CommandProperty, new TemplateBinding("ConfirmButtonCommand"));
                popupConfirmButton.SetBinding(Button.TextProperty, new TemplateBinding("PopupConfirmButtonText"));

                var layout = new StackLayout()
                {
                    BackgroundColor = Color.Transparent,
                    Spacing = 20,
                    Children =
                    {
                        popupTitleLabel,
                        popupMessageLabel,
                        new StackLayout()
                        {
                            Margin = new Thickness(20, 0),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 20,
                            Children =
                            {
                                popupCancelButton,
                                popupConfirmButton
                            }
                        }
                    }
                };

                // The scope is attached to the root layout, and each control is registered under
                // the same string as its StyleId. Name lookups within this inflated instance then
                // resolve to these controls.
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                ((INameScope)nameScope).RegisterName("PopupTitleLabel", popupTitleLabel);
                ((INameScope)nameScope).RegisterName("PopupMessageLabel", popupMessageLabel);
                ((INameScope)nameScope).RegisterName("PopupCancelButton", popupCancelButton);
                ((INameScope)nameScope).RegisterName("PopupConfirmButton", popupConfirmButton);

                return layout;
            }));
        }

        /// <summary>
        /// Returns the first value found under the key, cast with as. If the key exists locally but
        /// holds a non-Style value, the method returns null without checking the application
        /// resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (TryGetValue(key, out var value))
                return value as Style;
            // The application dictionary is consulted only when Application.Current exists;
            // otherwise the method returns null.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
