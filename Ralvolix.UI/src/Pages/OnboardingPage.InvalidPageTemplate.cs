/*
 * Builds the carousel slide shown for a device that is not supported: a grid with an image in the
 * upper row and a stack of text below it. Most spans and labels bind to the slide's own data item.
 * The device model span and the link's tap command instead reach past that item to the enclosing
 * OnboardingViewModel through a relative binding source. The template lambda runs each time a
 * slide is created, so every slide gets its own controls.
 */
using System;
using MvvmCross.Forms.Views;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;
using Label = Xamarin.Forms.Label;
using Span = Xamarin.Forms.Span;
using StackLayout = Xamarin.Forms.StackLayout;

namespace Ralvolix.UI.Pages
{
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        /// <summary>
        /// The slide of a device that is not on the supported list: picture, the explanation with
        /// the device model, the headline, and a link to the support site; its labels take the
        /// given style.
        /// </summary>
        private DataTemplate CreateInvalidPageTemplate(string labelStyleKey)
        {
            // DataTemplate for each onboarding page in the carousel
            return new DataTemplate(() =>
            {
                // With no row set, the image stays in grid row 0 and is scaled to fit while
                // keeping its proportions.
                var image = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                image.SetBinding(Image.SourceProperty, new Binding(nameof(CarouselPageData.Image)));

                var secondarySpan = new Span();
                secondarySpan.SetBinding(Span.TextProperty, new Binding(nameof(CarouselPageData.SecondaryText)));

                var deviceModelSpan = new Span()
                {
                    TextColor = AppColours.BrownishRed,
                };
                // DeviceModel is not on CarouselPageData, so this binding walks up the tree to the
                // nearest binding context of type OnboardingViewModel. A plain binding would
                // resolve against the slide item and stay empty.
                deviceModelSpan.SetBinding(Span.TextProperty,
                    new Binding(nameof(OnboardingViewModel.DeviceModel),
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OnboardingViewModel))));

                // Both spans sit in one label so the model follows the secondary text inline. No
                // separator is added, so any space between them must come from the bound text.
                var secondaryLabel = new Label()
                {
                    Style = FindStyle(labelStyleKey),
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            secondarySpan,
                            deviceModelSpan
                        }
                    }
                };

                var primaryLabel = new Label()
                {
                    Style = FindStyle(labelStyleKey),
                };
                primaryLabel.SetBinding(Label.TextProperty, new Binding(path: nameof(CarouselPageData.PrimaryText)));

                var tertiarySpan = new Span();
                tertiarySpan.SetBinding(Span.TextProperty, new Binding(nameof(CarouselPageData.TertiaryText)));

                var quaternarySpan = new Span()
                {
                    TextColor = AppColours.Cerulean
                };
                quaternarySpan.SetBinding(Span.TextProperty, new Binding(nameof(CarouselPageData.QuaternaryText)));

                var linkLabel = new Label()
                {
                    Style = FindStyle(labelStyleKey),
                    FormattedText = new FormattedString()
                    {
                        Spans =
                        {
                            tertiarySpan,
                            quaternarySpan
                        }
                    },
                };

                var tapGesture = new TapGestureRecognizer();
                // The command is bound from the ancestor view model, like the device model,
                // because the slide item does not hold it.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding(path: nameof(ViewModel.OpenBrowserCommand),
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OnboardingViewModel))));
                // Because the gesture is attached to the whole label, a tap on the tertiary text
                // also runs the command, not just a tap on the coloured span.
                linkLabel.GestureRecognizers.Add(tapGesture);

                var textStack = new StackLayout()
                {
                    Margin = new Thickness(10, 4),
                    Spacing = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        secondaryLabel,
                        primaryLabel,
                        linkLabel
                    }
                };
                // The 6-star and 3-star rows split the remaining height two to one. For a 470-unit
                // grid, the 10-unit bottom margin and 10-unit row spacing leave 450, giving 300
                // for the image and 150 for this stack.
                Grid.SetRow(textStack, 1);

                return new Grid()
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(6, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(3, GridUnitType.Star) }
                    },
                    RowSpacing = 10,
                    Children =
                    {
                        image,
                        textStack
                    }
                };
            });
        }
    }
}
