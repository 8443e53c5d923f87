/*
 * Builds the result history page in code: a four-row grid with a navigation bar, filter and sort
 * pickers, a refreshable result list and a show-more button, each bound to view model properties
 * by name.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using MvvmCross.Forms.Bindings;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Helpers;
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.ResultHistory;
using Ralvolix.UI.Controls;
using Ralvolix.UI.Converters;

namespace Ralvolix.UI.Pages
{
    public partial class ResultHistoryPage : BaseContentPage<ResultHistoryViewModel>, IMvxOverridePresentationAttribute
    {
        /// <summary>
        /// Overlays are added after the list so they draw on top of it, and the dimming overlay and
        /// no-connection popup start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            // Page resources
            var resources = new ResourceDictionary();

            var allTrueConverter = new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All };
            resources.Add("AllTrueConverter", allTrueConverter);

            var utcToLocalDate = new UtcDateTimeToLocalStringConverter();
            utcToLocalDate.SetValue(UtcDateTimeToLocalStringConverter.DateTimeFormatProperty, "M");
            resources.Add("UtcToLocalDate", utcToLocalDate);

            var utcToYear = new UtcDateTimeToLocalStringConverter();
            utcToYear.SetValue(UtcDateTimeToLocalStringConverter.DateTimeFormatProperty, "yyyy");
            resources.Add("UtcToYear", utcToYear);

            resources.Add("ResultToClassification", new ResultToClassificationConverter());
            resources.Add("TextColourConverter", new ResultToTextColourConverter());
            resources.Add("BackgroundColourConverter", new ResultToBackgroundColourConverter());
            resources.Add("DividerColourConverter", new ResultToDividerColourConverter());
            resources.Add("ResultBlindedConverter", new ResultToResultBlindedConverter());
            resources.Add("CategoryConverter", new ResultToCategoryConverter());
            resources.Add("CalendarIconConverter", new ResultToCalendarIconConverter());
            resources.Add("UploadIconConverter", new ResultToUploadIconConverter());
            resources.Add("ResultSourceConverter", new ResultToSourceConverter());
            resources.Add("ResultSourceVisibilityConverter", new ResultToSouceVisibilityConverter());

            var isNotNullOrEmpty = new IsNotNullOrEmptyConverter();
            resources.Add("IsNotNullOrEmpty", isNotNullOrEmpty);

            var isLoadingConverter = new EnumToBoolConverter();
            isLoadingConverter.TrueValues.Add(ResultHistoryStatus.Loading);
            isLoadingConverter.TrueValues.Add(ResultHistoryStatus.Loading);
            resources.Add("IsLoadingConverter", isLoadingConverter);

            var moreThanOneConverter = new ListCountIsMoreThanOneConverter();
            resources.Add("MoreThanOneConverter", moreThanOneConverter);

            ResultHistoryPageRef = this;
            Resources = resources;
            NavigationPage.SetHasNavigationBar(this, false);

            // Root layout
            var rootGrid = new Grid();
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = Device.RuntimePlatform == Device.iOS ? 50 : 100 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 100 });

            // Navigation bar
            NavBar = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(5, 0),
                BackgroundColor = AppColours.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            NavBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            NavBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            NavBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            Grid.SetRow(NavBar, 0);
            Grid.SetColumn(NavBar, 0);
            Grid.SetColumnSpan(NavBar, 3);
            NavBar.SetValue(SafeAreaEffect.SafeAreaProperty, new SafeAreaTypeConverter().ConvertFromInvariantString("false,true,false,false"));

            BackButton = new ImageButton
            {
                Margin = new Thickness(0),
                Padding = new Thickness(Device.RuntimePlatform == Device.Android ? 2 : 0),
                BackgroundColor = AppColours.White,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)Application.Current.Resources["BackButtonStyle"],
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(BackButton, 0);
            BackButton.SetBinding(ImageButton.CommandProperty, new Binding("BackCommand"));
            BackButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedPatient", converter: isNotNullOrEmpty));
            NavBar.Children.Add(BackButton);

            TitleBarLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["Headline3LabelStyle"],
                TextColor = AppColours.DarkishBlue,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(TitleBarLabel, 1);
            TitleBarLabel.SetValue(La.ngProperty, "Text TitleLabelText");
            NavBar.Children.Add(TitleBarLabel);

            rootGrid.Children.Add(NavBar);

            // Filter and sort pickers
            var pickerBar = new StackLayout
            {
                Margin = new Thickness(10, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(pickerBar, 1);
            Grid.SetColumn(pickerBar, 1);

            var filterPicker = new IconPicker
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                ItemDisplayBinding = new Binding("Name"),
                VerticalOptions = LayoutOptions.Center
            };
            filterPicker.SetValue(La.ngProperty, "PlaceholderText FilterPickerPlaceholderText");
            filterPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = Device.RuntimePlatform == Device.iOS ? 90 : 85 });
            filterPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            filterPicker.SetValue(IconPicker.IconSourceProperty, ImageSource.FromFile("down_arrow"));
            filterPicker.SetValue(IconPicker.IsIconVisibleProperty, true);
            filterPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("TestTypes", converter: moreThanOneConverter));
            filterPicker.SetBinding(IconPicker.ItemsSourceProperty, new Binding("TestTypes"));
            filterPicker.SetBinding(IconPicker.SelectedItemProperty, new Binding("SelectedTestType"));
            filterPicker.SetValue(IconPicker.TextColorProperty, AppColours.DarkishBlue);
            pickerBar.Children.Add(filterPicker);

            var sortPicker = new IconPicker
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ItemDisplayBinding = new Binding("Name"),
                VerticalOptions = LayoutOptions.Center
            };
            sortPicker.SetValue(La.ngProperty, "PlaceholderText SortPickerPlaceholderText");
            sortPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            sortPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            sortPicker.SetValue(IconPicker.IconSourceProperty, ImageSource.FromFile("down_arrow"));
            sortPicker.SetValue(IconPicker.IsIconVisibleProperty, true);
            sortPicker.SetBinding(IconPicker.ItemsSourceProperty, new Binding("SortOptions"));
            sortPicker.SetBinding(IconPicker.SelectedItemProperty, new Binding("SelectedSort"));
            sortPicker.SetValue(IconPicker.TextColorProperty, AppColours.DarkishBlue);
            pickerBar.Children.Add(sortPicker);

            rootGrid.Children.Add(pickerBar);

            // Result list
            refreshView = new RefreshView
            {
                RefreshColor = AppColours.DarkishBlue
            };
            Grid.SetRow(refreshView, 2);
            Grid.SetColumn(refreshView, 1);
            refreshView.Refreshing += RefreshView_Refreshing;

            ResultView = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Vertical,
                SelectionMode = SelectionMode.Single,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            ResultView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Results"));
            ResultView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, new Binding("ResultDetailCommand"));
            ResultView.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: RelativeBindingSource.Self));

            var itemTemplateLoader = new ResultItemTemplate { root = this };
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, ResultView, refreshView, rootGrid, this };
            ResultView.ItemTemplate = itemTemplate;

            refreshView.Content = ResultView;
            rootGrid.Children.Add(refreshView);

            // Show more button
            var showMoreButton = new Button
            {
                Style = (Style)Application.Current.Resources["SecondaryButtonStyle"],
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(showMoreButton, 3);
            Grid.SetColumn(showMoreButton, 1);
            showMoreButton.SetValue(La.ngProperty, "Text ShowMoreButtonText");
            showMoreButton.SetValue(SafeAreaEffect.SafeAreaProperty, new SafeAreaTypeConverter().ConvertFromInvariantString("false,false,false,true"));
            showMoreButton.SetBinding(Button.CommandProperty, new Binding("LoadResultsCommand"));
            showMoreButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanLoadMore"));
            rootGrid.Children.Add(showMoreButton);

            // Loading overlay
            var loadingBackground = new BoxView
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.8
            };
            Grid.SetRow(loadingBackground, 0);
            Grid.SetRowSpan(loadingBackground, 4);
            Grid.SetColumn(loadingBackground, 0);
            Grid.SetColumnSpan(loadingBackground, 3);
            loadingBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding("Status", converter: isLoadingConverter));
            rootGrid.Children.Add(loadingBackground);

            var loadingLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 20,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(loadingLayout, 0);
            Grid.SetRowSpan(loadingLayout, 4);
            Grid.SetColumn(loadingLayout, 0);
            Grid.SetColumnSpan(loadingLayout, 3);
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Status", converter: isLoadingConverter));

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 2,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Color = AppColours.DarkishBlue
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("Status", converter: isLoadingConverter));
            loadingLayout.Children.Add(loadingIndicator);

            var overlayLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = AppColours.DarkishBlue,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            overlayLabel.SetValue(La.ngProperty, "Text OverlayText");
            loadingLayout.Children.Add(overlayLabel);

            rootGrid.Children.Add(loadingLayout);

            // Popup overlay
            Overlay = new ContentView
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.7
            };
            Grid.SetRowSpan(Overlay, 4);
            Grid.SetColumnSpan(Overlay, 3);
            rootGrid.Children.Add(Overlay);

            // No connection popup
            NoConnectionPopup = new StackLayout
            {
                Margin = new Thickness(30),
                Padding = new Thickness(0, 20),
                BackgroundColor = AppColours.White,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRowSpan(NoConnectionPopup, 4);
            Grid.SetColumnSpan(NoConnectionPopup, 3);
            NoConnectionPopup.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(4));

            var noConnectionTitle = new Label
            {
                Margin = new Thickness(10),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["BaseLabelStyle"],
                VerticalOptions = LayoutOptions.Start
            };
            noConnectionTitle.SetValue(La.ngProperty, "Text NoConnectionTitle");
            NoConnectionPopup.Children.Add(noConnectionTitle);

            var noConnectionMessage = new Label
            {
                Margin = new Thickness(10),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["TextRegularLabelStyle"],
                VerticalOptions = LayoutOptions.Start
            };
            noConnectionMessage.SetValue(La.ngProperty, "Text NoConnectionMessage");
            NoConnectionPopup.Children.Add(noConnectionMessage);

            var noConnectionButtons = new StackLayout
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };

            NoConnectionPopupConfirm = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["PrimaryButtonStyle"]
            };
            NoConnectionPopupConfirm.SetValue(La.ngProperty, "Text NoConnectionConfirm");
            noConnectionButtons.Children.Add(NoConnectionPopupConfirm);

            NoConnectionPopup.Children.Add(noConnectionButtons);
            rootGrid.Children.Add(NoConnectionPopup);

            Content = rootGrid;
        }
    }
}
