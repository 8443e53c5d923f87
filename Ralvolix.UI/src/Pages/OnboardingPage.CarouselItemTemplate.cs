/*
 * Builds in code the view for one onboarding carousel item: a two-row grid with an image bound to
 * the item's Image and a centred label whose formatted text comes from a multi-binding. Static
 * resources are looked up in the label and grid first, then in parentValues, then in the
 * application's resources, and named elements are found the same way through name scopes.
 * parentValues must be set before LoadDataTemplate runs, because both lookups concatenate it.
 */
namespace Ralvolix.UI.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using MvvmCross.Forms.Views;
    using System.Collections.Generic;
    using System.Linq;
    using Ralvolix.Core.Models;
    using Ralvolix.Core.ViewModels.Onboarding;

    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        private sealed partial class CarouselItemTemplate
        {
            /// <summary>
            /// Returns a new grid on each call, so every carousel item gets its own controls and
            /// name scope.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var contentLabel = new Label();
                var grid = new Grid();

                // The grid's name scope holds the label's name, so the later FindByName for
                // "StandardContentLabel" resolves through the grid.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);
                ((INameScope)nameScope).RegisterName("StandardContentLabel", contentLabel);
                if (contentLabel.StyleId == null)
                {
                    contentLabel.StyleId = "StandardContentLabel";
                }

                grid.Margin = new Thickness(0d, 0d, 0d, 10d);
                // Star rows split the height left after RowSpacing 2:1; with 310 units that is 300
                // after spacing, so about 200 for the image and 100 for the label.
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(6, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                };
                grid.RowSpacing = 10d;

                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                image.SetBinding(Image.SourceProperty, nameof(CarouselPageData.Image));
                image.VerticalOptions = LayoutOptions.FillAndExpand;
                grid.Children.Add(image);

                Grid.SetRow(contentLabel, 1);
                contentLabel.Margin = new Thickness(10d);
                contentLabel.HorizontalTextAlignment = TextAlignment.Center;
                // A missing "OnboardingLabelStyle" makes FindResource throw, which stops the
                // template from loading.
                contentLabel.Style = (Style)FindResource("OnboardingLabelStyle", contentLabel, grid);
                contentLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

                var textBinding = new MultiBinding
                {
                    Converter = (IMultiValueConverter)FindResource("FormattedStringConverter", textBinding_placeholder: null, contentLabel, grid),
                    ConverterParameter = false,
                };
                // The page is found by name through the label, grid or parentValues scopes;
                // FindByName returns null if none has it.
                textBinding.Bindings.Add(new Binding("ViewModel.TextSource", source: FindByName("OnboardingPageRef", contentLabel, grid)));
                // The label's own Style goes into the converter along with the page text source.
                textBinding.Bindings.Add(new Binding(nameof(Label.Style), source: FindByName("StandardContentLabel", contentLabel, grid)));
                // A binding with no source, resolved against the carousel item's binding context.
                textBinding.Bindings.Add(new Binding("PrimaryText"));
                contentLabel.SetBinding(Label.FormattedTextProperty, textBinding);
                grid.Children.Add(contentLabel);

                return grid;
            }

            /// <summary>
            /// Drops the second argument and forwards to the lookup below.
            /// </summary>
            private object FindResource(string key, object textBinding_placeholder, params object[] localValues)
            {
                return FindResource(key, localValues);
            }

            /// <summary>
            /// Returns the first match, checking the given values in order before parentValues and
            /// then the application.
            /// </summary>
            private object FindResource(string key, params object[] localValues)
            {
                // A VisualElement's own Resources are checked before the ResourceDictionary test
                // for each value.
                foreach (var value in localValues.Concat(parentValues))
                {
                    if (value is VisualElement element && element.Resources.TryGetValue(key, out var resource))
                    {
                        return resource;
                    }
                    if (value is ResourceDictionary dictionary && dictionary.TryGetValue(key, out resource))
                    {
                        return resource;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                {
                    return appResource;
                }

                // Unresolved keys are an error here, not a null result.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Only objects carrying a name scope are searched; each scope is asked for the name in
            /// turn.
            /// </summary>
            private object FindByName(string name, params object[] localValues)
            {
                foreach (var value in localValues.Concat(parentValues))
                {
                    if (value is BindableObject bindable
                        && NameScope.GetNameScope(bindable) is INameScope scope
                        && scope.FindByName(name) is object found)
                    {
                        return found;
                    }
                }

                // Absence yields null rather than an exception, unlike FindResource.
                return null;
            }
        }

        private sealed partial class CarouselItemTemplate
        {
            internal object[] parentValues;
            internal OnboardingPage root;
        }
    }
}
