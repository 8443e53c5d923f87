// Stand-in for the phone (Device): the screen. Prints the page on screen as text, numbering each
// element that can be used, and carries out taps, typing, swipes and back on those elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public class Screen
    {
        private readonly List<(string Kind, Element Element, object Item)> _targets = new List<(string, Element, object)>();

        /// <summary>The page that is shown: the top modal, else the current page of the main page.</summary>
        public static Page Current(Page main)
        {
            if (main == null)
                return null;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            var page = modal ?? main;
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        continue;
                    case TabbedPage tabbed when tabbed.CurrentPage != null:
                        return page;
                    // A flyout page shows its Detail here even while its flyout is presented,
                    // unlike Xamarin.Forms on a phone, where the open flyout covers the detail.
                    case FlyoutPage flyout:
                        page = flyout.Detail;
                        continue;
                }
                return page;
            }
        }

        public string Render(Page main)
        {
            _targets.Clear();
            var text = new StringBuilder();
            var page = Current(main);
            if (page == null)
                return "(nothing on screen)";

            if (page is TabbedPage tabs)
            {
                text.AppendLine("[" + string.Join(" | ", tabs.Children.Select(t => Number("tab", t, null) + " " + Title(t))) + "]");
                page = Current(tabs.CurrentPage);
            }
            if (!string.IsNullOrWhiteSpace(page.Title))
                text.AppendLine("== " + page.Title + " ==");
            // The page's toolbar items, in the navigation bar.
            foreach (var toolbarItem in page.ToolbarItems)
                text.AppendLine(Number("toolbar", toolbarItem, null) + " " + Describe(toolbarItem) + Disabled(toolbarItem));
            // Only a ContentPage has its content listed; a page of any other kind shows just its
            // title and toolbar items, where a phone would draw its views.
            if (page is ContentPage content)
                Walk(content.Content, text, "");
            return text.ToString().TrimEnd();
        }

        private static string Title(Page page) => string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title;

        private string Number(string kind, Element element, object item)
        {
            _targets.Add((kind, element, item));
            return "[" + _targets.Count + "]";
        }

        private void Walk(Element element, StringBuilder text, string indent)
        {
            // Only IsVisible hides an element here, so one covered by another view or scrolled off
            // the screen is still listed and can be tapped, which a finger on a phone could not
            // do.
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            var tappable = element is View view && (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Xamarin.CommunityToolkit.Effects.TouchEffect.GetCommand(view) != null);
            var line = Describe(element);
            if (line != null)
                text.AppendLine(indent + (IsTarget(element) || tappable ? Number("tap", element, null) + " " + line + Disabled(element) : line));
            else if (tappable)
                text.AppendLine(indent + Number("tap", element, null) + " (" + element.GetType().Name + ")" + Disabled(element));

            if (element is CarouselView carouselView)
                KeepInStep(carouselView);
            switch (element)
            {
                case ItemsView items:
                    var index = 0;
                    foreach (var item in items.ItemsSource ?? new object[0])
                    {
                        // Each render builds a fresh view for every item from the template, where
                        // a real list keeps its realised item views, so state held only in a row's
                        // views does not survive from one render to the next.
                        var cell = Materialise(items.ItemTemplate, item, items);
                        var row = cell == null ? Convert.ToString(item) : Texts(cell);
                        text.AppendLine(indent + "  " + Number("item", element, item) + " " + row);
                        // Only the first 30 items of a CollectionView or CarouselView are listed
                        // and numbered, whereas a real list scrolls to the others.
                        if (++index >= 30)
                            break;
                    }
                    return;
                case ListView list:
                    foreach (var item in list.ItemsSource ?? new object[0])
                    {
                        var cell = Materialise(list.ItemTemplate, item, list);
                        text.AppendLine(indent + "  " + Number("item", element, item) + " " + (cell == null ? Convert.ToString(item) : Texts(cell)));
                        // A row swiped open shows its swipe items beside it.
                        if (Swiped.TryGetValue(list, out var swiped) && Equals(swiped.Item, item))
                        {
                            foreach (var swipeItem in (swiped.Side == OpenSwipeItem.LeftItems ? swiped.Swipe.LeftItems : swiped.Swipe.RightItems).OfType<Element>())
                                text.AppendLine(indent + "    " + Number("tap", swipeItem, null) + " " + Describe(swipeItem));
                        }
                    }
                    return;
            }

            foreach (var child in Children(element))
                Walk(child, text, line == null ? indent : indent + "  ");
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<CarouselView, object> InStep = new System.Runtime.CompilerServices.ConditionalWeakTable<CarouselView, object>();

        /// <summary>As the platform's carousel does, its Position and CurrentItem follow each other.</summary>
        private static void KeepInStep(CarouselView carousel)
        {
            if (InStep.TryGetValue(carousel, out _))
                return;
            InStep.Add(carousel, null);
            void Follow(string property)
            {
                var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                if (property == nameof(CarouselView.Position) && carousel.Position >= 0 && carousel.Position < items.Count && !Equals(carousel.CurrentItem, items[carousel.Position]))
                    carousel.CurrentItem = items[carousel.Position];
                else if (property == nameof(CarouselView.CurrentItem) && carousel.CurrentItem != null && items.IndexOf(carousel.CurrentItem) is var at && at >= 0 && at != carousel.Position)
                    carousel.Position = at;
            }
            carousel.PropertyChanged += (_, e) => Follow(e.PropertyName);
            Follow(carousel.CurrentItem == null ? nameof(CarouselView.Position) : nameof(CarouselView.CurrentItem));
        }

        private static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentView contentView when contentView.ControlTemplate == null:
                    return contentView.Content == null ? new Element[0] : new Element[] { contentView.Content };
                case ScrollView scroll:
                    return scroll.Content == null ? new Element[0] : new Element[] { scroll.Content };
                case Layout<View> layout:
                    return layout.Children;
                default:
                    return element.LogicalChildren;
            }
        }

        /// <summary>What the template (or the one its selector picks for the item) makes: a cell or a view.</summary>
        private static object Content(DataTemplate template, object item, Element parent) =>
            (template is DataTemplateSelector selector ? selector.SelectTemplate(item, parent) : template)?.CreateContent();

        private static Element Materialise(DataTemplate template, object item, Element parent)
        {
            var content = Content(template, item, parent);
            var cell = content is ViewCell viewCell ? viewCell.View : content as Element;
            if (cell == null)
                return null;
            // The item's view sits in its list, so bindings to an ancestor's context find it.
            cell.Parent = parent;
            cell.BindingContext = item;
            return cell;
        }

        private static string Texts(Element element)
        {
            var parts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                    return;
                var text = e switch
                {
                    Label label => LabelText(label),
                    Button button => button.Text,
                    _ => null
                };
                if (!string.IsNullOrWhiteSpace(text))
                    parts.Add(text.Trim());
                foreach (var child in Children(e))
                    Collect(child);
            }
            Collect(element);
            return string.Join(" · ", parts);
        }

        /// <summary>An item of a list as its row reads on screen.</summary>
        private static string RowText(Element list, object item)
        {
            var template = (list as ItemsView)?.ItemTemplate ?? (list as ListView)?.ItemTemplate;
            var cell = Materialise(template, item, list);
            return cell == null ? Convert.ToString(item) : Texts(cell);
        }

        /// <summary>The row of each list whose swipe view is open, and the side that is open.</summary>
        private static readonly ConditionalWeakTable<ListView, OpenSwipe> Swiped = new ConditionalWeakTable<ListView, OpenSwipe>();

        private sealed record OpenSwipe(object Item, SwipeView Swipe, OpenSwipeItem Side);

        private static readonly ConditionalWeakTable<WebView, string> WebPages = new ConditionalWeakTable<WebView, string>();

        /// <summary>
        /// The web view loads its page once, as a browser view does, and tells the page how the
        /// load went (Navigated); the screen shows the page's text.
        /// </summary>
        private static string Load(WebView web, string url)
        {
            string text;
            // Only Navigated is raised, never Navigating, so a handler that would cancel the load
            // in Navigating does not run as it would for a Xamarin.Forms WebView; the page's
            // scripts do not run either, since only its markup is read.
            var result = WebNavigationResult.Success;
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var html = client.GetStringAsync(url).GetAwaiter().GetResult();
                text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<title>.*?</title>|<[^>]+>", " ", RegexOptions.Singleline), @"\s+", " ")).Trim();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                text = "page not loaded";
                result = WebNavigationResult.Failure;
            }
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, result));
            return text;
        }

        private static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        /// <summary>A control that is not enabled, which a finger cannot use.</summary>
        public static bool IsDisabled(Element element) => element is VisualElement { IsEnabled: false } || element is MenuItem { IsEnabled: false };

        private static string Disabled(Element element) => IsDisabled(element) ? " (disabled)" : "";

        private static bool IsTarget(Element element) =>
            element is Button || element is ImageButton || element is Entry || element is Editor || element is Switch || element is CheckBox || element is Picker || element is CarouselView;

        private static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
                case Button button:
                    return "<" + button.Text + ">";
                case ToolbarItem toolbarItem:
                    return "<" + toolbarItem.Text + ">";
                case ImageButton imageButton:
                    return "<" + (imageButton.AutomationId ?? ImageName(imageButton.Source) ?? "image button") + ">";
                case Entry entry:
                    return "{" + (string.IsNullOrEmpty(entry.Text) ? "_" + entry.Placeholder + "_" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text) + "}";
                case Editor editor:
                    return "{" + (string.IsNullOrEmpty(editor.Text) ? "_" + editor.Placeholder + "_" : editor.Text) + "}";
                case Switch toggle:
                    return "(switch " + (toggle.IsToggled ? "on" : "off") + ")";
                case CheckBox check:
                    return "(check " + (check.IsChecked ? "x" : " ") + ")";
                case Picker picker:
                    return "(pick: " + (picker.SelectedItem != null ? picker.ItemDisplayBinding == null ? picker.SelectedItem.ToString() : picker.Items.ElementAtOrDefault(picker.SelectedIndex) : picker.Title) + ")";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(working...)" : null;
                case SwipeItemView swipeItem:
                    var content = Texts(swipeItem);
                    return "<" + (string.IsNullOrWhiteSpace(content) ? ImageName(FormsHost.Descendants(swipeItem).OfType<Image>().FirstOrDefault()?.Source) ?? "swipe item" : content) + ">";
                case WebView web when web.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url):
                    return "(web " + url.Url + ": " + WebPages.GetValue(web, _ => Load(web, url.Url)) + ")";
                case CarouselView carousel:
                    var current = carousel.CurrentItem ?? carousel.ItemsSource?.Cast<object>().FirstOrDefault();
                    var cell = Materialise(carousel.ItemTemplate, current, carousel);
                    return "<< " + (cell == null ? Convert.ToString(current) : Texts(cell)) + " >> (swipe)";
                default:
                    return null;
            }
        }

        private static string ImageName(ImageSource source) => (source as FileImageSource)?.File;

        /// <summary>The numbered element, or the first whose text contains the given words.</summary>
        public (string Kind, Element Element, object Item)? Find(string which)
        {
            if (int.TryParse(which, out var number))
                return number >= 1 && number <= _targets.Count ? _targets[number - 1] : null;
            // A button or label that reads exactly the words wins over one that only contains them.
            // A tab reads as its title, not as the texts of the page it holds.
            string TextOf((string Kind, Element Element, object Item) target) =>
                target.Kind == "tab" ? Title((Page)target.Element)
                : target.Item != null ? RowText(target.Element, target.Item) : (Describe(target.Element) ?? Texts(target.Element))?.Trim('<', '>', '{', '}');
            foreach (var target in _targets)
                if (string.Equals(TextOf(target), which, StringComparison.OrdinalIgnoreCase))
                    return target;
            foreach (var target in _targets)
                if (TextOf(target)?.IndexOf(which, StringComparison.OrdinalIgnoreCase) >= 0)
                    return target;
            return null;
        }

        /// <summary>Taps the target as a finger would.</summary>
        public static void Tap((string Kind, Element Element, object Item) target)
        {
            if (target.Kind == "tab" && target.Element is Page tab && tab.Parent is TabbedPage parent)
            {
                parent.CurrentPage = tab;
                return;
            }
            if (target.Kind == "toolbar" && target.Element is MenuItem menuItem)
            {
                ((IMenuItemController)menuItem).Activate();
                return;
            }
            if (target.Kind == "item")
            {
                switch (target.Element)
                {
                    case CollectionView collection:
                        // The selection runs the view's SelectionChangedCommand.
                        collection.SelectedItem = target.Item;
                        return;
                    case ListView list:
                        // The row is tapped as a finger would: its cell's Tapped, ItemTapped, and the
                        // selection when the list selects. A swipe view that the tap opens stays open.
                        var row = (list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).ToList().IndexOf(target.Item);
                        if (row < 0)
                            return;
                        var cell = Content(list.ItemTemplate, target.Item, list) as Cell;
                        if (cell != null)
                        {
                            cell.BindingContext = target.Item;
                            foreach (var swipe in FormsHost.Descendants(cell).OfType<SwipeView>())
                                swipe.OpenRequested += (_, e) => Swiped.AddOrUpdate(list, new OpenSwipe(target.Item, swipe, e.OpenSwipeItem));
                        }
                        list.NotifyRowTapped(row, cell);
                        return;
                }
            }
            switch (target.Element)
            {
                case Button button:
                    // Only the click runs: the Pressed and Released events, which a Xamarin.Forms
                    // button raises around a real press, are not raised.
                    button.SendClicked();
                    return;
                case ISwipeItem swipeItem:
                    // The swipe closes as its item runs.
                    var open = Swiped.FirstOrDefault(s => s.Value.Swipe == ((Element)swipeItem).Parent?.Parent);
                    if (open.Key != null)
                        Swiped.Remove(open.Key);
                    swipeItem.OnInvoked();
                    return;
                case ImageButton imageButton:
                    // Raises Clicked and runs the command, as a press does.
                    imageButton.SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
                case Entry entry:
                    entry.Focus();
                    return;
            }
            // Every TapGestureRecognizer fires on this one tap whatever its NumberOfTapsRequired,
            // while on a phone a recognizer that needs two taps waits for a double tap.
            if (target.Element is View view)
            {
                // The recognizer raises its Tapped event and runs its command, as a touch does.
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(tap, new object[] { view });
                // A touch effect (the toolkit's) runs its command on the tap.
                Execute(Xamarin.CommunityToolkit.Effects.TouchEffect.GetCommand(view), Xamarin.CommunityToolkit.Effects.TouchEffect.GetCommandParameter(view));
            }
        }

        /// <summary>Focuses the entry, types the text, leaves it and completes it.</summary>
        public static void Type(Element element, string text)
        {
            var focused = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as BindablePropertyKey;
            var visual = (VisualElement)element;
            if (focused != null)
                visual.SetValue(focused, true);
            switch (element)
            {
                case Entry entry:
                    // The whole text is set in one step, so TextChanged fires once with the full
                    // text instead of once per key, as typing on a phone's keyboard does.
                    entry.Text = text;
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
            }
            if (focused != null)
                visual.SetValue(focused, false);
            (element as Entry)?.SendCompleted();
        }

        /// <summary>Picks the item of a picker, or moves a carousel by the given step.</summary>
        public static void Pick(Element element, string value)
        {
            switch (element)
            {
                case Picker picker:
                    var index = picker.Items.ToList().FindIndex(i => i.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (index < 0 && int.TryParse(value, out var number))
                        index = number - 1;
                    // A value that matches no item and is not a number sets the index to -1 and
                    // clears the selection, which a real picker's list of choices gives no way to
                    // do.
                    picker.SelectedIndex = index;
                    break;
                case CarouselView carousel:
                    // A swipe to the left shows the next item, as a finger moving the page aside.
                    var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    var at = Math.Max(0, items.IndexOf(carousel.CurrentItem));
                    at = Math.Max(0, Math.Min(items.Count - 1, at + (value == "left" ? 1 : -1)));
                    if (items.Count > 0)
                    {
                        carousel.Position = at;
                        carousel.CurrentItem = items[at];
                    }
                    break;
                case View list when value == "down" && list.Parent is RefreshView refreshView:
                    // Pulling a list down refreshes it.
                    refreshView.IsRefreshing = true;
                    break;
            }
        }

        private static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
