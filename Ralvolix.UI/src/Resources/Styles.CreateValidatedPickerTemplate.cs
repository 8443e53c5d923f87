/*
 * Builds in code the visual tree for a picker control template: a 50-unit-high Grid in which a
 * Picker spans both columns and an icon shares the second column with it. Every displayed value is
 * bound through RelativeBindingSource.TemplatedParent, so the bindings resolve only when the
 * returned grid is used as a template's content. A name scope on the grid registers the picker as
 * "ValidatedPicker". The font size comes from running DeviceSizeExtension against a hand-built
 * service provider.
 */
using Ralvolix.UI.Effects;
using Ralvolix.UI.Extensions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Ralvolix.UI.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        internal static View CreateValidatedPickerTemplate()
        {
            var grid = new Grid();
            // The scope is attached to the returned root grid, so lookups by name from the
            // template find the picker registered below.
            var nameScope = new NameScope();
            NameScope.SetNameScope(grid, nameScope);

            var icon = new Image();
            var picker = new Picker();
            ((INameScope)nameScope).RegisterName("ValidatedPicker", picker);
            if (picker.StyleId == null)
            {
                picker.StyleId = "ValidatedPicker";
            }

            // Only Android and iOS get explicit widths. On any other platform the grid keeps its
            // default columns.
            if (Device.RuntimePlatform == Device.Android)
            {
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(85) },
                    new ColumnDefinition { Width = new GridLength(30) }
                };
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(90) },
                    new ColumnDefinition { Width = new GridLength(30) }
                };
            }
            grid.HeightRequest = 50d;

            Grid.SetColumn(icon, 1);
            icon.Margin = new Thickness(5d, 0d);
            icon.Aspect = Aspect.AspectFit;
            icon.HeightRequest = 30d;
            // Keeps the icon from taking touches meant for the picker that shares its cell.
            icon.InputTransparent = true;
            icon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsIconVisible", source: RelativeBindingSource.TemplatedParent));
            icon.SetBinding(Image.SourceProperty, new Binding("IconSource", source: RelativeBindingSource.TemplatedParent));
            icon.VerticalOptions = LayoutOptions.CenterAndExpand;
            icon.WidthRequest = 30d;
            grid.Children.Add(icon);

            picker.SetBinding(Picker.TitleProperty, new Binding("PlaceholderText", source: RelativeBindingSource.TemplatedParent));
            Grid.SetColumn(picker, 0);
            // Spanning both columns makes the picker as wide as the whole grid, for example 85 +
            // 30 = 115 units on Android.
            Grid.SetColumnSpan(picker, 2);
            // The icon is added first, so it sits beneath the picker. A transparent background
            // keeps it visible.
            picker.BackgroundColor = Color.Transparent;
            picker.FontFamily = "SFProSemibold";
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding("ItemSource", BindingMode.OneWay, source: RelativeBindingSource.TemplatedParent));
            picker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedIndex", source: RelativeBindingSource.TemplatedParent));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedItem", source: RelativeBindingSource.TemplatedParent));
            picker.SetBinding(Picker.TextColorProperty, new Binding("TextColor", source: RelativeBindingSource.TemplatedParent));
            // The title shows the same color as the selected text.
            picker.SetBinding(Picker.TitleColorProperty, new Binding("TextColor", source: RelativeBindingSource.TemplatedParent));
            picker.VerticalOptions = LayoutOptions.CenterAndExpand;
            picker.Effects.Add(new PlainEntryEffect());

            var fontSize = new DeviceSizeExtension
            {
                GeneralAndroid = 17d,
                GeneralIos = 19d,
                SmallAndroid = 14d,
                SmallIos = 16d
            };
            var serviceProvider = new XamlServiceProvider();
            // The extension needs a provide-value target. The picker is given as the target
            // object, with the grid as its parent and FontSizeProperty as the target property.
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { picker, grid }, Picker.FontSizeProperty, nameScope));
            picker.FontSize = (double)((IMarkupExtension)fontSize).ProvideValue(serviceProvider);
            grid.Children.Add(picker);

            return grid;
        }
    }
}
