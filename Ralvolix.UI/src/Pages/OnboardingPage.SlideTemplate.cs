/*
 * Builds the visual template for each onboarding slide: a two-row grid with an image on top and
 * the slide's text below. The image and text are bound to properties of each slide item, while the
 * teal device-model span is bound to the page's OnboardingViewModel found up the visual tree.
 */
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Onboarding;
using MvvmCross.Forms.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        /// <summary>
        /// The factory lambda runs each time a slide is created, so every slide gets its own grid,
        /// image and labels.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The 6* and 3* rows split the height left after the bottom margin and row spacing
                // in a 6:3 ratio; a 200-unit grid leaves 180, giving 120 to the image and 60 to
                // the text.
                Grid parentGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(6, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    },
                    RowSpacing = 10,
                };

                Image image = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                image.SetBinding(Image.SourceProperty, "Image");
                // No row is set on the image, so it takes the default row 0.
                parentGrid.Children.Add(image);

                Span secondarySpan = new Span();
                secondarySpan.SetBinding(Span.TextProperty, "SecondaryText");

                Span deviceModelSpan = new Span
                {
                    TextColor = AppColours.GreenishTeal
                };
                // This binding reads DeviceModel from the nearest ancestor whose binding context
                // is an OnboardingViewModel rather than from the slide item, so every slide shows
                // the same model after its SecondaryText.
                deviceModelSpan.SetBinding(Span.TextProperty, new Binding(
                    nameof(OnboardingViewModel.DeviceModel),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OnboardingViewModel))));

                // The style is looked up in the page's resources, then in the app's.
                Label primaryLabel = new Label
                {
                    Style = FindStyle("OnboardingLabelStyle"),
                    Margin = 2,
                };
                primaryLabel.SetBinding(Label.TextProperty, "PrimaryText");

                StackLayout textStack = new StackLayout 
                { 
                    Margin = new Thickness(10, 4), 
                    Spacing = 10, 
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children=
                    {
                        new Label
                        {
                            Style=FindStyle("OnboardingLabelStyle"),
                            FormattedText = new FormattedString
                            {
                                Spans=
                                {
                                    secondarySpan,
                                    deviceModelSpan
                                }
                            }
                        },
                        primaryLabel
                    }
                };
                // Row 1 is the smaller 3* row below the image.
                Grid.SetRow(textStack, 1);
                parentGrid.Children.Add(textStack);

                return parentGrid;
            });
        }
    }
}
