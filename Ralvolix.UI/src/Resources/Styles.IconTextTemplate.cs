/*
 * Builds in code the visual tree of an icon-and-text control template: a grid holding an image and
 * a label, whose source, text and colour, plus the grid's touch command, bind to properties of the
 * templated control.
 */
using Ralvolix.UI.Extensions;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Resources
{
	public partial class Styles : ResourceDictionary
	{
		/// <summary>
		/// Uses the templated parent as source, so each path names a property of the control using
		/// the template, not of its binding context.
		/// </summary>
		private static Binding TemplateBinding(string path)
		{
			return new Binding(path, source: RelativeBindingSource.TemplatedParent);
		}

		private Grid CreateIconTextTemplateContent()
		{
			var grid = new Grid();
			NameScope.SetNameScope(grid, new Xamarin.Forms.Internals.NameScope());
			grid.SetBinding(TouchEffect.CommandProperty, TemplateBinding("TappedCommand"));
			grid.SetBinding(TouchEffect.CommandParameterProperty, TemplateBinding("TappedCommandParameter"));
			grid.BackgroundColor = Color.Transparent;
			// Fixed 10-unit margins either side, with the rest split 1:4 between icon and text;
			// 250 spare units give the image 50 and the label 200.
			grid.ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(10) },
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(10) },
			};
			grid.HorizontalOptions = LayoutOptions.Center;

			var image = new Image();
			Grid.SetColumn(image, 1);
			image.BackgroundColor = Color.Transparent;
			image.HorizontalOptions = LayoutOptions.Start;
			image.SetBinding(Image.SourceProperty, TemplateBinding("IconSource"));
			image.Style = (Style)this["BaseIconImageStyle"];
			image.VerticalOptions = LayoutOptions.Center;
			grid.Children.Add(image);

			var label = new Label();
			Grid.SetColumn(label, 2);
			label.CharacterSpacing = 0.28;
			label.FontFamily = "SFProRegular";
			label.HorizontalTextAlignment = TextAlignment.Center;
			label.SetBinding(Label.TextProperty, TemplateBinding("Text"));
			label.SetBinding(Label.TextColorProperty, TemplateBinding("TextColor"));
			label.VerticalOptions = LayoutOptions.Center;
			var fontSize = new DeviceSizeExtension
			{
				GeneralAndroid = 12d,
				GeneralIos = 14d,
				SmallAndroid = 8d,
				SmallIos = 10d,
			};
			// Calls ProvideValue with a null service provider, so the size is chosen once here.
			label.FontSize = (double)((IMarkupExtension)fontSize).ProvideValue(null);
			grid.Children.Add(label);

			return grid;
		}
	}
}
