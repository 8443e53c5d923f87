using System;
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.RegulatoryInfo;
using Ralvolix.UI.Converters;
using MvvmCross.Forms.Bindings;
using MvvmCross.Forms.Views;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegulatoryInfoPage : MvxContentPage<RegulatoryInfoViewModel>
    {
        /// <summary>
        /// Creates each converter once and shares it among every label passed to BindFormattedText.
        /// </summary>
        private void InitializeComponent()
        {
            var formattedStringConverter = new TranslationToFormattedStringConverter();
            var boldItalicStringConverter = new TranslationToBoldItalicConverter();

            Resources = new ResourceDictionary
            {
                { "FormattedStringConverter", formattedStringConverter },
                { "BoldItalicStringConverter", boldItalicStringConverter }
            };
            NavigationPage.SetHasNavigationBar(this, false);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Navigation bar
            NavBar = new Grid
            {
                StyleId = "NavBar",
                Margin = new Thickness(0),
                Padding = new Thickness(5, 0),
                BackgroundColor = AppColours.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(NavBar, 0);

            BackButton = new ImageButton
            {
                StyleId = "BackButton",
                Margin = new Thickness(0),
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(2) : new Thickness(0),
                BackgroundColor = AppColours.White,
                HorizontalOptions = LayoutOptions.Start,
                Style = FindStyle("BackButtonStyle"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(BackButton, 0);
            BackButton.SetValue(SafeAreaEffect.SafeAreaProperty, new SafeAreaTypeConverter().ConvertFromInvariantString("false,true,false,false"));
            BackButton.SetBinding(ImageButton.CommandProperty, "BackCommand");
            NavBar.Children.Add(BackButton);

            var titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = AppColours.DarkishBlue,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetValue(La.ngProperty, "Text Title");
            titleLabel.SetValue(SafeAreaEffect.SafeAreaProperty, new SafeAreaTypeConverter().ConvertFromInvariantString("false,true,false,false"));
            NavBar.Children.Add(titleLabel);

            rootGrid.Children.Add(NavBar);

            // Scrollable content
            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);

            var contentStack = new StackLayout { Padding = new Thickness(20) };

            CalAppTitle = new Label
            {
                StyleId = "CalAppTitle",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("RegulatoryTextRegularSpanStyle")
            };
            BindFormattedText(CalAppTitle, boldItalicStringConverter, "CalAppTitle");
            contentStack.Children.Add(CalAppTitle);

            CalAppContent = new Label
            {
                StyleId = "CalAppContent",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("RegulatoryTextRegularSpanStyle")
            };
            BindFormattedText(CalAppContent, formattedStringConverter, "CalAppContent");
            contentStack.Children.Add(CalAppContent);

            contentStack.Children.Add(CreateSeparator());

            var detailsGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 30),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 30
            };

            var manufactureDateImage = new Image { HorizontalOptions = LayoutOptions.Center, Source = "factory_white" };
            AddToGrid(detailsGrid, manufactureDateImage, 0, 0);

            var buildDateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindStyle("RegulatoryTextRegularStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            buildDateLabel.SetValue(La.ngProperty, "XXXX-XX");
            buildDateLabel.SetBinding(Label.TextProperty, "BuildDate");
            AddToGrid(detailsGrid, buildDateLabel, 0, 1);

            var manufacturerImage = new Image { HorizontalOptions = LayoutOptions.Center, Source = "factory_black" };
            AddToGrid(detailsGrid, manufacturerImage, 1, 0);

            var addressLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindStyle("RegulatoryTextRegularStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            addressLabel.SetValue(La.ngProperty, "Text Address");
            AddToGrid(detailsGrid, addressLabel, 1, 1);

            var representativeImage = new Image { HorizontalOptions = LayoutOptions.Center, Scale = 0.5, Source = "ECREP" };
            AddToGrid(detailsGrid, representativeImage, 2, 0);

            var representativeAddressLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindStyle("RegulatoryTextRegularStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            representativeAddressLabel.SetValue(La.ngProperty, "Text ECREPAddress");
            AddToGrid(detailsGrid, representativeAddressLabel, 2, 1);

            var basicUdiTitleLabel = new Label
            {
                Padding = new Thickness(0, 0, 0, 0),
                Style = FindStyle("RegulatoryTextRegularStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            basicUdiTitleLabel.SetValue(La.ngProperty, "Text BasicUDIDITitle");
            AddToGrid(detailsGrid, basicUdiTitleLabel, 3, 0);

            var basicUdiLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindStyle("RegulatoryTextRegularStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            basicUdiLabel.SetValue(La.ngProperty, "Text BasicUDIDI");
            AddToGrid(detailsGrid, basicUdiLabel, 3, 1);

            contentStack.Children.Add(detailsGrid);

            var conformityTitleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("RegulatoryTextBoldStyle")
            };
            conformityTitleLabel.SetValue(La.ngProperty, "Text ConformityTitle");
            contentStack.Children.Add(conformityTitleLabel);

            ConformityContentLabel = new Label
            {
                StyleId = "ConformityContentLabel",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("RegulatoryTextRegularSpanStyle")
            };
            BindFormattedText(ConformityContentLabel, formattedStringConverter, "ConformityContent");
            contentStack.Children.Add(ConformityContentLabel);

            var symbolsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            symbolsStack.Children.Add(CreateSymbol("CE0123"));
            symbolsStack.Children.Add(CreateSymbol("IVD"));
            symbolsStack.Children.Add(CreateSymbol("IFU"));
            contentStack.Children.Add(symbolsStack);

            USContentLabel = new Label
            {
                StyleId = "USContentLabel",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("RegulatoryTextRegularSpanStyle")
            };
            BindFormattedText(USContentLabel, formattedStringConverter, "USContent");
            contentStack.Children.Add(USContentLabel);

            contentStack.Children.Add(CreateSeparator());

            var portalStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            var portalCaptionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = "SFProMedium",
                TextColor = AppColours.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            portalCaptionLabel.SetValue(La.ngProperty, "Text Portal");
            portalStack.Children.Add(portalCaptionLabel);
            var portalRegionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = "SFProMedium",
                TextColor = AppColours.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            portalRegionLabel.SetBinding(Label.TextProperty, "PortalRegion");
            portalStack.Children.Add(portalRegionLabel);
            contentStack.Children.Add(portalStack);

            contentStack.Children.Add(CreateValueRow("Text PortalV", "PortalVersion"));
            contentStack.Children.Add(CreateValueRow("Text AppV", "AppVersion"));
            contentStack.Children.Add(CreateValueRow("Text ReaderV", "ReaderVersion"));
            contentStack.Children.Add(CreateValueRow("Text UDI", "UDIString"));

            contentStack.Children.Add(CreateSeparator());

            CopyrightLabel = new Label
            {
                StyleId = "CopyrightLabel",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("FootNoteLabelStyle"),
                VerticalTextAlignment = TextAlignment.Center
            };
            BindFormattedText(CopyrightLabel, formattedStringConverter, "Copyright");
            contentStack.Children.Add(CopyrightLabel);

            scrollView.Content = contentStack;
            rootGrid.Children.Add(scrollView);

            Content = rootGrid;
        }

        private Style FindStyle(string key)
        {
            // Page resources are checked before application resources, and a key missing from both
            // returns null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            return null;
        }

        private static void BindFormattedText(Label label, IMultiValueConverter converter, string textKey)
        {
            var multiBinding = new MultiBinding
            {
                Converter = converter,
                ConverterParameter = textKey
            };
            // ConverterParameter tells the converter which entry of TextSource to render.
            multiBinding.Bindings.Add(new Binding("TextSource"));
            // Feeding the label's own Style in as a second input passes it to the converter, and
            // any style change re-evaluates the binding.
            multiBinding.Bindings.Add(new Binding("Style", source: label));
            label.SetBinding(Label.FormattedTextProperty, multiBinding);
        }

        private static void AddToGrid(Grid grid, View view, int row, int column)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grid.Children.Add(view);
        }

        private static BoxView CreateSeparator()
        {
            // A 1-unit-high line with a 20-unit margin on every side.
            return new BoxView
            {
                Margin = new Thickness(20),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = AppColours.LightBlueGrey
            };
        }

        private static Image CreateSymbol(string source)
        {
            return new Image
            {
                Margin = new Thickness(16),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = source,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        /// <summary>
        /// Places a caption label and a view-model-bound value label side by side, centred as a
        /// pair.
        /// </summary>
        private StackLayout CreateValueRow(string captionKey, string valuePath)
        {
            var row = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var captionLabel = new Label { Style = FindStyle("RegulatoryTextRegularStyle") };
            captionLabel.SetValue(La.ngProperty, captionKey);
            row.Children.Add(captionLabel);

            var valueLabel = new Label { Style = FindStyle("RegulatoryTextRegularStyle") };
            valueLabel.SetBinding(Label.TextProperty, valuePath);
            row.Children.Add(valueLabel);

            return row;
        }
    }
}
