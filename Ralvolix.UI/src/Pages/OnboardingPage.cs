/*
 * Builds the onboarding screen in code: a non-looping carousel of the view model's pages, a dot
 * indicator, and a continue button.
 */
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Onboarding;
using Ralvolix.UI.Converters;
using MvvmCross.Forms.Bindings;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        /// <summary>
        /// The indicator is created first because it is both registered in the name scope and
        /// attached to the carousel.
        /// </summary>
        private void InitializeComponent()
        {
            var indicator = new IndicatorView
            {
                IndicatorColor = AppColours.DarkGrey10,
                Scale = 1.4,
                SelectedIndicatorColor = AppColours.DarkishBlue
            };

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("OnboardingPageRef", this);
            if (StyleId == null)
                StyleId = "OnboardingPageRef";
            nameScope.RegisterName("CarouselIndicator", indicator);
            if (indicator.StyleId == null)
                indicator.StyleId = "CarouselIndicator";
            OnboardingPageRef = this;
            CarouselIndicator = indicator;

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("FormattedStringConverter", new TranslationToFormattedStringConverter());

            var standardLargeTemplate = new DataTemplate(LoadStandardLargeTemplate);
            resources.Add("StandardLargeTemplate", standardLargeTemplate);
            var standardTemplate = new DataTemplate(LoadStandardTemplate);
            resources.Add("StandardTemplate", standardTemplate);
            var validLargeTemplate = new DataTemplate(LoadValidLargeTemplate);
            resources.Add("ValidLargeTemplate", validLargeTemplate);
            var validTemplate = new DataTemplate(LoadValidTemplate);
            resources.Add("ValidTemplate", validTemplate);
            var invalidLargeTemplate = new DataTemplate(LoadInvalidLargeTemplate);
            resources.Add("InvalidLargeTemplate", invalidLargeTemplate);
            var invalidTemplate = new DataTemplate(LoadInvalidTemplate);
            resources.Add("InvalidTemplate", invalidTemplate);

            var templateSelector = new TemplateSelector
            {
                InvalidLargeTemplate = invalidLargeTemplate,
                InvalidTemplate = invalidTemplate,
                StandardLargeTemplate = standardLargeTemplate,
                StandardTemplate = standardTemplate,
                ValidLargeTemplate = validLargeTemplate,
                ValidTemplate = validTemplate
            };
            resources.Add("TemplateSelector", templateSelector);

            NavigationPage.SetHasNavigationBar(this, false);
            Resources = resources;

            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(8, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(30) }
                },
                RowSpacing = 4
            };

            var carousel = new CarouselView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IndicatorView = indicator,
                ItemTemplate = templateSelector,
                Loop = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            carousel.SetBinding(CarouselView.CurrentItemProperty, "CurrentPage");
            carousel.SetBinding(ItemsView.ItemsSourceProperty, "InstructionPages");
            grid.Children.Add(carousel);

            var stack = new StackLayout
            {
                Spacing = 6
            };
            Grid.SetRow(stack, 1);
            stack.Children.Add(indicator);

            var continueButton = new Button();
            continueButton.SetValue(La.ngProperty, "Text Continue");
            continueButton.SetBinding(Button.CommandProperty, "ToLoginCommand");
            continueButton.SetBinding(VisualElement.IsVisibleProperty, "IsFinalPage");
            continueButton.Style = (Style)Application.Current.Resources["PlainTextButton"];
            stack.Children.Add(continueButton);

            grid.Children.Add(stack);
            Content = grid;
        }
    }
}
