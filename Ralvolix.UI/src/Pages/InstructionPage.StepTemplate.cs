/*
 * Builds one instruction step's view in code: a padded vertical stack holding a localized step
 * heading, a formatted body label and an image. Every static resource, page reference and
 * device-size value goes through ProvideValue, which gives the extension the element being set,
 * its ancestors and parentValues. The step key, content key and image source bind to each item's
 * binding context. The two labels also read ViewModel.TextSource from the page named
 * InstructionsPageRef.
 */
using System;
using System.Reflection;
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Instructions;
using Ralvolix.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Ralvolix.UI.Pages
{
	public partial class InstructionPage : BaseContentPage<InstructionViewModel>
	{
		private sealed partial class StepTemplate
		{
			internal object LoadDataTemplate()
			{
				StackLayout stackLayout = new StackLayout();
				NameScope nameScope = new NameScope();
				// The name scope is attached to the root, so RegisterName and the
				// InstructionsPageRef lookups below resolve within this template instance.
				NameScope.SetNameScope(stackLayout, nameScope);
				stackLayout.Padding = new Thickness(16.0, 0.0, 16.0, 0.0);

				Label stepLabel = new Label();
				stepLabel.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "TextRegularLabelStyle" }, VisualElement.StyleProperty, nameScope, stepLabel, stackLayout);
				stepLabel.TextColor = AppColours.DarkGrey40;
				MultiBinding stepText = new MultiBinding();
				// Bindings are added in order, so the Localization converter gets the page's
				// TextSource first and StepKey second.
				stepText.Converter = (IMultiValueConverter)ProvideValue(new StaticResourceExtension { Key = "Localization" }, typeof(MultiBinding).GetRuntimeProperty("Converter"), nameScope, stepText, stepLabel, stackLayout);
				// Used as the binding Source, so TextSource comes from the page's view model
				// rather than from the item the template is bound to.
				object stepPage = ProvideValue(new ReferenceExtension { Name = "InstructionsPageRef" }, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, stepText, stepLabel, stackLayout);
				stepText.Bindings.Add(new Binding("ViewModel.TextSource", source: stepPage));
				// With no source, this resolves against the label's inherited binding context,
				// which is the current step item.
				stepText.Bindings.Add(new Binding("StepKey"));
				stepLabel.SetBinding(Label.TextProperty, stepText);
				stackLayout.Children.Add(stepLabel);

				Label contentLabel = new Label();
				((INameScope)nameScope).RegisterName("InstructionsContent", contentLabel);
				if (contentLabel.StyleId == null)
				{
					contentLabel.StyleId = "InstructionsContent";
				}
				MultiBinding contentText = new MultiBinding();
				contentText.Converter = (IMultiValueConverter)ProvideValue(new StaticResourceExtension { Key = "FormattedStringConverter" }, typeof(MultiBinding).GetRuntimeProperty("Converter"), nameScope, contentText, contentLabel, stackLayout);
				contentText.ConverterParameter = true;
				object contentPage = ProvideValue(new ReferenceExtension { Name = "InstructionsPageRef" }, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, contentText, contentLabel, stackLayout);
				contentText.Bindings.Add(new Binding("ViewModel.TextSource", source: contentPage));
				// The label's own Style is the second converter input, so the formatted text is
				// converted again once the style is set further down.
				contentText.Bindings.Add(new Binding("Style", source: contentLabel));
				contentText.Bindings.Add(new Binding("ContentKey"));
				contentLabel.SetBinding(Label.FormattedTextProperty, contentText);
				// Both candidate styles are resolved first; the extension itself is then evaluated
				// against StyleProperty to give the label's style.
				DeviceSizeExtension instructionLabelTextStyleExtension = new DeviceSizeExtension();
				instructionLabelTextStyleExtension.Small = ProvideValue(new StaticResourceExtension { Key = "SmallTextRegularLabelStyle" }, typeof(DeviceSizeExtension).GetRuntimeProperty("Small"), nameScope, instructionLabelTextStyleExtension, contentLabel, stackLayout);
				instructionLabelTextStyleExtension.General = ProvideValue(new StaticResourceExtension { Key = "TextRegularLabelStyle" }, typeof(DeviceSizeExtension).GetRuntimeProperty("General"), nameScope, instructionLabelTextStyleExtension, contentLabel, stackLayout);
				contentLabel.Style = (Style)ProvideValue(instructionLabelTextStyleExtension, VisualElement.StyleProperty, nameScope, contentLabel, stackLayout);
				stackLayout.Children.Add(contentLabel);

				Image image = new Image();
				image.Margin = new Thickness(10.0);
				image.Aspect = Aspect.AspectFit;
				image.HorizontalOptions = LayoutOptions.CenterAndExpand;
				image.SetBinding(Image.SourceProperty, new Binding("ImageSource"));
				image.VerticalOptions = LayoutOptions.Center;
				// Height candidates are 350 for general Android, 300 for general iOS and 250 for
				// small devices on either platform; the cast below expects one of these boxed
				// doubles.
				DeviceSizeExtension heightExtension = new DeviceSizeExtension();
				heightExtension.GeneralAndroid = 350.0;
				heightExtension.GeneralIos = 300.0;
				heightExtension.SmallAndroid = 250.0;
				heightExtension.SmallIos = 250.0;
				image.HeightRequest = (double)ProvideValue(heightExtension, VisualElement.HeightRequestProperty, nameScope, image, stackLayout);
				stackLayout.Children.Add(image);
				return stackLayout;
			}

			/// <summary>
			/// Targets come first and parentValues follow. For example, three targets and two
			/// parent values give five entries, ordered from the element being set outward. One
			/// provider serves as both IProvideValueTarget and IReferenceProvider, so
			/// ReferenceExtension can search these for names.
			/// </summary>
			private object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, params object[] targets)
			{
				object[] values = new object[targets.Length + parentValues.Length];
				Array.Copy(targets, values, targets.Length);
				Array.Copy(parentValues, 0, values, targets.Length, parentValues.Length);
				SimpleValueTargetProvider valueTargetProvider = new SimpleValueTargetProvider(values, targetProperty, nameScope);
				XamlServiceProvider serviceProvider = new XamlServiceProvider();
				serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
				serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
				return extension.ProvideValue(serviceProvider);
			}
		}
	}
}
