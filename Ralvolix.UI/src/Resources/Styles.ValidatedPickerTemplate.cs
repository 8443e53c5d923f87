/*
 * Builds the visual tree for a validated picker template: a two-column Grid holding an icon Image
 * and a Picker that spans both columns. Most properties are bound by TemplateBinding to the
 * templated control, so it supplies the icon, placeholder, items, selection and colour. The picker
 * is registered by name in a scope owned by the grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Resources
{
	public partial class Styles : ResourceDictionary
	{
		private sealed partial class ValidatedPickerTemplate
		{
			/// <summary>
			/// Each call builds a new Grid, so every control using the template gets its own tree.
			/// The extensions are created first and given their paths just before each binding is
			/// made.
			/// </summary>
			internal object LoadDataTemplate()
			{
				TemplateBindingExtension templateBindingExtension = new TemplateBindingExtension();
				TemplateBindingExtension templateBindingExtension2 = new TemplateBindingExtension();
				Image image = new Image();
				TemplateBindingExtension templateBindingExtension3 = new TemplateBindingExtension();
				TemplateBindingExtension templateBindingExtension4 = new TemplateBindingExtension();
				TemplateBindingExtension templateBindingExtension5 = new TemplateBindingExtension();
				TemplateBindingExtension templateBindingExtension6 = new TemplateBindingExtension();
				TemplateBindingExtension templateBindingExtension7 = new TemplateBindingExtension();
				Effects.PlainEntryEffect plainEntryEffect = new Effects.PlainEntryEffect();
				double generalAndroid = 17.0;
				double generalIos = 19.0;
				double smallAndroid = 14.0;
				double smallIos = 16.0;
				Extensions.DeviceSizeExtension deviceSizeExtension = new Extensions.DeviceSizeExtension();
				Picker picker = new Picker();
				Grid grid = new Grid();
				// The name scope sits on the grid, so the name "ValidatedPicker" resolves only
				// within this template instance.
				NameScope value = new NameScope();
				NameScope.SetNameScope(grid, value);
				((INameScope)value).RegisterName("ValidatedPicker", picker);
				// A StyleId that is already set is kept.
				if (picker.StyleId == null)
				{
					picker.StyleId = "ValidatedPicker";
				}
				// The text "55, 30" parses to two absolute columns, 55 and 30 units wide.
				grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("55, 30"));
				grid.SetValue(VisualElement.HeightRequestProperty, 50.0);
				// The image sits in column 1, which the picker also covers. The image is added
				// first, so the picker is drawn over it.
				image.SetValue(Grid.ColumnProperty, 1);
				image.SetValue(View.MarginProperty, new Thickness(5.0, 0.0));
				image.SetValue(Image.AspectProperty, Aspect.AspectFit);
				image.SetValue(VisualElement.HeightRequestProperty, 30.0);
				// This lets taps pass through the icon.
				image.SetValue(VisualElement.InputTransparentProperty, true);
				// Template bindings resolve against the templated parent's properties, not the
				// BindingContext.
				templateBindingExtension.Path = "IsIconVisible";
				BindingBase value2 = ((IMarkupExtension<BindingBase>)templateBindingExtension).ProvideValue(null);
				image.SetBinding(VisualElement.IsVisibleProperty, value2);
				templateBindingExtension2.Path = "IconSource";
				BindingBase value3 = ((IMarkupExtension<BindingBase>)templateBindingExtension2).ProvideValue(null);
				image.SetBinding(Image.SourceProperty, value3);
				image.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
				image.SetValue(VisualElement.WidthRequestProperty, 30.0);
				grid.Children.Add(image);
				templateBindingExtension3.Path = "PlaceholderText";
				BindingBase value4 = ((IMarkupExtension<BindingBase>)templateBindingExtension3).ProvideValue(null);
				picker.SetBinding(Picker.TitleProperty, value4);
				picker.SetValue(Grid.ColumnProperty, 0);
				picker.SetValue(Grid.ColumnSpanProperty, 2);
				picker.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
				picker.SetValue(Picker.FontFamilyProperty, "SFProSemibold");
				// ItemSource is bound two-way. SelectedItem below gives no mode, so it uses the
				// property's default.
				templateBindingExtension4.Mode = BindingMode.TwoWay;
				templateBindingExtension4.Path = "ItemSource";
				BindingBase value5 = ((IMarkupExtension<BindingBase>)templateBindingExtension4).ProvideValue(null);
				picker.SetBinding(Picker.ItemsSourceProperty, value5);
				templateBindingExtension5.Path = "SelectedItem";
				BindingBase value6 = ((IMarkupExtension<BindingBase>)templateBindingExtension5).ProvideValue(null);
				picker.SetBinding(Picker.SelectedItemProperty, value6);
				templateBindingExtension6.Path = "TextColor";
				BindingBase value7 = ((IMarkupExtension<BindingBase>)templateBindingExtension6).ProvideValue(null);
				picker.SetBinding(Picker.TextColorProperty, value7);
				// The same TextColor source drives both the item text and the title colour.
				templateBindingExtension7.Path = "TextColor";
				BindingBase value8 = ((IMarkupExtension<BindingBase>)templateBindingExtension7).ProvideValue(null);
				picker.SetBinding(Picker.TitleColorProperty, value8);
				picker.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
				picker.Effects.Add(plainEntryEffect);
				deviceSizeExtension.GeneralAndroid = generalAndroid;
				deviceSizeExtension.GeneralIos = generalIos;
				deviceSizeExtension.SmallAndroid = smallAndroid;
				deviceSizeExtension.SmallIos = smallIos;
				// The extension gets four sizes (general 17/19 and small 14/16 for Android/iOS).
				// Its result is cast straight to double, so any other type would throw here.
				object value10 = ((IMarkupExtension)deviceSizeExtension).ProvideValue(null);
				picker.FontSize = (double)value10;
				grid.Children.Add(picker);
				return grid;
			}
		}
	}
}
