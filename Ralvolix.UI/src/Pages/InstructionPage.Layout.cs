/*
 * Builds the instruction page in code: a header, a step indicator, a carousel of pages, next and
 * skip buttons, and a hidden overlay and abort popup registered by name.
 */
using System;
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Instructions;
using Ralvolix.UI.Controls;
using Ralvolix.UI.Converters;
using Ralvolix.UI.Extensions;
using Microsoft.Extensions.Logging;
using MvvmCross.Forms.Bindings;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
	public partial class InstructionPage : BaseContentPage<InstructionViewModel>
	{
		private object GetResource(string key)
		{
			// Keys in the page's own resources win. Otherwise the application dictionary's indexer
			// throws if the key is missing there too.
			return Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
		}

		private void InitializeComponent()
		{
			var invertedBoolConverter = new InvertedBoolConverter();
			var allTrueConverter = new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All };
			var localization = new LocalizationConverter();
			var formattedStringConverter = new TranslationToFormattedStringConverter();

			Resources = new ResourceDictionary
			{
				{ "InvertedBoolConverter", invertedBoolConverter },
				{ "AllTrueConverter", allTrueConverter },
				{ "Localization", localization },
				{ "FormattedStringConverter", formattedStringConverter }
			};

			NavigationPage.SetHasNavigationBar(this, false);

			double platformHeight = Device.RuntimePlatform == Device.Android ? 50d
				: Device.RuntimePlatform == Device.iOS ? 100d
				: -1d;

			var rootGrid = new Grid
			{
				RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,Auto")
			};
			rootGrid.SetValue(SafeAreaEffect.SafeAreaProperty, new SafeAreaTypeConverter().ConvertFromInvariantString("false,true,false,false"));

			// Header
			var headerGrid = new Grid
			{
				ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,2*,*"),
				HeightRequest = 50d,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(headerGrid, 0);

			var backButton = new ImageButton
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)GetResource("BackButtonStyle")
			};
			Grid.SetColumn(backButton, 0);
			backButton.SetBinding(ImageButton.CommandProperty, new Binding("PreviousCommand"));
			backButton.SetBinding(IsVisibleProperty, new Binding("IsFirstPage", converter: invertedBoolConverter));
			headerGrid.Children.Add(backButton);

			var titleLabel = new Label
			{
				FontSize = 17,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = AppColours.DarkishBlue,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(titleLabel, 1);
			titleLabel.SetBinding(Label.TextProperty, new MultiBinding
			{
				Converter = localization,
				Bindings =
				{
					new Binding("TextSource"),
					new Binding("Config.TitleKey")
				}
			});
			headerGrid.Children.Add(titleLabel);

			var closeButton = new ImageButton
			{
				HorizontalOptions = LayoutOptions.End,
				Style = (Style)GetResource("CloseButtonStyle")
			};
			Grid.SetColumn(closeButton, 2);
			closeButton.SetBinding(ImageButton.CommandProperty, new Binding("AbortCommand"));
			closeButton.SetBinding(IsVisibleProperty, new Binding("Parameter.LastItem", converter: invertedBoolConverter));
			headerGrid.Children.Add(closeButton);

			rootGrid.Children.Add(headerGrid);

			// Body
			var bodyLayout = new StackLayout { Spacing = 5d };
			Grid.SetRow(bodyLayout, 1);

			var flowIndicator = new FlowIndicator
			{
				Margin = new Thickness(10d, 0d),
				VerticalOptions = LayoutOptions.Center
			};
			flowIndicator.SetBinding(FlowIndicator.CurrentPageProperty, new Binding("CurrentFlowIndex"));
			flowIndicator.SetBinding(FlowIndicator.TotalPagesProperty, new Binding("TotalSteps"));
			var indicatorSize = new DeviceSizeExtension
			{
				GeneralAndroid = 12,
				GeneralIos = 12,
				SmallAndroid = 8,
				SmallIos = 8
			};
			flowIndicator.IndicatorSize = (int)indicatorSize.ProvideValue(null);
			bodyLayout.Children.Add(flowIndicator);

			var carousel = new CarouselView
			{
				IsSwipeEnabled = Device.RuntimePlatform == Device.Android,
				Loop = false,
				VerticalOptions = LayoutOptions.Center
			};
			carousel.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Config.Pages"));
			carousel.SetBinding(CarouselView.PositionProperty, new Binding("CurrentIndex"));

			var nextSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			nextSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding("NextCommand"));
			carousel.GestureRecognizers.Add(nextSwipe);

			var previousSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			previousSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding("PreviousCommand"));
			carousel.GestureRecognizers.Add(previousSwipe);

			carousel.ItemTemplate = new DataTemplate(LoadInstructionTemplate);
			bodyLayout.Children.Add(carousel);

			var nextButton = new Button
			{
				Style = (Style)GetResource("PrimaryButtonStyle"),
				WidthRequest = 120d
			};
			nextButton.SetBinding(Button.CommandProperty, new Binding("NextCommand"));
			nextButton.SetBinding(IsEnabledProperty, new MultiBinding
			{
				Converter = allTrueConverter,
				Bindings =
				{
					new Binding("ButtonIsLocked", converter: invertedBoolConverter)
				}
			});
			nextButton.SetBinding(Button.TextProperty, new MultiBinding
			{
				Converter = localization,
				Bindings =
				{
					new Binding("TextSource"),
					new Binding("Config.NextButtonKey")
				}
			});
			bodyLayout.Children.Add(nextButton);

			var skipButton = new Button
			{
				HeightRequest = platformHeight,
				Style = (Style)GetResource("PlainTextButton")
			};
			skipButton.SetBinding(Button.CommandProperty, new Binding("SkipCommand"));
			skipButton.SetBinding(IsVisibleProperty, new Binding("Parameter.PrecedesDetail", converter: invertedBoolConverter));
			skipButton.SetBinding(IsEnabledProperty, new MultiBinding
			{
				Converter = allTrueConverter,
				Bindings =
				{
					new Binding("IsLastPage", converter: invertedBoolConverter),
					new Binding("ButtonIsLocked", converter: invertedBoolConverter)
				}
			});
			skipButton.SetBinding(Button.TextProperty, new MultiBinding
			{
				Converter = localization,
				Bindings =
				{
					new Binding("TextSource"),
					new Binding("Config.SkipButtonKey")
				}
			});
			bodyLayout.Children.Add(skipButton);

			var spacer = new BoxView
			{
				BackgroundColor = Color.Transparent,
				HeightRequest = platformHeight
			};
			spacer.SetBinding(IsVisibleProperty, new Binding("Parameter.PrecedesDetail"));
			bodyLayout.Children.Add(spacer);

			rootGrid.Children.Add(bodyLayout);

			// Overlay
			var overlay = new ContentView
			{
				BackgroundColor = Color.Black,
				IsVisible = false,
				Opacity = 0.7
			};
			Grid.SetRow(overlay, 0);
			Grid.SetRowSpan(overlay, 2);
			rootGrid.Children.Add(overlay);

			// Abort popup
			var abortPopup = new StackLayout
			{
				Margin = new Thickness(30d),
				Padding = new Thickness(0d, 20d),
				BackgroundColor = AppColours.White,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false,
				Orientation = StackOrientation.Vertical,
				Spacing = 10d,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(abortPopup, 0);
			Grid.SetRowSpan(abortPopup, 2);
			abortPopup.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(4));

			var abortTitle = new Label
			{
				Margin = new Thickness(10d),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)GetResource("BaseLabelStyle"),
				VerticalOptions = LayoutOptions.Start
			};
			abortTitle.SetValue(La.ngProperty, "Text AbortTitle");
			abortPopup.Children.Add(abortTitle);

			var abortMessage = new Label
			{
				Margin = new Thickness(10d),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)GetResource("TextRegularLabelStyle"),
				VerticalOptions = LayoutOptions.Start
			};
			abortMessage.SetValue(La.ngProperty, "Text AbortMessage");
			abortPopup.Children.Add(abortMessage);

			var abortButtons = new StackLayout
			{
				Margin = new Thickness(10d),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Start
			};

			var abortCancel = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = (Style)GetResource("SecondaryButtonStyle")
			};
			abortCancel.SetValue(La.ngProperty, "Text AbortCancel");
			abortButtons.Children.Add(abortCancel);

			var abortConfirm = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = (Style)GetResource("PrimaryButtonStyle")
			};
			abortConfirm.SetValue(La.ngProperty, "Text AbortConfirm");
			abortButtons.Children.Add(abortConfirm);

			abortPopup.Children.Add(abortButtons);
			rootGrid.Children.Add(abortPopup);

			var nameScope = new NameScope();
			NameScope.SetNameScope(this, nameScope);
			((INameScope)nameScope).RegisterName("InstructionsPageRef", this);
			((INameScope)nameScope).RegisterName("Overlay", overlay);
			((INameScope)nameScope).RegisterName("AbortPopup", abortPopup);
			((INameScope)nameScope).RegisterName("AbortPopupCancel", abortCancel);
			((INameScope)nameScope).RegisterName("AbortPopupConfirm", abortConfirm);

			InstructionsPageRef = this;
			Overlay = overlay;
			AbortPopup = abortPopup;
			AbortPopupCancel = abortCancel;
			AbortPopupConfirm = abortConfirm;

			Content = rootGrid;
		}
	}
}
