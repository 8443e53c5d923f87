/*
 * Builds the list cell for one patient: a white stack with the bound full name above the bound
 * remote id. Styles are looked up by key in the page's resources first, then the application's.
 */
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.PatientSelection;
using MvvmCross.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class PatientSelectionPage : BaseContentPage<PatientSelectionViewModel>, IMvxOverridePresentationAttribute
    {
        internal sealed class PatientCellTemplate
        {
            /// <summary>
            /// Page whose resources are searched first. If it is null, only application resources
            /// are used.
            /// </summary>
            internal PatientSelectionPage root;

            internal object LoadDataTemplate()
            {
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = FindStyle("PatientSelectionBodyLabelStyle")
                };
                // FallbackValue shows "UserName" when FullName cannot be resolved.
                nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(Patient.FullName)) { FallbackValue = "UserName" });
                // Set after Style, so this colour overrides any TextColor the style sets.
                nameLabel.TextColor = AppColours.DarkGrey;

                var idLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, 5),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = FindStyle("PatientSelectionFootNoteLabelStyle")
                };
                idLabel.SetBinding(Label.TextProperty, new Binding(nameof(Patient.RemoteId)));
                idLabel.TextColor = AppColours.DarkGrey40;

                var layout = new StackLayout
                {
                    Padding = new Thickness(0),
                    BackgroundColor = AppColours.White,
                    Spacing = 5
                };
                layout.Children.Add(nameLabel);
                layout.Children.Add(idLabel);

                return new ViewCell { View = layout };
            }

            private Style FindStyle(string key)
            {
                // A key found here stops the search. If its value is not a Style, the result is
                // null rather than the application's entry.
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                {
                    return value as Style;
                }

                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value as Style;
                }

                // Null leaves the label with default styling.
                return null;
            }
        }
    }
}
