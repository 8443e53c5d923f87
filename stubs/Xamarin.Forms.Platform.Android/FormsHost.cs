// Stand-in for Xamarin.Forms.Platform.Android (the Forms renderer host): what the platform puts on
// the screen. Not an API of the real package: it is the hook through which the host program (the
// Device) sees the Forms application that FormsAppCompatActivity.LoadApplication handed over and
// the page on screen, and it does the platform's part for pages: they appear when they come on
// screen and disappear when they leave it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The host's hook for the Forms screen. Read and call it on the main loop. The page on screen
    /// is found from the application's top modal page, else its main page, going down through the
    /// current page of navigation, tabbed and carousel pages and the detail of flyout pages.
    /// </summary>
    public static class FormsHost
    {
        private static IReadOnlyList<Page> _chain = Array.Empty<Page>();
        private static readonly List<INotifyPropertyChanged> Watched = new List<INotifyPropertyChanged>();
        private static bool _onScreen;

        /// <summary>The activity that shows the application (the last one that loaded it).</summary>
        public static FormsAppCompatActivity Activity { get; private set; }

        /// <summary>The application that LoadApplication handed over, or null before it.</summary>
        public static Application Application { get; private set; }

        public static Page MainPage => Application?.MainPage;

        /// <summary>The page on screen (the innermost one), or null when there is none.</summary>
        public static Page CurrentPage => _chain.Count == 0 ? null : _chain[_chain.Count - 1];

        /// <summary>The pages on screen from the outermost (the main page or top modal) to CurrentPage.</summary>
        public static IReadOnlyList<Page> PagesOnScreen => _chain;

        /// <summary>Raised on the main loop when another page comes on screen.</summary>
        public static event EventHandler CurrentPageChanged;

        /// <summary>
        /// The back key as the platform gives it to the pages: the top modal page, else the main page
        /// (a navigation page pops). False when no page took it, and the activity then handles it.
        /// </summary>
        public static bool SendBackButtonPressed()
        {
            var application = Application;
            if (application == null)
                return false;
            var modals = application.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    _ = application.NavigationProxy.PopModalAsync();
                return true;
            }
            return application.MainPage?.SendBackButtonPressed() ?? false;
        }

        /// <summary>
        /// Makes the renderers of the page's elements that a loaded assembly exports a renderer for
        /// (Platform.CreateRendererWithContext, which calls SetElement), keeps each on its element
        /// (Platform.GetRenderer) and attaches its view to a window of the given size in pixels.
        /// An element that already has a renderer keeps it. Returns the renderers of the page.
        /// </summary>
        public static IReadOnlyList<IVisualElementRenderer> AttachRenderers(Page page, Context context, int widthPixels, int heightPixels)
        {
            var renderers = new List<IVisualElementRenderer>();
            foreach (var element in Descendants(page).OfType<VisualElement>())
            {
                var renderer = Platform.GetRenderer(element);
                if (renderer == null)
                {
                    if (!Platform.HasExportedRenderer(element))
                        continue;
                    renderer = Platform.CreateRendererWithContext(element, context);
                    Platform.SetRenderer(element, renderer);
                    renderer.View.AttachToWindow(widthPixels, heightPixels);
                }
                renderers.Add(renderer);
            }
            return renderers;
        }

        /// <summary>Detaches the renderers of the page's elements from the window and disposes them.</summary>
        public static void DetachRenderers(Page page)
        {
            foreach (var element in Descendants(page).OfType<VisualElement>())
            {
                var renderer = Platform.GetRenderer(element);
                if (renderer == null)
                    continue;
                Platform.SetRenderer(element, null);
                renderer.View.DetachFromWindow();
                renderer.Dispose();
            }
        }

        /// <summary>The element and every element under it.</summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.ToArray())
            {
                foreach (var element in Descendants(child))
                    yield return element;
            }
        }

        internal static void Load(FormsAppCompatActivity activity, Application application)
        {
            if (Application != application)
            {
                if (Application != null)
                {
                    Application.PropertyChanged -= OnWatchedChanged;
                    Application.ModalPushed -= OnModalChanged;
                    Application.ModalPopped -= OnModalChanged;
                }
                Application = application;
                application.PropertyChanged += OnWatchedChanged;
                application.ModalPushed += OnModalChanged;
                application.ModalPopped += OnModalChanged;
            }
            if (Activity != activity)
                _onScreen = false;
            Activity = activity;
            Update();
        }

        /// <summary>The pages are on screen once the activity showing them has resumed.</summary>
        internal static void Resumed(FormsAppCompatActivity activity)
        {
            if (activity != Activity || _onScreen)
                return;
            _onScreen = true;
            foreach (var page in _chain)
                page.SendAppearing();
        }

        internal static void Unload(FormsAppCompatActivity activity)
        {
            if (activity != Activity)
                return;
            if (_onScreen)
            {
                foreach (var page in _chain.Reverse())
                    page.SendDisappearing();
            }
            _onScreen = false;
            Activity = null;
        }

        private static void OnModalChanged(object sender, EventArgs e) => Update();

        private static void OnWatchedChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MainPage":
                case "CurrentPage":
                case "Detail":
                    Update();
                    break;
            }
        }

        private static void Update()
        {
            var chain = OnScreen();
            if (chain.SequenceEqual(_chain))
                return;
            var old = _chain;
            _chain = chain;

            foreach (var watched in Watched)
                watched.PropertyChanged -= OnWatchedChanged;
            Watched.Clear();
            foreach (var page in chain.Where(p => p is NavigationPage || p is FlyoutPage || p is MultiPage<Page> || p is CarouselPage))
            {
                page.PropertyChanged += OnWatchedChanged;
                Watched.Add(page);
            }

            if (_onScreen)
            {
                foreach (var page in old.Reverse().Where(p => !chain.Contains(p)))
                    page.SendDisappearing();
                foreach (var page in chain)
                    page.SendAppearing();
            }
            CurrentPageChanged?.Invoke(null, EventArgs.Empty);
        }

        private static IReadOnlyList<Page> OnScreen()
        {
            var chain = new List<Page>();
            var application = Application;
            if (application == null)
                return chain;
            var modals = application.NavigationProxy.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigationPage:
                        page = navigationPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage:
                        page = flyoutPage.Detail;
                        break;
                    case MultiPage<Page> multiPage:
                        page = multiPage.CurrentPage;
                        break;
                    case CarouselPage carouselPage:
                        page = carouselPage.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }
    }
}
