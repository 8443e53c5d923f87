/*
 * Builds the visual tree for one result-history entry in code. The outer padded layout holds a
 * card whose three-row grid has a header (category, batch, classification), a one-unit divider and
 * a footer (calendar icon, date, source badge, upload icon). Most colours, texts, icons and
 * visibilities are bound through CreateUserMultiBinding. That passes each converter the item's own
 * binding context plus the page's ViewModel.CurrentUser, so the same result can look different per
 * user. Styles and converters are fetched by key through FindTemplateResource, which checks the
 * page's resources before the application's.
 */
using System;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.ResultHistory;
using Ralvolix.UI.Controls;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class ResultHistoryPage : BaseContentPage<ResultHistoryViewModel>, IMvxOverridePresentationAttribute
    {
        /// <summary>
        /// Creates a new, unshared tree on every call. Nothing here sets a binding context, so
        /// every "." and path binding resolves against whatever context the caller assigns to the
        /// returned layout.
        /// </summary>
        private View CreateResultItemView()
        {
            var itemLayout = new StackLayout
            {
                Padding = new Thickness(6),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Only "Selected" has a setter. When an items view such as CollectionView applies that
            // state, the outer layout turns #f0f3fa. "Normal" has no setters, so the layout falls
            // back to its own transparent background.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = Color.FromHex("#f0f3fa") });
            commonStates.States.Add(selectedState);
            // The group is attached to the outer layout, not the card. The card paints its own
            // bound background, so the selection colour shows only in the 6-unit padding ring
            // around it.
            VisualStateManager.GetVisualStateGroups(itemLayout).Add(commonStates);

            var card = new Frame
            {
                Padding = new Thickness(10),
                CornerRadius = 4,
                HasShadow = false
            };
            card.SetBinding(BackgroundColorProperty, CreateUserMultiBinding("BackgroundColourConverter"));

            // The header and footer rows split the leftover height equally (Star), while the
            // middle row sizes to the divider's 1-unit height (Auto).
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(headerLayout, 0);

            // A default vertical stack, so the category sits above the batch description on the
            // left of the header.
            var titleLayout = new StackLayout();

            var categoryLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindTemplateResource<Style>("Headline4LabelStyle"),
                TextTransform = TextTransform.Uppercase,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            categoryLabel.SetBinding(Label.TextColorProperty, CreateUserMultiBinding("TextColourConverter"));
            categoryLabel.SetBinding(Label.TextProperty, CreateUserMultiBinding("CategoryConverter"));
            titleLayout.Children.Add(categoryLabel);

            var batchLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = FindTemplateResource<Style>("TextRegularLabelStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // A plain path binding, the one text in the header that does not depend on the current
            // user.
            batchLabel.SetBinding(Label.TextProperty, "Batch.Description");
            batchLabel.SetBinding(Label.TextColorProperty, CreateUserMultiBinding("TextColourConverter"));
            titleLayout.Children.Add(batchLabel);

            headerLayout.Children.Add(titleLayout);

            // EndAndExpand pushes the classification to the far side of the header, opposite the
            // title stack.
            var classificationLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Style = FindTemplateResource<Style>("Headline4LabelStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            classificationLabel.SetBinding(Label.TextProperty, CreateUserMultiBinding("ResultToClassification"));
            // IsVisible comes from a converter given the result and the current user, so the
            // classification can be hidden for some users while the other header labels stay.
            classificationLabel.SetBinding(IsVisibleProperty, CreateUserMultiBinding("ResultBlindedConverter"));
            classificationLabel.SetBinding(Label.TextColorProperty, CreateUserMultiBinding("TextColourConverter"));
            headerLayout.Children.Add(classificationLabel);

            grid.Children.Add(headerLayout);

            var divider = new BoxView
            {
                Margin = new Thickness(10, 0),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(divider, 1);
            divider.SetBinding(BackgroundColorProperty, CreateUserMultiBinding("DividerColourConverter"));
            grid.Children.Add(divider);

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };
            Grid.SetRow(footerLayout, 2);

            var calendarIcon = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = FindTemplateResource<Style>("BaseIconImageStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            calendarIcon.SetBinding(Image.SourceProperty, CreateUserMultiBinding("CalendarIconConverter"));
            footerLayout.Children.Add(calendarIcon);

            // Date and year come from the same Timestamp through two different converters. They
            // are joined by a literal single-space span to form one line of text.
            var dateSpan = new Span();
            dateSpan.SetBinding(Span.TextProperty, new Binding("Timestamp", converter: FindTemplateResource<IValueConverter>("UtcToLocalDate")));
            var yearSpan = new Span();
            yearSpan.SetBinding(Span.TextProperty, new Binding("Timestamp", converter: FindTemplateResource<IValueConverter>("UtcToYear")));

            var formattedDate = new FormattedString();
            formattedDate.Spans.Add(dateSpan);
            formattedDate.Spans.Add(new Span { Text = " " });
            formattedDate.Spans.Add(yearSpan);

            // MaxLines = 1 keeps the joined date and year on a single line even when the footer is
            // narrow.
            var dateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MaxLines = 1,
                Style = FindTemplateResource<Style>("TextRegularLabelStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = formattedDate
            };
            dateLabel.SetBinding(Label.TextColorProperty, CreateUserMultiBinding("TextColourConverter"));
            footerLayout.Children.Add(dateLabel);

            var sourceBadge = new Frame
            {
                Padding = new Thickness(10, 5),
                BackgroundColor = Color.Transparent,
                CornerRadius = 4,
                HasShadow = false,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Visibility joins a per-result value (the whole item through
            // ResultSourceVisibilityConverter) with the page's ViewModel.IsPatient, combined by
            // the AllTrueConverter resource. Unlike the other bindings, this pairing does not pass
            // the current user.
            var sourceVisibility = new MultiBinding { Converter = FindTemplateResource<IMultiValueConverter>("AllTrueConverter") };
            sourceVisibility.Bindings.Add(new Binding(".", converter: FindTemplateResource<IValueConverter>("ResultSourceVisibilityConverter")));
            sourceVisibility.Bindings.Add(new Binding("ViewModel.IsPatient", source: this));
            sourceBadge.SetBinding(IsVisibleProperty, sourceVisibility);
            sourceBadge.SetBinding(Frame.BorderColorProperty, CreateUserMultiBinding("TextColourConverter"));

            // Zero margin and padding here leave the badge frame's 10-by-5 padding as the only
            // spacing around the source text.
            var sourceLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            var sourceLabel = new Label
            {
                MaxLines = 1,
                Style = FindTemplateResource<Style>("TextRegularLabelStyle")
            };
            sourceLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindTemplateResource<IValueConverter>("ResultSourceConverter")));
            sourceLabel.SetBinding(Label.TextColorProperty, CreateUserMultiBinding("TextColourConverter"));
            sourceLayout.Children.Add(sourceLabel);
            sourceBadge.Content = sourceLayout;
            footerLayout.Children.Add(sourceBadge);

            // EndAndExpand pushes the upload icon to the far end of the footer, after the badge.
            var uploadIcon = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = FindTemplateResource<Style>("BaseIconImageStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            uploadIcon.SetBinding(Image.SourceProperty, CreateUserMultiBinding("UploadIconConverter"));
            footerLayout.Children.Add(uploadIcon);

            grid.Children.Add(footerLayout);

            // The grid goes into the card and the card into the outer layout. The outer layout is
            // returned, because it carries the visual state group.
            card.Content = grid;
            itemLayout.Children.Add(card);
            return itemLayout;
        }

        /// <summary>
        /// The converter receives two values in this order: the item (".") and the page's
        /// ViewModel.CurrentUser. Because the second binding's source is the page itself, the
        /// converter re-runs when the user property raises a change notification, not only when the
        /// item changes.
        /// </summary>
        private MultiBinding CreateUserMultiBinding(string converterKey)
        {
            var multiBinding = new MultiBinding { Converter = FindTemplateResource<IMultiValueConverter>(converterKey) };
            multiBinding.Bindings.Add(new Binding("."));
            multiBinding.Bindings.Add(new Binding("ViewModel.CurrentUser", source: this));
            return multiBinding;
        }

        /// <summary>
        /// Page resources win over application resources, so a key defined in both resolves to the
        /// page's entry. A value of another type makes the cast throw. A key found in neither
        /// returns default(T), which is null for the styles and converters requested here.
        /// </summary>
        private T FindTemplateResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // The null-conditional covers an unset Application.Current; in that case the lookup
            // falls through to default(T).
            var appResources = Xamarin.Forms.Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }
    }
}
