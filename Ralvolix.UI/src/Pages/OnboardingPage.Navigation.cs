/*
 * Keeps the onboarding carousel indicator in step with the view model's current page, turns
 * horizontal swipes into moves between instruction pages, and builds the template for each
 * instruction page. OnViewModelSet watches CurrentPage and posts the indicator update to the main
 * thread, while OnTouchEnded measures the swipe against StartPoint, which must hold the touch's
 * start point beforehand. The template pulls its label style and converter through
 * FindStaticResource.
 */
using System;
using System.Linq;
using System.Windows.Input;

using Ralvolix.Core.ViewModels.Onboarding;

using MvvmCross;
using MvvmCross.Forms.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralvolix.Core.Models;

namespace Ralvolix.UI.Pages
{
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            this.ViewModel.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(this.ViewModel.CurrentPage))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The indicator position is PageNumber minus one, so PageNumber 3 gives
                        // position 2.
                        CarouselIndicator.Position = ViewModel.CurrentPage.PageNumber - 1;

                    });
                }
            };
		}

        Point StartPoint;

        protected void OnTouchEnded(Point endPoint)
        {
            // A finger moving right by at least Constants.MinSwipe goes back one page, moving left
            // by that much goes forward, and any shorter move changes nothing.
            if (endPoint.X - StartPoint.X >= Constants.MinSwipe)
            {
                int currentIndex = this.ViewModel.InstructionPages.IndexOf(this.ViewModel.CurrentPage);

                // This test also covers a CurrentPage missing from the list, where IndexOf returns
                // -1.
                if (currentIndex > 0)
                {
                    this.ViewModel.CurrentPage = this.ViewModel.InstructionPages.ElementAt(currentIndex - 1);
                }

            }
            else if (StartPoint.X - endPoint.X >= Constants.MinSwipe)
            {
                int currentIndex = this.ViewModel.InstructionPages.IndexOf(this.ViewModel.CurrentPage);

                // With an index of -1, this test passes and a left swipe moves to the first page.
                if (currentIndex < this.ViewModel.InstructionPages.Count - 1)
                {
                    this.ViewModel.CurrentPage = this.ViewModel.InstructionPages.ElementAt(currentIndex + 1);
                }
            }
        }

        private DataTemplate CreateInstructionPageTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowSpacing = 10
                };
                // The star heights split the space 6 to 3, giving the image two thirds and the
                // label one third.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                image.SetBinding(Image.SourceProperty, nameof(CarouselPageData.Image));
                grid.Children.Add(image);

                var contentLabel = new Label
                {
                    StyleId = "ContentLabel",
                    Margin = new Thickness(10),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(contentLabel, 1);
                contentLabel.Style = (Style)this.FindStaticResource("OnboardingLabelStyleLarge");
                contentLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

                var textBinding = new MultiBinding
                {
                    Converter = (IMultiValueConverter)this.FindStaticResource("FormattedStringConverter"),
                    ConverterParameter = false
                };
                // The converter receives three values in this order: the page's TextSource, the
                // label's own Style, and the item's PrimaryText from the template's binding
                // context.
                textBinding.Bindings.Add(new Binding("ViewModel.TextSource", source: this));
                textBinding.Bindings.Add(new Binding(nameof(Label.Style), source: contentLabel));
                textBinding.Bindings.Add(new Binding(nameof(CarouselPageData.PrimaryText)));
                contentLabel.SetBinding(Label.FormattedTextProperty, textBinding);
                grid.Children.Add(contentLabel);

                return grid;
            });
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's, and returns null when
        /// neither has the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
